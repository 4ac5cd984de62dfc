/*
 * Keeps one chart's best result for a play mode, plus clear and fail counters and a rolling
 * history of the last ten results. OnRecord runs after each play. It appends the result to the
 * history and bumps a counter. On a clear that beats the stored score, it copies the new result in
 * and raises the shared isNewScore flag. RecoverFullCombo rebuilds the full-combo flag from the
 * stored score and the history, and SortName yields a cached ordering key.
 */
using System.Linq;
using System.Collections.Generic;
using Lordetra.UserRecord;

[System.Serializable]
public class HighScoreData : ScoreBase
{
    /// <summary>
    /// Static, so one flag is shared by every record; OnRecord sets it only on clears, so a failed
    /// play leaves the previous value in place.
    /// </summary>
    public static bool isNewScore = false;

    public MODE mode;
    public bool isPlusMode;
    public int playCount;
    public int clearCount;
    public int failCount;
    public List<ScoreBase> beforeList;

    private string sortName;

    public ScoreBase oldScore { get; private set; }

    public HighScoreData() : base()
    {
        rootFileName = string.Empty;
        mode = MODE.None;
        isPlusMode = false;

        playCount = 0;
        clearCount = 0;
        failCount = 0;
        beforeList = new List<ScoreBase>();
    }

    public HighScoreData(string rootFileName, MODE mode, bool isPlusMode)
    {
        this.rootFileName = rootFileName;
        this.mode = mode;
        this.isPlusMode = isPlusMode;

        playCount = 0;
        clearCount = 0;
        failCount = 0;
        beforeList = new List<ScoreBase>();
    }

    public HighScoreData(Lordetra.OldUserRecord.OldHighScoreData old)
    {
        rootFileName = old.folderName;

        rank = old.rank;
        isFullCombo = old.isFullCombo;
        noteScore.Convert(old.noteScore);
        noteScore.rate = old.rate;
        noteScore.score = old.score;

        mode = old.mode;
        isPlusMode = old.isPlusMode;
        // The older record has no play counter, so it is derived: 4 clears and 2 fails give 6
        // plays.
        playCount = old.clearCount + old.failCount;
        clearCount = old.clearCount;
        failCount = old.failCount;
        beforeList = new List<ScoreBase>(old.beforeList.Select(record => new ScoreBase(rootFileName, record)));
    }

    public bool OnRecord(ScoreBase result, bool isClear, bool isEquip = false)
    {
        if (!isEquip)
        {
            if (beforeList.Count >= 10)
            {
                beforeList.RemoveAt(0);
            }
            beforeList.Add(result.GetCopy());
        }

        if (!isClear)
        {
            failCount++;
            return false;
        }
        else
        {
            clearCount++;
            isNewScore = false;
            // Snapshot taken before any update, so oldScore holds the best score as it stood
            // before this play.
            oldScore = GetCopy();
            if (this < result)
            {
                if (!isEquip)
                {
                    Setup(result);
                }

                isNewScore = true;
            }

            if (result.isFullCombo) 
            {
                isFullCombo = true;
            }

            if(isEquip && rank == RANK.None)
            {
                rank = RANK.Mark;
            }
        }

        return isNewScore;
    }

    public void RecoverFullCombo()
    {
        //이미 full콤보한 기록이 있으면 확인 x
        isFullCombo = IsFullCombo(isPlusMode);
        if (isFullCombo) return;

        //지금까지 플레이 한 기록 중 full콤보한 기록이 있는지 확인
        foreach (var oldResult in beforeList)
        {
            if (oldResult.IsFullCombo(isPlusMode))
            {
                isFullCombo = true;
                break;
            }
        }
    }

    public string SortName()
    {
        if (string.IsNullOrEmpty(sortName))
        {
            // Built once and cached, e.g. "song", mode 2 and plus mode give "song2B"; a later
            // change to mode or isPlusMode is not reflected.
            sortName = string.Format("{0}{1}{2}", rootFileName, (int)mode, isPlusMode ? "B" : "A");
        }

        return sortName;
    }
}
