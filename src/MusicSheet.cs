/*
 * Holds the note chart used in play and in the editor. NoteData is one note with its timing, and
 * SheetData is the JSON form that gets saved and loaded. MusicSheet wraps a SheetData and tracks
 * whether it has been edited: every public setter marks it changed, while NewSheet, Save, Load and
 * OnEndLoad clear the mark. Save writes the data as encrypted JSON. Load reads, decrypts and
 * parses a file, and puts the previous data back if anything fails.
 */
using UnityEngine;
using System.IO;

/// <summary> 노트 정보 구조체 </summary>
[System.Serializable]
public struct NoteData
{
    #region Fields
    public NOTE type;
    public int index;
    public double headMilliSec;
    public double tailMilliSec;
    #endregion
    #region Optimization
    /// <summary> 해당 노트의 콤보 수를 구하는 메서드 </summary>
    /// <remarks> 롱노트의 경우 한마디에 4틱 기준입니다. </remarks>
    public int ComboCount()
    {
        switch (type)
        {
            case NOTE.Single:
                return 1;
            // A long note counts its head plus one combo per span of notePerMilliSec * 4, rounded
            // up. For example, with diff 1000 and notePerMilliSec 100, 1000 / 400 = 2.5, which
            // rounds up to 3, so the note is worth 4.
            case NOTE.Long:
                double diff = tailMilliSec - headMilliSec;
                return 1 + Mathf.CeilToInt((float)(diff / (Music.Instance.notePerMilliSec * 4d)));
            default:
                return 0;
        }
    }
    #endregion

}

/// <summary> 노트 리스트 보관함 </summary>
[System.Serializable]
public class MusicSheet
{
    #region Sheet Data
    [System.Serializable]
    public class SheetData
    {
        public string fileName;
        public string maker;
        public KEY key;
        public MODE mode;
        public int level;
        public NoteData[] notes;
    }
    #endregion

    #region Fields
    //모든 노트 정보 리스트
    private SheetData data;
    #region Check
    //편집된 여부를 저장합니다.
    private bool isChange;
    #region Properties
    public bool IsChange
    {
        get => isChange;
        // Setting the flag, even to false, refreshes the editor title whenever an EditInfoUI
        // instance exists.
        private set
        {
            isChange = value;
            EditInfoUI infoUI = Singleton<EditInfoUI>.Instance;
            if (infoUI != null) infoUI.OnChangedEditorTitle();
        }
    }
    #endregion
    #endregion
    #endregion

    #region Properties
    public string fileName => data.fileName;
    #region Info
    public string Maker
    {
        get => data.maker;
        set
        {
            data.maker = value;
            IsChange = true;
        }
    }
    public KEY key
    {
        get { return data.key; }
        set
        {
            data.key = value;
            IsChange = true;
        }
    }
    public MODE mode
    {
        get => data.mode;
        set
        {
            data.mode = value;
            IsChange = true;
        }
    }
    public int level
    {
        get => data.level;
        set
        {
            data.level = value;
            IsChange = true;
        }
    }
    #endregion

    public NoteData[] notes
    {
        get => data.notes;
        set
        {
            // A null array is stored as an empty one, so callers such as SaveSheet can read
            // notes.Length safely.
            if(value is null) data.notes = new NoteData[0];
            else data.notes = value;
            IsChange = true;
        }
    }
    #endregion

    #region Init
    public MusicSheet()
    {
        data = new SheetData();
        data.notes = new NoteData[0];
        IsChange = false;
    }
    public MusicSheet(SheetData data)
    {
        this.data = data;
        IsChange = false;
    }
    /// <summary> 새로운 시트를 만들 때 호출합니다. </summary>
    public void NewSheet()
    {
        data.fileName = string.Empty;
        data.notes = new NoteData[0];
        IsChange = false;
    }
    #endregion

    #region File Handling
    /// <summary> 파일 명을 변경합니다. </summary>
    public void ChangeFileName(string fileName)
    {
        // Renaming a sheet does not mark it as changed.
        data.fileName = fileName;
    }
    /// <summary> 파일 저장 </summary>
    public void Save(string folder)
    {
        string path = Paths.GetMusicFilePath(folder, data.fileName, "txt");
        using(StreamWriter stw = new StreamWriter(path, false))
        {
            var sheetStr = JsonUtility.ToJson(data, true);
            sheetStr = CryptManager.Encrypt(sheetStr);
            stw.Write(sheetStr);
        }
        // The flag is cleared only after the write finishes. If the write throws, the sheet stays
        // marked as changed.
        IsChange = false;
    }
    /// <summary> 파일을 불러옵니다. </summary>
    /// <param name="folder"> 곡 폴더 경로 </param>
    /// <param name="fileName"> 시트 파일 명 </param>
    public bool Load(string folder, string fileName)
    {
        string path = Paths.GetMusicFilePath(folder, fileName, "txt");
        // Keeps the current data so the catch block can restore it after a failed read or parse.
        SheetData tempData = data;
        // When the file is missing, str is null and ReadToEnd throws. That exception reaches the
        // catch block, so this method returns false.
        using (StreamReader str = File.Exists(path) ? new StreamReader(path) : null)
        {
            try
            {
                string message = str.ReadToEnd().Trim();
                message = CryptManager.Decrypt(message);
                data = JsonUtility.FromJson<SheetData>(message);
                // The name passed in replaces whatever fileName was stored in the file.
                data.fileName = fileName;
                IsChange = false;
            }
            catch
            {
                Singleton<SystemPopup>.Instance.Show($"시트 일기 실패!\n 경로가 잘못되었습니다. {path}");
                data = tempData;
                return false;
            }
        }
        return true;
    }
    /// <summary> 파일 처리가 끝났을 때 호출합니다. </summary>
    public void OnEndLoad()
    {
        IsChange = false;
    }
    #endregion
}
