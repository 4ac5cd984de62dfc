/*
 * Serializable shapes of an older save format. UserRecord's ScoreBase and RecordNote convert from
 * these. OldHighScoreData keeps one entry's best result along with beforeList of earlier records,
 * and OldUserRecord groups those lists with play stats and music-list history.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Lordetra.OldUserRecord
{
	[System.Serializable]
	public class OldHighScoreData
	{
		[System.Serializable]
		public struct NoteScore
		{
			public int highCombo;
			public int hitCount;
			public int perfect;
			public int great;
			public int good;
			public int bad;
			public int miss;
		}
		[System.Serializable]
		public class OldHighScoreRecord
		{
			public RANK rank;
			public NoteScore noteScore;
			public float rate;
			public int score;
			public bool isFullCombo;
		}

		public string folderName;
		public MODE mode;
		public bool isPlusMode;
		public List<OldHighScoreRecord> beforeList;
		public RANK rank;
		public NoteScore noteScore;
		public float rate;
		public int score;
		public bool isFullCombo;
		public int clearCount;
		public int failCount;
	}
	[System.Serializable]
	public class OldUserRecord
	{
		public List<OldHighScoreData> highscoreList;
		[Header("User Info")]
		public int storyClearCount;
		public long playTime;
		[Header("Music List")]
		public UserRecord.LastSelectedMusic lastSelected;
		public List<string> playedRandomList;
		[Header("Hidden")]
		public List<string> playedHiddenList;
	}
}
