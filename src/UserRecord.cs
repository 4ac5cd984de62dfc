using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using Lordetra.UserRecord;

/// <summary>
/// 유저의 플레이 기록
/// </summary>
[Serializable]
public class UserRecord : IBundle
{
    //곡, 모드, 플러스 여부별 최고 기록
    public List<HighScoreData> highScoreList;

    [Header("User Info")]
    //스토리 난이도별 클리어 횟수
    public int[] storyClearCount;
    //플레이 시간(초)
    public long playTime;

    [Header("Music List")]
    public LastSelectedMusic lastSelected;
    public List<string> playedRandomList;
    //마지막으로 고른 곡
    public string repeatMusic;

    //db에 저장하기 위한 이벤트
    private Action onSave;

    public UserRecord()
    {
        highScoreList = new List<HighScoreData>();
        storyClearCount = new int[(int)STORY_DIFFICULT.Count];
        playTime = 0;
        lastSelected = new LastSelectedMusic();
        playedRandomList = new List<string>();
        repeatMusic = string.Empty;
    }

    public void RegestedEvent(Action onSave, Action onLoad)
    {
        this.onSave = onSave;
    }

    /// <summary> 기록이 없으면 빈 기록을 반환합니다. </summary>
    public HighScoreData GetHighScore(string rootFileName, MODE mode, bool isPlusMode)
    {
        var data = FindHighScore(rootFileName, mode, isPlusMode);
        return data ?? new HighScoreData(rootFileName, mode, isPlusMode);
    }

    public HighScoreData GetHighScore(MusicBundle bundle, bool isPlusMode)
    {
        return GetHighScore(bundle.rootFileName, bundle.mode, isPlusMode);
    }

    /// <summary> 플레이 결과를 기록하고, 최고 기록이면 true 를 반환합니다. </summary>
    public bool OnRecord(ScoreBase result, MusicBundle bundle, bool isClear, bool isPlusMode)
    {
        var data = GetOrAddHighScore(bundle.rootFileName, bundle.mode, isPlusMode);
        var isNewRecord = data.OnRecord(result, isClear, BundlePackage.closet.IsEquipMode(bundle.mode));

        Save();
        return isNewRecord;
    }

    public void OnRecordPlayCount(PlayMusicBundle bundle, bool isPlusMode)
    {
        GetOrAddHighScore(bundle.rootFileName, bundle.mode, isPlusMode).playCount++;
    }

    public bool IsPlayedMusic(string rootFileName)
    {
        return highScoreList.Any(h => h.rootFileName == rootFileName && h.playCount > 0);
    }

    public void OnPlayTimeRecord(int seconds)
    {
        playTime += seconds;
        Save();
    }

    public int GetTotalScore()
    {
        return highScoreList.Sum(h => h.noteScore.score);
    }

    public int GetClearCount(bool isPlusMode)
    {
        return highScoreList.Count(h => h.isPlusMode == isPlusMode && h.clearCount > 0);
    }

    /// <summary> 해당 랭크 이상의 기록 수 </summary>
    public int GetRankCount(RANK rank)
    {
        return highScoreList.Count(h => h.rank >= rank);
    }

    public void Save()
    {
        onSave?.Invoke();
    }

    private HighScoreData FindHighScore(string rootFileName, MODE mode, bool isPlusMode)
    {
        return highScoreList.Find(h => h.rootFileName == rootFileName && h.mode == mode && h.isPlusMode == isPlusMode);
    }

    private HighScoreData GetOrAddHighScore(string rootFileName, MODE mode, bool isPlusMode)
    {
        var data = FindHighScore(rootFileName, mode, isPlusMode);
        if (data == null)
        {
            data = new HighScoreData(rootFileName, mode, isPlusMode);
            highScoreList.Add(data);
        }

        return data;
    }
}
