/*
 * Score records for the current save format. RecordNote counts judgements, rate and score.
 * ScoreBase wraps one with a rank and a full-combo flag and can be built from old-format data.
 * Record is the live tally during play: AddJudge feeds it one judgement at a time, and
 * GetScoreBase turns it into a ranked ScoreBase snapshot. LastSelectedMusic remembers the last
 * list choice.
 */
using UnityEngine;

namespace Lordetra.UserRecord
{
	[System.Serializable]
	public class LastSelectedMusic
	{
		public NORMAL_CATEGORY category;
		public string musicName;
		public MODE mode;
		public LastSelectedMusic()
		{
			this.category = NORMAL_CATEGORY.All;
			this.musicName = string.Empty;
			this.mode = MODE.Messi;
		}
		public LastSelectedMusic(LastSelectedMusic copy)
		{
			this.category = copy.category;
			this.musicName = copy.musicName;
			this.mode = copy.mode;
		}
	}
	[System.Serializable]
	public struct RecordNote
	{
		public int highCombo;
		public int hitCount;
		public int perfect;
		public int great;
		public int good;
		public int bad;
		public int miss;

		/// <summary>
		/// Total judged notes; highCombo and hitCount are not included.
		/// </summary>
		public int Sum { get { return perfect + great + good + bad + miss; } }
		/// <summary>
		/// True for a scored run with exactly one mistake and everything else Perfect. In plus mode
		/// Bad counts as a mistake like Miss; otherwise a Bad disqualifies like Great and Good. For
		/// example, in plus mode one Bad and the rest Perfect passes.
		/// </summary>
		public bool IsArchiveNooo(bool isPlusMode)
		{
			if (score <= 0) return false;
			return miss + (isPlusMode ? bad : 0) == 1 && great + good + (isPlusMode ? 0 : bad) <= 0;
		}
		public float rate;
		public int score;

		public void Convert(OldUserRecord.OldHighScoreData.NoteScore old)
		{
			highCombo = old.highCombo;
			hitCount = old.hitCount;
			perfect = old.perfect;
			great = old.great;
			good = old.good;
			bad = old.bad;
			miss = old.miss;
		}
		public bool IsValid()
		{
			// Any nonzero counter makes it valid, so a default record is invalid.
			return highCombo + hitCount + perfect + great + good + bad + miss > 0;
		}

		/// <summary>
		/// Field-by-field difference of before minus current, including rate and score.
		/// </summary>
		public static RecordNote operator -(RecordNote before, RecordNote current)
		{
			return new RecordNote()
			{
				highCombo = before.highCombo - current.highCombo,
				hitCount = before.hitCount - current.hitCount,
				perfect = before.perfect - current.perfect,
				great = before.great - current.great,
				good = before.good - current.good,
				bad = before.bad - current.bad,
				miss = before.miss - current.miss,
				rate = before.rate - current.rate,
				score = before.score - current.score,
			};
		}
	}
	[System.Serializable]
	public class ScoreBase
	{
		public string rootFileName;
		public RANK rank;
		public bool isFullCombo;
		public RecordNote noteScore;

		public ScoreBase()
		{
			rootFileName = string.Empty;
			rank = RANK.None;
			isFullCombo = false;
			noteScore = new RecordNote();
		}
		public ScoreBase(RANK rank) : this()
		{
			this.rank = rank;
		}
		/// <summary>
		/// Does not chain to the default constructor, but sets every field from old, so old must
		/// not be null.
		/// </summary>
		public ScoreBase(string rootFileName, OldUserRecord.OldHighScoreData.OldHighScoreRecord old)
		{
			this.rootFileName = rootFileName;
			rank = old.rank;
			isFullCombo = old.isFullCombo;
			this.noteScore.Convert(old.noteScore);
			this.noteScore.rate = old.rate;
			this.noteScore.score = old.score;
		}
		public ScoreBase GetCopy()
		{
			// noteScore is a struct, so the copy gets its own counters.
			return new ScoreBase()
			{
				rootFileName = rootFileName,
				rank = rank,
				isFullCombo = isFullCombo,
				noteScore = noteScore
			};
		}
		public void Setup(ScoreBase value)
		{
			rootFileName = value.rootFileName;
			rank = value.rank;
			isFullCombo = value.isFullCombo;
			noteScore = value.noteScore;
		}
		public bool IsArchiveNooo(bool isPlusMode)
		{
			return noteScore.IsArchiveNooo(isPlusMode);
		}
		/// <summary>
		/// The stored flag counts only when a positive score was recorded.
		/// </summary>
		public bool IsFullCombo()
		{
			if (noteScore.score <= 0) return false;
			return isFullCombo;
		}
		public bool IsPerfect()
		{
			return rank == RANK.Kagae;
		}
		/// <summary>
		/// Recomputes the flag from the counters. Miss always breaks a full combo, and Bad breaks
		/// it only in plus mode. A record whose counters are all zero never counts as a full combo.
		/// </summary>
		public bool IsFullCombo(bool isPlusMode)
		{
			if (!noteScore.IsValid()) return false;

			int wrongCount = noteScore.miss;
			if (isPlusMode) wrongCount += noteScore.bad;
			return wrongCount <= 0;
		}
		protected void JudgeFullCombo(bool isPlusMode) { isFullCombo = IsFullCombo(isPlusMode); }

