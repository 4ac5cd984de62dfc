/*
 * Loads every music bundle through MusicDB, sorts them by category and then by root file name,
 * sets up the save-backed record, closet, story and achievement bundles, and publishes all of it
 * through static fields for other scenes to read. Start must run first, because it stores the
 * resource bundle and the start time; StartInitialize is then called from outside with a progress
 * callback, and OnEndLoadData runs once loading completes. It then waits, fades out, locks the
 * cursor and loads the Title scene, while this object persists to mute on focus loss and log play
 * time on quit.
 */
using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;

public class BundlePackage : MonoBehaviour
{
    /// <summary>
    /// Inspector-assigned bundles; OnEndLoadData initialises them and copies their values into the
    /// static fields below.
    /// </summary>
    [SerializeField] private UserRecordBundle _userRecordBundle;
    [SerializeField] private StoryBundle _storyBundle;
    [SerializeField] private ClosetBundle _userClosetBundle;
    [SerializeField] private ResourceBundle _resourceBundle;
    [SerializeField] private ArchivementBundle _archivementBundle;

    /// <summary>
    /// 리소스 번들
    /// </summary>
    public static ResourceBundle resourceBundle;
    /// <summary>
    /// 유저 기록
    /// </summary>
    public static UserRecord userRecord;
    /// <summary>
    /// 스토리 정보
    /// </summary>
    public static StoryBundle storyBundle;
    /// <summary>
    /// 유저 옷장
    /// </summary>
    public static Closet closet;
    /// <summary>
    /// 유저 업적
    /// </summary>
    public static Archivement archivement;
    /// <summary>
    /// 모든 곡 정보
    /// </summary>
    public static PlayMusicBundle[] allBundles;

    /// <summary>
    /// Set in Start and read on quit to work out how many seconds were played.
    /// </summary>
    System.DateTime startTime;

    private void Start()
    {
        startTime = System.DateTime.Now;
        resourceBundle = _resourceBundle;

        // Keeps this object alive through the Title scene load, so the focus and quit handlers
        // keep running.
        DontDestroyOnLoad(this.gameObject);
    }

    public void StartInitialize(System.Action<float, bool> onProgress)
    {
        // MusicDB passes the loaded bundles to OnEndLoadData and forwards progress updates to
        // onProgress.
        MusicDB.LoadPlaybundles(OnEndLoadData, onProgress);
    }

    private void OnEndLoadData(PlayMusicBundle[] bundles)
    {
        allBundles = bundles;

        // 정렬
        System.Array.Sort(allBundles, delegate (PlayMusicBundle b1, PlayMusicBundle b2)
        {
            // Orders by category number first, with root file name breaking ties: category 0 "b"
            // sorts before category 1 "a", and within one category "a" sorts before "b".
            if ((int)b1.info.musicCategory < (int)b2.info.musicCategory) return -1;
            else if ((int)b1.info.musicCategory > (int)b2.info.musicCategory) return 1;
            else return b1.rootFileName.CompareTo(b2.rootFileName);
        });

        // 저장소 파일 체크
        _userRecordBundle.Init(Paths.KEY_SAVE_RECORD, "UserRecord.lordetra");
        // Each bundle is initialised before its value is read further down.
        _userClosetBundle.Init(Paths.KEY_SAVE_CLOSET, "UserCloset.lordetra");
        _resourceBundle.Init();
        _storyBundle.Init(Paths.KEY_SAVE_STORY, "Story.lordetra");

        // 데이터 폴더 삭제
        string directoryPath = Path.Combine(Application.dataPath, Paths.FOLDER_SAVE_DATA);
        // Recursively deletes this folder under the application data path, with everything inside
        // it.
        if (Directory.Exists(directoryPath))
        {
            // 지우기
            Directory.Delete(directoryPath, true);
        }

        userRecord = _userRecordBundle.value;
        storyBundle = _storyBundle;
        closet = _userClosetBundle.value;

        // 업적 체크
        _archivementBundle.Init(Paths.KEY_SAVE_ARCHIVEMENT, ".lordetra");
        archivement = _archivementBundle.value;

        // Run as a coroutine so the fade starts after a half-second wait instead of right away.
        StartCoroutine(StartGame());
    }

    private IEnumerator StartGame()
    {
        yield return new WaitForSeconds(0.5f);

        Singleton<Fader>.Instance.FadeOut(delegate
        {
            Cursor.visible = false;
            // The cursor is hidden and locked before Title loads.
            Cursor.lockState = CursorLockMode.Locked;
            SceneManager.LoadSceneAsync("Title");
        });        
    }

    private void OnApplicationFocus(bool focus)
    {
        // Mutes when the window loses focus and unmutes when focus comes back.
        Setting.Instance.SwitchMute(!focus);
    }

    private void OnApplicationQuit()
    {
        // userRecord is still null if the app quits before loading finishes; the cast truncates,
        // so 95.7 seconds is recorded as 95.
        if (userRecord != null)
        {
            // 플레이타임
            userRecord.OnPlayTimeRecord((int)(System.DateTime.Now - startTime).TotalSeconds);
        }
    }
}
