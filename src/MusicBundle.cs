using System.IO;
using System.Linq;
using UnityEngine;


/// <summary> 곡 정보 </summary>
[System.Serializable]
public class MusicInfo
{
    /// <remarks>
    /// 필드 값 자체가 속 곡에 관한 정보가 포함되어 있으므로,
    /// 저작권 정보 및 확인 정보 등을 제외하고 어드레서블 번들 번호는 포함하지 않습니다.
    /// </remarks>
    /// <summary> 곡의 제목 </summary>
    public string title;
    /// <summary> 가수 </summary>
    public string artist;
    /// <summary> 곡 분류 - 데이터상에 값을 커스텀하여 사용할 수 있습니다. </summary>
    public MUSIC_CATEGORY musicCategory;
    /// <summary> 곡 분류(스토리) - 데이터상에 값을 커스텀하여 사용할 수 있습니다. </summary>
    public STORY_CATEGORY storyCategory;
    /// <summary> BPM </summary>
    public int bpm;
    /// <summary> 곡 박자 </summary>
    public BEAT_METER beatMeter;

    /* 기타 확인용 */
    /// <summary> 음원 출처 </summary>
    public string url;
    /// <summary> 잠금 해제 버전 </summary>
    public string version;
    /// <summary> 시간 </summary>
    public int time;

    public MusicInfo()
    {
        title = string.Empty;
        artist = string.Empty;
        musicCategory = MUSIC_CATEGORY.INE;
        storyCategory = STORY_CATEGORY.DontShow;
        bpm = 0;
        beatMeter = BEAT_METER.BEAT4;
    }

    /// <summary>
    /// Needs both a title and a positive bpm; Music.SetupMusic divides by bpm.
    /// </summary>
    public bool IsSetInfo() => string.IsNullOrEmpty(title) == false && bpm > 0;
}

/// <summary> 곡에 관한 정보를 갖는 보관함 </summary>
[System.Serializable]
public abstract class MusicBundle
{
    #region Music Pack
    public class MusicPack
    {
        public string videoUrl;
        public string audioUrl;

        public MusicPack(string videoUrl, string audioUrl)
        {
            this.videoUrl = videoUrl;
            this.audioUrl = audioUrl;
        }
    }
    #endregion

    #region Fields
    public string folder;
    public string rootFileName;
    public MusicInfo info;
    public AudioClip audioClip;
    public string previewUrl;
    public MusicPack original;
    public MusicPack[] hidden;
    public Sprite album;
    public int hiddenIndex;
    public MusicSheet sheet;
    #endregion

    /// <summary>
    /// Reads the current sheet, so it throws while sheet is null.
    /// </summary>
    public MODE mode => sheet.mode;
    /// <summary> 원본 또는 히든곡 정보로 초기화합니다. </summary>
    protected MusicBundle(string folder, string rootFileName, MusicPack original, MusicInfo info)
    {
        this.folder = folder;
        this.rootFileName = rootFileName;
        this.original = original;
        this.info = info;
        // -1 means the original pack is used; any other value indexes hidden.
        hiddenIndex = -1;
    }
    /// <summary> 원본과 함께 숨겨진 곡(hidden)을 초기화합니다. </summary>
    protected MusicBundle(string folder, string rootFileName, MusicPack original, MusicInfo info, MusicPack[] hidden, string previewUrl, Sprite album) : this(folder, rootFileName, original, info)
    {
        this.hidden = hidden;
        this.previewUrl = previewUrl;
        this.album = album;
        hiddenIndex = -1;
    }
    /// <summary> 숨겨진 곡(hidden) 인덱스를 업데이트 하며 결과를 반환합니다. </summary>
    public bool UpdateHidden()
    {
        // Reset on every call so an earlier pick never carries over to this play.
        hiddenIndex = -1; // 히든곡 인덱스를 초기화합니다.

        // 히든곡 패키지가 비어있거나 스토리 모드 일때는 검사하지 않습니다.
        if(hidden != null && hidden.Length > 0 &&
           User.Instance.isStoryMode == false &&
           BundlePackage.userRecord.IsPlayedMusic(rootFileName))
        {
            bool isHidden = false;
            // 1/10 확률로 등장
            isHidden = Random.Range(0, 10) == Random.Range(0, 10);
            // 현재 시간을 확인하여 4월 1일이면 무조건 등장
            var date = System.DateTime.Now;
            // Uses the device's local clock.
            if(date.Month == 4 && date.Day == 1) isHidden = true;
            // 마지막으로 히든곡 인덱스 처리
            if(isHidden) hiddenIndex = Random.Range(0, hidden.Length);
        }
        // 결과를 반환합니다.
        return hiddenIndex >= 0;
    }
    /// <summary> 재생할 오디오 클립을 불러오는 메서드 </summary>
    public void LoadAudioClip(System.Action callback)
    {
        // hiddenIndex must already be chosen by UpdateHidden. audioClip is assigned only when
        // MusicDB calls back, before callback runs.
        MusicDB.LoadAudioClip(hiddenIndex < 0 ? original.audioUrl : hidden[hiddenIndex].audioUrl, delegate (AudioClip audioClip)
        {
            this.audioClip = audioClip;
            callback?.Invoke();
        });
    }
}

