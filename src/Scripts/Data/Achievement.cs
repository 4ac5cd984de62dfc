/*
 * ARCHIVEMENT lists every entry, and ArchiveData holds one entry's saved level and progress plus
 * display data that is not serialized. Init must run after construction, because conditions stays
 * null until then and most properties read it. Icons and rank frames come from the static getIcons
 * and getRankFrame events; without handlers at Init or LevelUp time they stay null. Callers raise
 * progress with AddProgress or SetProgress, test IsClear, then call LevelUp to move on to the next
 * condition.
 */
using UnityEngine;

public enum ARCHIVEMENT
{
	Ninety_nine,
	RandomPlayer,
	Thats_It,
	FailMother,
	AlsoWakgood,
	SoManyMinsu,
	HideOnLordetra,
	SuperRepeat,
	Snail,
	Waksrada,
	ThankYou,
	WhyClear,
	PointRich,
	WJPlayer,
	RhythmGhost,
	WJStreamer,
	RankCollector,
	PerfectPlay,
	OhMyEye,
	HereIsItLink,
	HelpMe,
	Noooo,
	Hentai,
	GoodBye,
	AreYouThere,
	Count
}

namespace Lordetra.Archive
{
	public enum ARCHIVE_RANK
	{
		Noob,
		Pro,
		Hacker,
		Count
	}
	[System.Serializable]
	public class Condition
	{
		public int value;
		public int reward;

		public Condition(int value, int reward)
		{
			this.value = value;
			this.reward = reward;
		}
	}
	[System.Serializable]
	public class ArchiveData
	{
		public static event System.Func<ARCHIVEMENT, Sprite> getIcons;
		public static event System.Func<int, Sprite> getRankFrame;
		public ARCHIVEMENT id;
		public int currentLevel;
		public int progress;
		[System.NonSerialized] public string title;
		[System.NonSerialized] private string description;
		[System.NonSerialized] public Sprite icon;
		[System.NonSerialized] public Sprite rankFrame;
		[System.NonSerialized] public bool isHidden;
		/// <summary>
		/// One entry per level: value is that level's target and reward its payout.
		/// </summary>
		[System.NonSerialized] private Condition[] conditions;

		/// <summary>
		/// Complete once currentLevel passes the last condition. With 3 conditions, levels 0 to 2
		/// are active and level 3 is complete.
		/// </summary>
		public bool isComplete { get { return currentLevel >= conditions.Length; } }
		/// <summary>
		/// A current target of zero or below marks an event entry, which has no numeric goal; its
		/// description is shown unformatted.
		/// </summary>
		public bool IsEvent { get { return maxProgress <= 0; } }
		public int maxProgress
		{
			get
			{
				// The clamp lets a completed entry report its last target instead of indexing past
				// the array.
				int conditionIndex = Mathf.Clamp(currentLevel, 0, conditions.Length - 1);
				return conditions[conditionIndex].value;
			}
		}
		public int Reward
		{
			get
			{
				if (isComplete) return 0;
				return conditions[currentLevel].reward;
			}
		}
		public string Title
		{
			get
			{
				if (isComplete) return title + " <size=80%>MAX</size>";
				if (conditions.Length <= 1) return title;
				return string.Format("{0} <size=80%>Lv.{1}</size>", title, currentLevel + 1);
			}
		}
		public string Description
		{
			get
			{
				if (IsEvent) return description;
				int conditionIndex = Mathf.Clamp(currentLevel, 0, conditions.Length - 1);
				return string.Format(description, conditions[conditionIndex].value);
			}
		}
		public string ClearDescription
		{
			get
			{
				if (IsEvent) return description;
				// Uses the previous level's target, the one just cleared; at level 0 the clamp
				// falls back to the first target.
				int conditionIndex = Mathf.Clamp(currentLevel - 1, 0, conditions.Length - 1);
				return string.Format(description, conditions[conditionIndex].value);
			}
		}

		public ArchiveData(ARCHIVEMENT id)
		{
			this.id = id;

			progress = 0;
			currentLevel = 0;
			conditions = null;
			title = string.Empty;
			description = string.Empty;
			icon = null;
			isHidden = false;
		}
		public void Init(bool isHidden, string title, string description, params Condition[] conditions)
		{
			this.title = title;
			this.description = description;
			this.icon = getIcons?.Invoke(id);
			this.isHidden = isHidden;
			this.conditions = conditions;
			SetRankFrame();
		}

		public void AddProgress()
		{
			progress++;
		}
		public void SetProgress(int amount)
		{
			progress = amount;
		}

		public bool IsClear()
		{
			if (isComplete) return false;
			switch (id)
			{
				case ARCHIVEMENT.PointRich:
					// PointRich targets are scaled by 10000, so a value of 5 needs progress of
					// 50000.
					return progress >= maxProgress * 10000;
				case ARCHIVEMENT.OhMyEye:
					// OhMyEye clears when progress is within 100 of value*100, bounds included. A
					// value of 5 accepts 400 to 600.
					int start = (maxProgress - 1) * 100;
					int final = (maxProgress + 1) * 100;

					return start <= progress && progress <= final;
				default:
					return progress >= maxProgress;
			}
		}
		public void LevelUp()
		{
			if (isComplete) return;
			currentLevel++;
			SetRankFrame();
		}
		private void SetRankFrame()
		{
			// The frame index is Count minus the number of conditions plus the level. With 3
			// conditions, level 0 gives Noob and level 2 gives Hacker. A single-condition entry
			// starts at Hacker, and a complete one always shows Hacker.
			if (isComplete)
				rankFrame = getRankFrame?.Invoke((int)ARCHIVE_RANK.Hacker);
			else
				rankFrame = getRankFrame?.Invoke((int)ARCHIVE_RANK.Count - conditions.Length + currentLevel);
		}
		public override string ToString()
		{
			return id.ToString();
		}
	}
}