		public static bool operator <(ScoreBase value, ScoreBase target)
		{
			return value.noteScore.score < target.noteScore.score;
		}
		public static bool operator >(ScoreBase value, ScoreBase target)
		{
			return value.noteScore.score > target.noteScore.score;
		}
		/// <summary>
		/// Builds a delta record with rank fixed at Noob and an empty rootFileName.
		/// </summary>
		public static ScoreBase operator -(ScoreBase value, ScoreBase target)
		{
			ScoreBase score = new ScoreBase
			{
				rank = RANK.Noob,
				noteScore = value.noteScore - target.noteScore,
			};
			score.noteScore.rate = value.noteScore.rate - target.noteScore.rate;
			score.noteScore.score = value.noteScore.score - target.noteScore.score;
			return score;
		}
	}
	public class Record : ScoreBase
	{
		/// <summary>
		/// Score for a chart played with every note Perfect.
		/// </summary>
		private static readonly double MAX_SCORE = 350000d;
		/// <summary>
		/// Rate points per judgement, indexed by JUDGE: Perfect 10, Great 7, Good 4, Bad 1, Miss 0.
		/// </summary>
		private static readonly int[] JUDGE_PER_RATE = new int[] { 10, 7, 4, 1, 0 };
		/// <summary>
		/// Upper rate bounds per rank index. Rate 96 first falls below 97, giving index 3 (Bob).
		/// Rate 100 falls below only 200, giving index 5 (Kagae).
		/// </summary>
		private static readonly float[] GRADE_VALUE = new float[] { 75, 86, 91, 97, 100, 200 };

		private readonly double[] JUDGE_PER_SCORE;
		private readonly int MAX_NOTE;
		private readonly int MAX_COMBO;

		private int ratePoint;
		private double scorePoint;
		private JUDGE cutJudge;
		private int endHitCount;
		public int Combo { get; private set; }

		public Record(JUDGE cutJudge, int maxNote, int maxCombo)
		{
			this.MAX_NOTE = maxNote;
			this.MAX_COMBO = maxCombo;
			Combo = 0;
			ratePoint = 0;
			scorePoint = 0d;
			// Each note gets an equal share of MAX_SCORE, scaled per judgement. With 1000 notes a
			// Perfect is worth 350, a Great about 245, a Good 140, a Bad 35 and a Miss 0. Zero
			// notes makes every value zero.
			double PER_NOTE_SCORE = MAX_NOTE <= 0 ? 0d : MAX_SCORE / MAX_NOTE;
			JUDGE_PER_SCORE = new double[(int)JUDGE.Count];
			for (int i = 0; i < JUDGE_PER_SCORE.Length; i++)
			{
				JUDGE_PER_SCORE[i] = PER_NOTE_SCORE * (JUDGE_PER_RATE[i] * 0.1f);
			}
			this.cutJudge = cutJudge;
		}
		public void AddJudge(JUDGE judge, JUDGE endJudge)
		{
			switch (judge)
			{
				case JUDGE.Perfect:
					noteScore.perfect++;
					break;
				case JUDGE.Great:
					noteScore.great++;
					break;
				case JUDGE.Good:
					noteScore.good++;
					break;
				case JUDGE.Bad:
					noteScore.bad++;
					break;
				case JUDGE.Miss:
					noteScore.miss++;
					break;
			}
			// A judge at or beyond cutJudge resets the combo. With cutJudge Bad, Bad and Miss
			// break it and Good extends it. None is not counted, but it is below any cut judge, so
			// it still extends the combo.
			if (judge >= cutJudge)
			{
				Combo = 0;
			}
			else
			{
				Combo++;
			}
			if (noteScore.highCombo < Combo) noteScore.highCombo = Combo;

			// Rate and score change only when endJudge is set. Rate is the percent of the maximum
			// rate points so far, rounded to two decimals: Perfect then Great gives 17/20, which
			// is 85.00.
			if (endJudge != JUDGE.None)
			{
				endHitCount++;
				ratePoint += JUDGE_PER_RATE[(int)endJudge];
				float NOW_MAX_RATE = endHitCount * JUDGE_PER_RATE[(int)JUDGE.Perfect];
				noteScore.rate = Mathf.RoundToInt(ratePoint / NOW_MAX_RATE * 10000f) * 0.01f;

				scorePoint += JUDGE_PER_SCORE[(int)endJudge];
				// Once the Perfect count reaches MAX_COMBO, the score snaps to exactly MAX_SCORE,
				// which overrides any accumulated float rounding.
				if (noteScore.perfect >= MAX_COMBO) scorePoint = MAX_SCORE;
				noteScore.score = Mathf.RoundToInt((float)scorePoint);
			}

			int sum = noteScore.Sum;
			// Full combo is judged once at least MAX_COMBO judgements are counted. The plus-mode
			// flag passed is whether cutJudge is Bad.
			if (sum > 0 && sum >= MAX_COMBO) JudgeFullCombo(cutJudge == JUDGE.Bad);
		}
		public ScoreBase GetScoreBase()
		{
			// Works on a copy, so the live record's hitCount and rank stay untouched.
			ScoreBase score = GetCopy();
			score.noteScore.hitCount = score.noteScore.perfect;
			score.noteScore.hitCount += score.noteScore.great;
			score.noteScore.hitCount += score.noteScore.good;
			// Bad counts as a hit only when cutJudge is past Bad, that is, when Bad does not break
			// the combo.
			if (cutJudge > JUDGE.Bad) score.noteScore.hitCount += score.noteScore.bad;

			// Noob is kept only if the rate reaches no bound at all, which means a rate of 200 or
			// more.
			score.rank = RANK.Noob;
			for (int i = 0; i < GRADE_VALUE.Length; i++)
			{
				if (score.noteScore.rate < GRADE_VALUE[i])
				{
					score.rank = (RANK)i;
					break;
				}
			}
			return score;
		}
	}
}