/// <summary> 플레이할 때 사용하기 위한 곡 정보 </summary>
[System.Serializable]
public class PlayMusicBundle : MusicBundle
{
    #region Custom Properties
    // 시리얼라이즈된 필드를 가져오기 위함.
    [SerializeField] private MusicSheet[] sheets;
    [SerializeField] private MODE[] activeModes;
    /// <summary>
    /// Returns a fresh copy on every call, so callers cannot alter activeModes. Each call
    /// allocates.
    /// </summary>
    public MODE[] ActiveModes
    {
        get
        {
            // 임시리스트 생성
            var list = new System.Collections.Generic.List<MODE>();
            // 모든 모드를 리스트에 추가함.
            for (int i = 0; i < activeModes.Length; i++)
                list.Add(activeModes[i]);
            // 리스트 반환
            return list.ToArray();
        }
    }
    public MusicSheet[] MusicSheets => sheets;
    #endregion

    #region Init
    public PlayMusicBundle(string folder, string rootFileName, MusicPack original, MusicInfo info, MusicPack[] hidden, string previewUrl, Sprite album, MusicSheet[] sheets) : base(folder, rootFileName, original, info, hidden, previewUrl, album)
    {
        this.sheets = sheets;
        // 시트들로 부터 모드 배열을 얻어옴.
        activeModes = sheets.Select(s => s.mode).ToArray();
        // sheets must hold at least one entry or this throws. The first sheet becomes the default.
        this.sheet = sheets[0];
    }
    #endregion

    /// <summary> 특정 모드 존재 여부 </summary>
    public bool IsContains(MODE mode) => ActiveModes.Contains(mode);

    /// <summary> 모드를 바꾸고 결과를 반환합니다. </summary>
    public bool ChangeMode(bool isLeft)
    {
        // 현재 인덱스 값 검색
        var index = System.Array.IndexOf(ActiveModes, sheet.mode);
        // 원하는 인덱스 값 계산
        var newIndex = Mathf.Clamp(index + (isLeft ? -1 : 1), 0, ActiveModes.Length - 1);
        // 인덱스를 통해 시트 객체 변경
        sheet = sheets[newIndex];
        // 결과 반환
        return index != newIndex;
    }

    /// <summary> 모드를 바꾸고 결과를 반환합니다. </summary>
    public bool ChangeMode(MODE mode)
    {
        // If a mode appears more than once, the first matching sheet is chosen.
        if (ActiveModes.Contains(mode) == false) return false;
        // 인덱스 값 검색
        var index = System.Array.IndexOf(ActiveModes, mode);
        // 인덱스를 통해 시트 객체 변경
        sheet = sheets[index];
        // 결과 반환
        return true;
    }

    /// <summary> 포함된 시트중 원하는 범위에 해당하는 시트가 한개라도 있으면 true </summary>
    public bool ContainsLevel(int min, int max)
    {
        // Both bounds are inclusive. The loop variable hides the sheet field.
        foreach (var sheet in sheets) if (min <= sheet.level && sheet.level <= max) return true;
        return false;
    }
}

public class EditMusicBundle : MusicBundle
{
    /// <summary>
    /// No video or audio URLs and no hidden packs, so hiddenIndex stays -1.
    /// </summary>
    public EditMusicBundle(string folder, string rootFileName, MusicInfo info, AudioClip audioClip) : base(folder, rootFileName, new MusicPack(string.Empty, string.Empty), info)
    {
        this.audioClip = audioClip;
        this.sheet = new MusicSheet(); // 편집모드에서는 시트가 항상 하나씩 존재함.
    }

