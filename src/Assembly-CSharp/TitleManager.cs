/*
 * Drives the title scene. Start arranges the press prompt and the menu panels, locks Continue when
 * there is no story save, restores the last used menu entry and may play the failure tutorial.
 * IETitle, started by OnStartTitle, waits for that tutorial and for a key press before it reveals
 * the menu. Each menu action stores its choice in selectMenu (and in difficult for new stories),
 * disables the panels and fades out. OnEndFadeOut then reads that state to prepare the save and
 * load the next scene.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using TMPro;

public class TitleManager : MonoBehaviour
{

    [SerializeField]
    private StoryBundle storyBundle;
    [SerializeField]
    private UserRecordBundle userRecord;
    [SerializeField]
    private TMP_Text versionText;

    [Header("Content")]
    [SerializeField]
    private GameObject pressObject;
    [SerializeField]
    private GameObject menuObject;

    [SerializeField]
    private MenuWindow menuPanel1;
    [SerializeField]
    private MenuWindow menuPanel2;
    [SerializeField]
    private MenuWindow menuPanel3;
    [SerializeField]
    private DevelopWindow developWindow;

    [Header("LockButton")]
    [SerializeField]
    private UIButton normalButton;
    [SerializeField]
    private UIButton continueButton;
    [SerializeField]
    private UIButton hardModeButon;
    [Header("Tutorial")]
    [SerializeField]
    private StoryTutorial failTutorial;
    /// <summary>
    /// True while the failure tutorial runs; IETitle waits on it before it accepts input.
    /// </summary>
    private bool isShowingTutorial;

    private enum MENU
    {
        Story_New,
        Story_Delete,
        Continue,
        Normal,
        Option,
        Exit,
    }

    private MENU selectMenu;
    private STORY_DIFFICULT difficult;

    /// <summary>
    /// Without loaded bundles, the scene is swapped for DataLoad; otherwise the closet data is
    /// reset on each return to the title.
    /// </summary>
    private void Awake()
    {
        if (BundlePackage.allBundles == null)
        {
            SceneManager.LoadScene("DataLoad");
        }
        else
        {
            BundlePackage.closet.Reset();
        }
    }

    IEnumerator Start()
    {
        versionText.text = "v" + Application.version;
        pressObject.SetActive(true);
        menuObject.SetActive(false);
        menuPanel1.gameObject.SetActive(true);
        menuPanel2.gameObject.SetActive(false);
        menuPanel3.gameObject.SetActive(false);
        developWindow.gameObject.SetActive(false);

        User.Instance.selectedBundle = null;
        
        Singleton<Fader>.Instance.FadeIn();

        //스토리 모드
        continueButton.SwitchLock(!storyBundle.value.isHaveStory);
        // Defaults to entry 1. OnEndFadeOut stores 0 after a story route and 1 after normal mode,
        // so the main panel reopens on the mode last played.
        menuPanel1.firstIndex = PlayerPrefs.GetInt("TITLE_MAIN", 1);
        // The second panel starts on entry 1 when a save exists and on entry 0 otherwise.
        menuPanel2.firstIndex = storyBundle.value.isHaveStory ? 1 : 0;

        // The tutorial is queued only after a failed song below story level 15, with a save
        // present and the tutorial unseen. Whenever the first three conditions hold, ReloadStory
        // is skipped, even if the tutorial was already seen.
        if (storyBundle.value.musicState == MUSIC_STATE.Fail && storyBundle.value.storyLevel < 15 && storyBundle.value.isHaveStory)
        {
            if (!TutorialData.Instance.IsTutorial(TutorialData.TUTORIAL.Fail))
            {
                isShowingTutorial = true;
            }
        }
        else
        {
            storyBundle.ReloadStory();
        }

        if (isShowingTutorial)
        {
            bool isEndTutorial = false;
            failTutorial.gameObject.SetActive(true);
            failTutorial.OnStartTutorial(() =>
            {
                isEndTutorial = true;
            });
            // Start runs as a coroutine, so this loop yields each frame until the tutorial's
            // completion callback sets the local flag.
            while (!isEndTutorial)
            {
                yield return null;
            }
            isShowingTutorial = false;
        }

    }

    /// <summary>
    /// Holds the most recent W, J, M, A or X presses, at most five. When the list is full, any key
    /// press drops the oldest entry, even if the key is not one of those letters.
    /// </summary>
    List<string> cheetKeyInput = new List<string>();
    private void Update()
    {
        if (Input.anyKeyDown)
        {
            string value = string.Empty;
            if (Input.GetKeyDown(KeyCode.W))
            {
                value = "W";
            }
            else if (Input.GetKeyDown(KeyCode.J))
            {
                value = "J";
            }
            else if (Input.GetKeyDown(KeyCode.M))
            {
                value = "M";
            }
            else if (Input.GetKeyDown(KeyCode.A))
            {
                value = "A";
            }
            else if (Input.GetKeyDown(KeyCode.X))
            {
                value = "X";
            }

            if (cheetKeyInput.Count >= 5)
            {
                cheetKeyInput.RemoveAt(0);
            }

            if (!string.IsNullOrEmpty(value))
            {
                cheetKeyInput.Add(value);
            }
        }
    }

    public void OnStartTitle()
    {
        StartCoroutine(IETitle());
    }
    
    /// <summary>
    /// Waits out the tutorial, then the end of the frame plus half a second, so nothing opens the
    /// menu within that time. After that, anyKey, which stays true while any key is held, opens the
    /// menu as soon as no window is showing.
    /// </summary>
    IEnumerator IETitle()
    {
        while (isShowingTutorial)
        {
            yield return null;
        }
        yield return new WaitForEndOfFrame();
        yield return new WaitForSeconds(0.5f);
        
        while (true)
        {
            if (!Windows.isShowing && Input.anyKey)
                break;
            yield return null;
        }

        AudioManager.Instance.PlaySe(AudioManager.SE.ConfirmButton);
        pressObject.SetActive(false);
        menuObject.SetActive(true);
    }

    /// <summary>
    /// Runs as the Fader callback after a menu action. New and Delete both create a fresh save with
    /// the chosen difficulty. Each scene route passes through Timming first, with beforeScene set
    /// to the destination, until the TimmingEntry tutorial has been seen.
    /// </summary>
    public void OnEndFadeOut()
    {
        switch (selectMenu)
        {
            case MENU.Story_New:
            case MENU.Story_Delete:
                storyBundle.NewSaveFile(difficult, true);

                User.Instance.isStoryMode = true;

                if (!TutorialData.Instance.IsTutorial(TutorialData.TUTORIAL.TimmingEntry))
                {
                    TimmingGuide.beforeScene = "StoryMain";
                    SceneManager.LoadScene("Timming");
                }
                else
                {
                    SceneManager.LoadScene("StoryMain");
                }
                // LoadScene does not switch scenes immediately, so this preference write still
                // runs.
                PlayerPrefs.SetInt("TITLE_MAIN", 0);
                break;
            case MENU.Continue:
                User.Instance.isStoryMode = true;

                if (!TutorialData.Instance.IsTutorial(TutorialData.TUTORIAL.TimmingEntry))
                {
                    TimmingGuide.beforeScene = "StoryMain";
                    SceneManager.LoadScene("Timming");
                }
                else
                {
                    SceneManager.LoadScene("StoryMain");
                }
                PlayerPrefs.SetInt("TITLE_MAIN", 0);

                break;
            case MENU.Normal:
                User.Instance.isStoryMode = false;
                if (!TutorialData.Instance.IsTutorial(TutorialData.TUTORIAL.TimmingEntry))
                {
                    TimmingGuide.beforeScene = "Main";
                    SceneManager.LoadScene("Timming");
                }
                else
                {
                    SceneManager.LoadScene("Main");
                }
                PlayerPrefs.SetInt("TITLE_MAIN", 1);
                break;
            case MENU.Exit:
                StartCoroutine(ExitArchivement());
                break;
        }
    }
    /// <summary>
    /// If an achievement popup is on screen, waits 1.5 s before quitting; Application.Quit has no
    /// effect in the editor.
    /// </summary>
    IEnumerator ExitArchivement()
    {
        if (Singleton<ArchivementPopup>.Instance.IsShowing)
        {
            yield return new WaitForSeconds(1.5f);
        }
        Application.Quit();
    }

    /// <summary>
    /// Toggles only the enabled flag of the three panel components; their GameObjects stay active.
    /// </summary>
    private void SwitchMenuPanel(bool isOn)
    {
        menuPanel1.enabled = isOn;
        menuPanel2.enabled = isOn;
        menuPanel3.enabled = isOn;
    }

    /// <summary>
    /// index is cast directly to STORY_DIFFICULT, so it must follow that enum's order. With an
    /// existing save, popup button 0 confirms the deletion and fades out; any other answer
    /// re-enables the panels.
    /// </summary>
    public void PlayStoryNew(int index)
    {
        if (storyBundle.value.isHaveStory)
        {
            Popup popup = Singleton<Popup>.Instance;
            popup.Show("<size=40>경고</size>\n기존 플레이 데이터가 있습니다.\n삭제 후 새로 시작하시겠습니까?", "YES", "NO", (_index) =>
            {
                if (_index == 0)
                {
                    selectMenu = MENU.Story_Delete;
                    difficult = (STORY_DIFFICULT)index;
                    Debug.Log(difficult);
                    Singleton<Fader>.Instance.FadeOut(OnEndFadeOut);
                }
                else
                {
                SwitchMenuPanel(true);
                }
            });
        }
        else
        {
            selectMenu = MENU.Story_New;
            difficult = (STORY_DIFFICULT)index;
            Singleton<Fader>.Instance.FadeOut(OnEndFadeOut);
        }
    }

    /// <summary>
    /// Does nothing when there is no story save.
    /// </summary>
    public void PlayStoryContinue()
    {
        if (storyBundle.value.isHaveStory)
        {
            selectMenu = MENU.Continue;
            SwitchMenuPanel(false);
            Singleton<Fader>.Instance.FadeOut(OnEndFadeOut);
        }
    }

    public void PlayNormalMode()
    {
        selectMenu = MENU.Normal;
        SwitchMenuPanel(false);
        Singleton<Fader>.Instance.FadeOut(OnEndFadeOut);
    }

    public void OpenOption()
    {
        SwitchMenuPanel(false);
        Option.Show(Option.SCENE.Title, OnCloseOption);
    }

    /// <summary>
    /// The command timming offers the timing room. Confirming fades out and loads Timming with
    /// Title as the return scene; declining, or any other command, re-enables the panels.
    /// </summary>
    private void OnCloseOption(string command)
    {

        if (command == "timming")
        {

            Singleton<Popup>.Instance.Show("싱크 조절 룸으로 입장할까요?", "예", "아니오", (index) =>
            {
                switch (index)
                {
                    case 0:
                        Singleton<Fader>.Instance.FadeOut(() =>
                        {
                            TimmingGuide.beforeScene = "Title";
                            SceneManager.LoadScene("Timming");
                        });
                        break;
                    default:
                        SwitchMenuPanel(true);
                        break;
                }
            });
        }
        else
        {
            SwitchMenuPanel(true);
        }
    }

    /// <summary>
    /// Enabling the window runs DevelopWindow.OnEnable, which subscribes its handlers and fades it
    /// in; OnCloseCredit re-enables the panels.
    /// </summary>
    public void OpenCredit()
    {
        SwitchMenuPanel(false);
        developWindow.gameObject.SetActive(true);
    }

    public void OnCloseCredit()
    {
        SwitchMenuPanel(true);
    }

    public void ExitGame()
    {
        // The GoodBye achievement is checked before the fade, so ExitArchivement may find its
        // popup showing and delay the quit.
        BundlePackage.archivement.OnCheck(ARCHIVEMENT.GoodBye, true);
        selectMenu = MENU.Exit;
        SwitchMenuPanel(false);
        Singleton<Fader>.Instance.FadeOut(OnEndFadeOut);
    }
}
