/*
 * Keeps the player's achievement records and a stone balance that achievements pay into and
 * purchases draw from. The serialized save list is what gets persisted. Init rebuilds the datas
 * lookup from save, adds an entry for any missing id and gives every entry its title, description
 * and conditions, so Init must run after loading and before OnCheck, OnResetArchive or
 * GetArchiveDatas. OnCheck updates one entry's progress, levels it up while its condition is met
 * and adds the rewards to stone. Changes are persisted through the onSave callback passed in by
 * RegestedEvent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Lordetra.Archive;

[Serializable]
public class Archivement : IBundle
{
	/// <summary>
	/// Read-only from outside; within this class stone only rises in OnCheck and falls in UseStone.
	/// </summary>
	public int Stone { get { return stone; } }
	
	[SerializeField]
	private List<ArchiveData> save;
	[SerializeField]
	private int stone;

	/// <summary>
	/// Lookup by id over the same ArchiveData objects held in save, so progress changed through it
	/// is what gets saved. It is not serialized and Init rebuilds it.
	/// </summary>
	private Dictionary<ARCHIVEMENT, ArchiveData> datas;

	private Action onSave;
	private Action onLoad;

	public Archivement()
	{
		save = new List<ArchiveData>();
		datas = new Dictionary<ARCHIVEMENT, ArchiveData>();

		stone = 0;
	}

	public void Init()
    {
		// Rebuilt from scratch so a repeated Init stays consistent with save; an id that appears
		// twice in save makes Add throw.
		datas = new Dictionary<ARCHIVEMENT, ArchiveData>();

		foreach (var item in save)
        {
			datas.Add(item.id, item);
        }

		// Walks every id from Ninety_nine up to, but not including, Count. Ids missing from an
		// older save are created here and appended to save so they persist.
		for (ARCHIVEMENT i = ARCHIVEMENT.Ninety_nine; i < ARCHIVEMENT.Count; ++i)
		{
			if (!datas.ContainsKey(i))
			{
				var data = new ArchiveData(i);
				save.Add(data);
				datas.Add(i, data);
			}

			// Init runs on every entry in this range, new or loaded, on every call, so texts and
			// conditions always come from this code while saved fields such as progress carry
			// over.
			var archive = datas[i];

			switch (i)
            {
				case ARCHIVEMENT.Ninety_nine:
					archive.Init(false, "99맥스",
						"99%이상의 정확도 {0}개 획득",
						new Condition(5, 50),
						new Condition(30, 100),
						new Condition(50, 200));
					break;
				case ARCHIVEMENT.RandomPlayer:
					archive.Init(false, "예열 들어갈게요",
						"랜덤곡 {0}회 이상 클리어",
						new Condition(10, 50),
						new Condition(40, 100),
						new Condition(80, 200));
					break;
				case ARCHIVEMENT.FailMother:
					archive.Init(false, "실패는 성공의 어머니",
						"클리어 실패 {0}회",
						new Condition(1, 50),
						new Condition(10, 100),
						new Condition(30, 200));
					break;
				case ARCHIVEMENT.AlsoWakgood:
					archive.Init(false, "역시 모코님이십니다",
						"모코 난이도 {0}회 클리어",
						new Condition(10, 50),
						new Condition(30, 100),
						new Condition(50, 200));
					break;
				case ARCHIVEMENT.SoManyMinsu:
					archive.Init(false, "민수가 너무 많아",
						"민수 난이도 {0}회 클리어",
						new Condition(5, 100),
						new Condition(15, 200),
						new Condition(30, 300));
					break;
				case ARCHIVEMENT.HideOnLordetra:
					archive.Init(false, "형 은신이야",
						"히든 브가 {0}회 보기",
						new Condition(1, 50),
						new Condition(10, 100),
						new Condition(20, 200));
					break;
				case ARCHIVEMENT.Thats_It:
					archive.Init(false, "바로 이겁니다!",
						"풀 콤보 {0}회 달성",
						new Condition(10, 100),
						new Condition(30, 200),
						new Condition(50, 300));
					break;
				case ARCHIVEMENT.SuperRepeat:
					archive.Init(false, "뒤졌어 깰때까지 간다",
						"같은 노래를 연속으로 {0}회 클리어",
						new Condition(3, 100),
						new Condition(5, 200),
						new Condition(10, 300));
					break;
				case ARCHIVEMENT.Snail:
					archive.Init(false, "깜찍이",
						"노트 속도 1.0으로 {0}회 클리어",
						new Condition(5, 100),
						new Condition(10, 200),
						new Condition(20, 300));
					break;
				case ARCHIVEMENT.Waksrada:
					archive.Init(false, "모스라다",
						"노트 속도 8.0으로 {0}회 클리어",
						new Condition(5, 100),
						new Condition(10, 200),
						new Condition(20, 300));
					break;
				case ARCHIVEMENT.OhMyEye:
					archive.Init(false, "어우 눈 빠질 거 같아",
						"오차 범위 1%내로 정확도 {0}%에 맞춰 클리어",
						new Condition(90, 300),
						new Condition(80, 400),
						new Condition(70, 500));
					break;
				case ARCHIVEMENT.WhyClear:
					archive.Init(false, "깨라고 만든거 아닌데...",
						"스토리모드 히든 스테이지 1회 클리어",
						new Condition(0, 200));
					break;
				case ARCHIVEMENT.ThankYou:
					archive.Init(false, "감사합니다.",
						"스토리모드 1회 클리어",
						new Condition(0, 100));
					break;
				case ARCHIVEMENT.PointRich:
					archive.Init(false, "포인트 부자",
						"총 획득 점수 {0}만점",
						new Condition(500, 100),
						new Condition(2000, 200),
						new Condition(5000, 300));
					break;
				case ARCHIVEMENT.WJStreamer:
					archive.Init(false, "종합 모맥 스트리머",
						"{0}곡의 일반+플러스 모드 클리어",
						new Condition(200, 500));
					break;
				case ARCHIVEMENT.WJPlayer:
					archive.Init(false, "모맥 중독자",
						"{0}곡의 일반 모드 클리어",
						new Condition(100, 300));
					break;
				case ARCHIVEMENT.RhythmGhost:
					archive.Init(false, "리듬 모귀",
						"{0}곡의 플러스 모드 클리어",
						new Condition(100, 300));
					break;
				case ARCHIVEMENT.RankCollector:
					archive.Init(false, "랭크 수집가",
						"해커 이상 랭크 {0}개 획득",
						new Condition(50, 300));
					break;
				case ARCHIVEMENT.PerfectPlay:
					archive.Init(false, "무결점 플레이",
						"리카게 랭크 {0}개 획득",
						new Condition(30, 300));
					break;
				case ARCHIVEMENT.HereIsItLink:
					archive.Init(true, "형 여기 링크야",
						"결과창에서 원곡 보러가기",
						new Condition(0, 50));
					break;
				case ARCHIVEMENT.HelpMe:
					archive.Init(true, "살려주세요!",
						"갈려나간 사람들 모두 확인하기",
						new Condition(0, 50));
					break;
				case ARCHIVEMENT.Noooo:
					archive.Init(true, "아니 이럴수가",
						"미스 판정 1개로 리카게 실패하기",
						new Condition(0, 200));
					break;
				case ARCHIVEMENT.Hentai:
					archive.Init(true, "헨타이",
						"헨타이 음성 2회 듣기",
						new Condition(0, 50));
					break;
				case ARCHIVEMENT.GoodBye:
					archive.Init(true, "침바~",
						"침바 음성 듣기",
						new Condition(0, 50));
					break;
				case ARCHIVEMENT.AreYouThere:
					archive.Init(true, "계심?",
						"일반모드에서 3분간 가만히 있기",
						new Condition(0, 50));
					break;
			}
		}
	}

	/// <summary>
	/// Recomputes progress for id and pays out any levels reached. Totals-based ids copy a value
	/// from the user record, OhMyEye takes the last result's rate, and every other id counts one
	/// more occurrence. Passing isShowPopup as false lets startup checks level up without showing
	/// popups.
	/// </summary>
	public void OnCheck(ARCHIVEMENT id, bool isShowPopup = true)
    {
		var bundle = datas[id];
		var userRecord = BundlePackage.userRecord;
		bool isSave = false;

		switch (id)
		{
            case ARCHIVEMENT.OhMyEye:
                {
					// Turns the rate into a four-digit number: the appended zeros pad short values
					// and the decimal point is dropped. For example, a rate of 99.5 becomes
					// "99.50000000", then "9950000000", then 9950.
					string digits = $"{Judgement.result.noteScore.rate}0000000".Replace(".", "").Substring(0, 4);
					int progress = 0;
					// If parsing fails, progress stays 0.
					int.TryParse(digits, out progress);
					bundle.SetProgress(progress);
				}
				break;
            case ARCHIVEMENT.PointRich:
                {
					bundle.SetProgress(userRecord.GetTotalScore());
				}
				break;
            case ARCHIVEMENT.WJStreamer:
				{
					bundle.SetProgress(userRecord.GetClearCount(true) + userRecord.GetClearCount(false));
				}
				break;
            case ARCHIVEMENT.WJPlayer:
				{
					bundle.SetProgress(userRecord.GetClearCount(false));
				}
				break;
            case ARCHIVEMENT.RhythmGhost:
				{
					bundle.SetProgress(userRecord.GetClearCount(true));
				}
				break;
            case ARCHIVEMENT.RankCollector:
				{
					bundle.SetProgress(userRecord.GetRankCount(RANK.Hacker));
				}
				break;
            case ARCHIVEMENT.PerfectPlay:
				{
					bundle.SetProgress(userRecord.GetRankCount(RANK.Kagae));
				}
				break;
            default:
				{
					bundle.AddProgress();
				}
				break;
		}

		// Up to three levels can be gained in one call, for example when a total jumps past
		// several thresholds. The loop stops at completion or at the first condition that is not
		// met.
		for (int i = 0; i < 3; ++i)
        {
			if (bundle.isComplete || !bundle.IsClear())
			{
				break;
			}

			// Reward is read before LevelUp, so the stones paid are those of the level whose
			// condition was just met.
			stone += bundle.Reward;
			bundle.LevelUp();

			isSave = true;

			if (isShowPopup)
			{
				ArchivementPopup.Instance.ShowPopup(bundle);
			}
		}

		// Saves once after all level-ups rather than once per level; a call that gains nothing
		// does not save.
		if (isSave)
        {
			onSave?.Invoke();
        }
	}

	/// <summary>
	/// Only SuperRepeat has its progress zeroed; any other id just triggers a save. Throws if Init
	/// has not filled datas.
	/// </summary>
	public void OnResetArchive(ARCHIVEMENT id)
	{
		if (id == ARCHIVEMENT.SuperRepeat)
		{
			datas[id].progress = 0;
		}

		onSave?.Invoke();
	}

	public bool isEnoughStone(int amount)
    {
		return stone >= amount;
    }

	/// <summary>
	/// Spends amount and saves only when the balance covers it; otherwise returns false and leaves
	/// stone unchanged. For example, with 300 stones an amount of 500 returns false.
	/// </summary>
	public bool UseStone(int amount)
    {
		if (stone < amount)
        {
			return false;
        }

		stone -= amount;
		onSave?.Invoke();

		return true;
    }

	/// <summary>
	/// Returns a new array over datas' values, so callers cannot add or remove entries.
	/// </summary>
	public ArchiveData[] GetArchiveDatas() => datas.Values.ToArray();

	/// <summary>
	/// Stores the callbacks used by the owning save bundle; OnCheck, OnResetArchive and UseStone
	/// invoke onSave.
	/// </summary>
	void IBundle.RegestedEvent(Action save, Action load)
    {
		this.onSave = save;
		this.onLoad = load;
    }
}