    #region MusicInfo
    /// <summary> 에디터상에서 불러온 곡 정보를 파일로 저장합니다. </summary>
    private void SaveMusicInfo()
    {
        // Overwrites any existing info file rather than appending.
        using (StreamWriter stw = new StreamWriter(Paths.GetMusicFilePath(folder, rootFileName, "info"), false))
        {
            var infoStr = JsonUtility.ToJson(info, true);
            // Encrypted after JSON serialization, so reading it back must decrypt before parsing.
            infoStr = CryptManager.Encrypt(infoStr);
            stw.Write(infoStr);
        }
    }
    #endregion

    #region File Handling
    #region Sheet

    /// <summary> 시트를 새로 준비하는 메서드 </summary>
    public void CreateNewSheet()
    {
        if (sheet.IsChange)
        {
            // Button index 0 saves first, 1 discards the changes, and 2 cancels and leaves the
            // sheet as it is.
            Singleton<Popup>.Instance.Show("새로 만들기\n변경 내용을 저장하시겠습니까?", "저장", "저장 안 함", "취소", delegate (int index)
            {
                switch (index)
                {
                    case 0:
                        // 저장을 했다면 새로만들기를 진행합니다.
                        SaveSheet(delegate (bool isSave)
                        {
                            // A failed or cancelled save keeps the current notes.
                            if(isSave) CreateNewSheetHandler();
                        });
                        break;
                    case 1: CreateNewSheetHandler(); break;
                    case 2: break;
                }
            });
        }
        else CreateNewSheetHandler();
    }
    private void CreateNewSheetHandler()
    {
        // Cleared first so the UI and generator setup that follows receive the emptied sheet.
        sheet.NewSheet(); // 기존의 모든 노트 정보를 삭제합니다.

        Singleton<EditInfoUI>.Instance.Setup(this);
        EditGenerator.Instance.SetupGenerator(this);
        Singleton<SystemPopup>.Instance.Show($"파일을 새로 만들었습니다.");
    }

    /// <summary> 악보의 기본 정보를 변경하기 위한 메서드 </summary>
    public void ChangeMusicInfo(bool isNew,System.Action onEnd = null)
    {
        Singleton<EditMusicInfo>.Instance.Show(isNew, this, (bool isConfirm) =>
        {
            // 수락이 되었다면 에디터상의 곡 정보를 최신화 함.
            if (isConfirm)
            {
                SaveMusicInfo();
                // A new file skips the refresh and the message. onEnd still runs whether or not
                // the dialog was confirmed.
                if(isNew == false)
                {
                    // 새로운 파일 생성이면 아래 호출은 불필요.
                    EditGenerator.Instance.UpdateGenerator();
                    Singleton<EditInfoUI>.Instance.Setup(this);
                    Singleton<SystemPopup>.Instance.Show($"기본 정보를 성공적으로 변경했습니다.");
                }
            }
            onEnd?.Invoke();
        });
    }

    /// <summary> 시트를 저장하기 위한 메서드 </summary>
    public void SaveSheet(System.Action<bool> onEndSave = null)
    {
        // 제작자가 누구인지 알 수 없으면 노트 정보를 저장하지 않음.
        if (string.IsNullOrEmpty(sheet.Maker))
        {
            Singleton<Popup>.Instance.Show("저장 실패\n제작자 이름이 비었습니다.");
            onEndSave?.Invoke(false);
            return;
        }
        // A sheet with no notes is never written.
        if(sheet.notes.Length == 0)
        {
            Singleton<Popup>.Instance.Show("저장 실패\n노트 정보가 없습니다.");
            onEndSave?.Invoke(false);
            return;
        }
        // 파일 명이 없으면 다른 이름으로 저장 진행
        if (string.IsNullOrEmpty(sheet.fileName)) { AnotherSaveSheet(onEndSave); return; }
        // 파일 명이 있다면 바로 저장
        sheet.Save(folder);
        Singleton<EditInfoUI>.Instance.Setup(this);
        Singleton<SystemPopup>.Instance.Show("파일 저장 완료");
        onEndSave?.Invoke(true);
    }
    /// <summary> 시트를 다른 파일명으로 저장하기 위한 메서드 </summary>
    public void AnotherSaveSheet(System.Action<bool> onEndSave = null)
    {
        // The same checks repeat here because this can be called directly, not only from
        // SaveSheet.
        if (string.IsNullOrEmpty(sheet.Maker))
        {
            Singleton<Popup>.Instance.Show("저장 실패\n제작자 이름이 비었습니다.");
            onEndSave?.Invoke(false);
            return;
        }
        if (sheet.notes.Length == 0)
        {
            Singleton<Popup>.Instance.Show("저장 실패\n노트 정보가 없습니다.");
            onEndSave?.Invoke(false);
            return;
        }
        // The suggested name is the root file name, a space, then the mode name.
        string presetFileName = $"{rootFileName} {sheet.mode}";
        // 파일 매니저를 불러옴
        Singleton<EditDirectory>.Instance.Open("다른 이름으로 저장", "저장", folder, presetFileName,
        EditDirectory.TYPE.Save, EditDirectory.EXTENTION.File, true, delegate (string fileName)
        {
            // A null or empty name reports failure and saves nothing.
            if(string.IsNullOrEmpty(fileName))
            {
                onEndSave?.Invoke(false);
                return;
            }
            // 시트 확장자가 붙은 완벽한 파일 명이 들어옴.
            sheet.ChangeFileName(fileName);
            sheet.Save(folder);

            Singleton<EditInfoUI>.Instance.Setup(this); // 에디터의 표시를 최신화
            Singleton<SystemPopup>.Instance.Show("파일 저장 완료");
            onEndSave?.Invoke(true);
        });
    }
    /// <summary> 시트를 불러오기 위한 메서드 </summary>
    public void LoadSheet(System.Action<bool> onLoad = null)
    {
        // Same three-button prompt as CreateNewSheet. Loading goes ahead only if the save succeeds
        // or the changes are discarded.
        if (sheet.IsChange)
        {
            Singleton<Popup>.Instance.Show("파일 열기\n변경 내용을 저장하시겠습니까?", "저장", "저장 안 함", "취소", delegate (int index)
            {
                switch (index)
                {
                    case 0:
                        SaveSheet(delegate (bool isSave)
                        {
                            if (isSave) LoadSheetHandler(onLoad);
                        });
                        break;
                    case 1: LoadSheetHandler(onLoad); break;
                    case 2: break;
                }
            });
        }
        else LoadSheetHandler(onLoad);
    }
    private void LoadSheetHandler(System.Action<bool> onLoad = null)
    {
        Singleton<EditDirectory>.Instance.Open("불러오기", "열기", folder,
        EditDirectory.TYPE.Load, EditDirectory.EXTENTION.File, true, delegate (string fileName)
        {
            // A null or empty name reports failure without touching the sheet.
            if(string.IsNullOrEmpty(fileName))
            {
                onLoad?.Invoke(false);
                return;
            }
            // 시트 확장자가 붙은 완벽한 파일 명이 들어옴.
            if(sheet.Load(folder, fileName))
            {
                // Reported only when Load returns true. On false, the UI and generator are left as
                // they were.
                Singleton<SystemPopup>.Instance.Show("파일 열기 완료");
                // 정보를 에디터에 반영함
                Singleton<EditInfoUI>.Instance.Setup(this);
                // 각종 이펙트를 초기화함.
                EditGenerator.Instance.SetupGenerator(this);
                onLoad?.Invoke(true);
            }
            else onLoad?.Invoke(false);
        });
    }
    #endregion
    #endregion
}
/// <summary> 레벨 검색을 통해 랜덤한 모드를 가질 수 있도록 하는 클래스 </summary>
public class RandomMusicBundle
{
    /// <summary> 파일 명 </summary>
    public string rootFileName;
    /// <summary> 포함된 모드 </summary>
    public MODE[] mode;

    public RandomMusicBundle(string rootFileName, MODE[] mode)
    {
        this.rootFileName = rootFileName;
        this.mode = mode;
    }
}

public static class BundleHandler
{
    /// <summary> 랜덤 모드 서치 </summary>
    public static System.Collections.Generic.List<RandomMusicBundle> Extract(PlayMusicBundle[] allBundles, int minLevel,int maxLevel)
    {
        var list = new System.Collections.Generic.List<RandomMusicBundle>();
        foreach(var bundle in allBundles)
        {
            // Bundles in category None are skipped.
            if (bundle.info.musicCategory != MUSIC_CATEGORY.None)
            {
                var modes = new System.Collections.Generic.List<MODE>();
                foreach(var sheet in bundle.MusicSheets)
                {
                    // Inclusive on both ends, the same as ContainsLevel.
                    if (minLevel <= sheet.level && sheet.level <= maxLevel)
                        modes.Add(sheet.mode);
                }
                // Bundles with no sheet in range are left out, so the list may be empty.
                if(modes.Count > 0) list.Add(new RandomMusicBundle(bundle.rootFileName, modes.ToArray()));
            }
        }
        return list;
    }
}
