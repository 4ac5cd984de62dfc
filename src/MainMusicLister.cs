/*
 * Drives the main music-select screen, where a fixed pool of bar objects is recycled to scroll
 * endlessly through the bundles of the current category. Start restores the last selection,
 * filters the bundles and builds the list. Then each Update reads keys, moves the bar container
 * toward a destination and reuses bars that leave the view. Selection changes go through
 * BarSelect, which carries the difficulty mode over and delays the video preview. OnPlayMusic
 * saves the choice, resolves a random pick when the selected bar is the random entry, and hands
 * the bundle to PlayMusic.
 */
using System;
using System.Collections;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

public class MainMusicLister : MusicSelectRoot
{
    #region Scrolling
    [Header("Scrolling")]
    [SerializeField] private RectTransform barRect = null;
    /// <summary>
    /// Visible window; IsInside measures bars against its height.
    /// </summary>
    [SerializeField] private RectTransform viewRect = null;
    [SerializeField] private CustomSlider slider = null;

    /// <summary>
    /// Fixed pool of bars that is reused while scrolling; there can be more bars than bundles, in
    /// which case bundles repeat by wrapping.
    /// </summary>
    [SerializeField] private MainMusicBar[] bars = null;
    /// <summary>
    /// Indexed by the integer value of NORMAL_CATEGORY, so its order must match that enum.
    /// </summary>
    [SerializeField] private MainCategory[] categorys = null;
    #endregion
    #region Main
    [Header("Main")]
    [SerializeField] private StoryTutorial normalTutorial = null;
    [SerializeField] private MainRandomLevel randomLevel = null;
    [SerializeField] private ClosetManager closetManager = null;
    [SerializeField] private EquipManager equipManager = null;
    [SerializeField] private TMP_Text autoModeText = null;
    [SerializeField] private TMP_Text plusModeText = null;
    #endregion
    #region Audio
    [Header("Audio")]
    [SerializeField] private AudioSource previewAudio = null;
    #endregion

    /// <summary>
    /// Target local position of barRect; each step up or down shifts it by barOffset and
    /// SortMusicBar moves toward it.
    /// </summary>
    private Vector3 destination = Vector3.zero;

    /// <summary>
    /// Height used by IsInside to decide when a bar's top edge has left the view.
    /// </summary>
    private float cellSize = 75f;
    /// <summary>
    /// Vertical spacing between bars, and the distance one list step scrolls.
    /// </summary>
    private float barOffset = 85f;

    private PlayMusicBundle[] categoryBundles = null;

    /// <summary>
    /// Countdown before the preview video of the selected bundle plays; BarSelect resets it to 0.35
    /// s on every selection change.
    /// </summary>
    private float changeVideoDelay = 0f;

    private bool isPlayGame = false;
    private bool isShowTutorial = false;

    /// <summary>
    /// Static, so the chosen category survives reloading this scene.
    /// </summary>
    public static NORMAL_CATEGORY currentCategory;
    private MainMusicBar selectBar = null;

    /// <summary>
    /// Set to the remaining distance at each step, so the scroll takes about the same time however
    /// far behind it is.
    /// </summary>
    private float moveSpeed = 0f;
    private User user;
    /// <summary>
    /// Key-repeat timer shared by the up and down arrows.
    /// </summary>
    private float pressDealy;

    private Coroutine coFadeOutBGM;
    /// <summary>
    /// Preview volume to return to after an overlay scene closes.
    /// </summary>
    private float originVolumn;

    /// <summary>
    /// barRect position at the end of the last frame without recycling, used to tell the scroll
    /// direction.
    /// </summary>
    private Vector3 beforeLocal;
    /// <summary>
    /// Set by BarSelect and cleared once the delayed video has started.
    /// </summary>
    private bool isChangedMusic;

    private void Start()
    {
        try
        {
            AudioManager.Instance.SwitchMute(true);

            sceneName = "Main";
            user = User.Instance;

            BundlePackage.closet.Load();

            InitLastMusic();

            // InitLastMusic must run first, because it may change currentCategory.
            categoryBundles = SearchBundles(currentCategory);

            // InitMusicList picks selectBar, which OnUpdateModeSetting reads, so the order of
            // these calls matters.
            InitMusicList();
            InitCategory();
            OnUpdateModeSetting();

            OnChangeSpeed(0f);

            StartCoroutine(CheckAFK());
            StartCoroutine(IEStart());
        }
        catch
        {
            AudioManager.Instance.PlaySe(AudioManager.SE.Locked);
            Singleton<Popup>.Instance.Show("음악 파일에 이상이 있습니다.\n게임을 종료합니다.");
            // Any exception during setup shows an error popup and quits the application after 3
            // seconds.
            Invoke("ErrorQuit", 3f);
        }
    }

    private IEnumerator IEStart()
    {
        yield return new WaitForSeconds(0.5f);
        Singleton<Fader>.Instance.FadeIn();

        // The tutorial starts 0.7 s after the fade-in when IsTutorial reports false for the normal
        // tutorial.
        if (!TutorialData.Instance.IsTutorial(TutorialData.TUTORIAL.Normal))
        {
            yield return new WaitForSeconds(0.7f);
            yield return StartCoroutine(IETutorial());
        }
    }

    private void ErrorQuit()
    {
        Application.Quit();
    }

    private IEnumerator IETutorial()
    {
        // Registering a window blocks Update input for as long as the tutorial runs.
        Windows.OpenWindow(gameObject);
        normalTutorial.gameObject.SetActive(true);
        isShowTutorial = true;

        normalTutorial.OnStartTutorial(delegate
        {
            isShowTutorial = false;
        });

        // The tutorial's completion callback clears the flag and ends this wait, after which the
        // user record is saved.
        while (isShowTutorial)
        {
            yield return null;
        }

        BundlePackage.userRecord.Save();
        isShowTutorial = false;
        Windows.CloseWindow(gameObject);
    }
    /// <summary>
    /// Called from tutorial steps by index: 3 and 5 open and close the closet, 6 and 7 open and
    /// close the equipment panel; other indices do nothing.
    /// </summary>
    public void TutorialEvent(int index)
    {
        switch (index)
        {
            case 3:
                closetManager.OnOpenCloset();
                break;
            case 5:
                closetManager.OnCloseCloset();
                break;
            case 6:
                equipManager.OnOpenEquip();
                break;
            case 7:
                equipManager.OnCloseEquip();
                break;
        }
    }

    private void Update()
    {
        // No input or scrolling is handled while a song is starting, the tutorial or any window is
        // showing, or the random-level panel is open.
        if (isPlayGame || isShowTutorial || Windows.isShowing || randomLevel.gameObject.activeSelf)
        {
            return;
        }

        InputKey();

        SortMusicBar();

        if (isChangedMusic)
        {
            // Because BarSelect resets the delay on each change, holding a key that repeats every
            // 0.1 s postpones the video until scrolling stops for 0.35 s.
            if ((changeVideoDelay -= Time.deltaTime) <= 0f)
            {
                isChangedMusic = false;
                changeVideoDelay = 0.35f;
                PlayVideo(selectBar.bundle);
            }
        }
    }

    /// <summary>
    /// Filters the bundle list by category; the default case returns the full list unfiltered.
    /// </summary>
    private PlayMusicBundle[] SearchBundles(NORMAL_CATEGORY category)
    {
        PlayMusicBundle[] bundles = null;

        #region 전체 번들 담기.
        bundles = BundlePackage.allBundles;
        #endregion

        #region 뽑은 번들 카테고리로 분류.
        switch (category)
        {
            case NORMAL_CATEGORY.Isedol:
                // Takes the enum values 0 to 6 of musicCategory as one group.
                bundles = bundles.Where(b => ((int)b.info.musicCategory >= 0) && ((int)b.info.musicCategory <= 6)).ToArray();
                break;
            case NORMAL_CATEGORY.Wakgood:
                bundles = bundles.Where(b => b.info.musicCategory == MUSIC_CATEGORY.WAKGOOD).ToArray();
                break;
            case NORMAL_CATEGORY.Waktaverse:
                bundles = bundles.Where(b => b.info.musicCategory == MUSIC_CATEGORY.WAKTAVERSE).ToArray();
                break;
            case NORMAL_CATEGORY.Remix:
                bundles = bundles.Where(b => b.info.musicCategory == MUSIC_CATEGORY.REMIX).ToArray();
                break;
            case NORMAL_CATEGORY.Short:
                bundles = bundles.Where(b => b.info.musicCategory == MUSIC_CATEGORY.Short).ToArray();
                break;
            case NORMAL_CATEGORY.New:
                {
                    string gameVersion = DALTENIA.Version.VersionBundle.musicVersion.ToString();
                    gameVersion = gameVersion.Trim();

                    // Keeps bundles whose trimmed version string equals the trimmed music version,
                    // leaving out the random entry; a null version gives null and never matches.
                    bundles = bundles.Where(b => b.info.musicCategory != MUSIC_CATEGORY.None && b.info.version?.Trim() == gameVersion).ToArray();
                }
                break;
            default:
                // all.
                break;
        }
        #endregion

        return bundles;
    }

    #region Last Music
    /// <summary>
    /// Restores the saved category, bundle and mode; any failure, such as a saved name that is no
    /// longer present, is swallowed, and the defaults stay.
    /// </summary>
    private void InitLastMusic()
    {
        if (!string.IsNullOrEmpty(BundlePackage.userRecord.lastSelected.musicName))
        {
            try
            {
                Lordetra.UserRecord.LastSelectedMusic last = BundlePackage.userRecord.lastSelected;

                categoryBundles = SearchBundles(last.category);

                PlayMusicBundle bundle = categoryBundles.Where(b => b.rootFileName == last.musicName).First();
                bundle.ChangeMode(last.mode);

                currentCategory = last.category;

                user.selectedBundle = bundle;
                // SuperRepeat progress is kept only while the next played song matches this name.
                BundlePackage.userRecord.repeatMusic = bundle.rootFileName;
            }
            catch (Exception) { }
        }
    }
    #endregion

    #region Music List
    /// <summary>
    /// Places the bundles on the bars so that the selected bundle lands in bars[4], then selects
    /// that bar.
    /// </summary>
    private void InitMusicList()
    {
        int endIndex = 4;

        int musicIndex = 0;

        if (user.selectedBundle != null)
        {
            musicIndex = Array.IndexOf(categoryBundles, user.selectedBundle);

            // Steps back four places with wrap-around; for example, with 10 bundles and the
            // selection at index 2, this gives 1, 0, 9, 8, so bars 0 to 4 show 8, 9, 0, 1, 2.
            for (int i = 0; i < endIndex; i++)
            {
                musicIndex--;

                if (musicIndex < 0)
                {
                    musicIndex = categoryBundles.Length - 1;
                }
            }
        }

        categorys[(int)currentCategory].OnSelectCategory();

        barRect.localPosition = Vector3.zero;
        beforeLocal = barRect.localPosition;

        destination = Vector3.zero;
        for (int i = 0; i < bars.Length; i++)
        {
            bars[i].rect.localPosition = new Vector3(0, -barOffset * i);
            bars[i].Setup(categoryBundles[musicIndex], true);

            musicIndex++;

            if (musicIndex >= categoryBundles.Length)
            {
                musicIndex = 0;
            }
        }

        BarSelect(endIndex);
    }

    private void InitCategory()
    {
        // Display names in category enum order; the array length limits the loop.
        string[] categoryNames = { "전체", "이세돌", "우왁굳", "왁타버스", "팬메이드", "쇼츠", "신규" };

        for (NORMAL_CATEGORY i = NORMAL_CATEGORY.All; (int)i < categoryNames.Length; i++)
        {
            categorys[(int)i].Setup(categoryNames[(int)i]);

            PlayMusicBundle[] bundles = SearchBundles(i);
            // Categories with no bundles are locked, and OnCategoryMove skips them.
            categorys[(int)i].SwitchLock(bundles.Length == 0);
        }
    }

    /// <summary>
    /// Moves barRect toward destination, and if the bar at the leading edge has left the view,
    /// moves it to the other end and loads the next bundle in the cycle.
    /// </summary>
    private void SortMusicBar()
    {
        if (barRect.localPosition != destination)
        {
            barRect.localPosition = Vector3.MoveTowards(barRect.localPosition, destination, moveSpeed * 20f * Time.deltaTime);

            // A rising y means the list is scrolling up, so bars leave at the top and must be
            // added at the bottom.
            bool isUp = barRect.localPosition.y > beforeLocal.y;

            // Sorted by world y from top to bottom, so First is the top bar and Last is the bottom
            // bar.
            var order = bars.OrderByDescending(bar => bar.rect.position.y);

            if (!IsInside(isUp ? order.First().rect : order.Last().rect))
            {
                MainMusicBar first = order.First();
                MainMusicBar last = order.Last();

                if (isUp)
                {
                    // The recycled top bar gets the bundle after the bottom bar's bundle, wrapping
                    // to 0 past the end.
                    int setupIndex = Array.IndexOf(categoryBundles, last.bundle) + 1;

                    if (setupIndex >= categoryBundles.Length)
                    {
                        setupIndex = 0;
                    }

                    first.rect.localPosition = last.rect.localPosition + Vector3.down * barOffset;
                    first.Setup(categoryBundles[setupIndex], true);
                    // Only one bar is recycled per frame, and beforeLocal stays as it was, so the
                    // next frame compares against the same reference point.
                    return;
                }
                else
                {
                    // The recycled bottom bar gets the bundle before the top bar's bundle,
                    // wrapping to the last index below 0.
                    int setupIndex = Array.IndexOf(categoryBundles, first.bundle) - 1;

                    if (setupIndex < 0)
                    {
                        setupIndex = categoryBundles.Length - 1;
                    }

                    last.rect.localPosition = first.rect.localPosition + Vector3.up * barOffset;
                    last.Setup(categoryBundles[setupIndex], true);
                    return;
                }
            }
        }
        beforeLocal = barRect.localPosition;
    }
    #endregion

    #region Input
    /// <summary>
    /// Handles at most one command key per frame; the if/else order gives priority, and the
    /// arrow-key scrolling runs only when no other listed key was pressed.
    /// </summary>
    private void InputKey()
    {
        if (isLockInput)
        {
            return;
        }

        if (Input.GetKeyDown(KeyCode.Return))
        {
            OnPlayMusic();
        }
        else if (Input.GetKeyDown(KeyCode.LeftArrow))
        {
            OnModeLeft();
        }
        else if (Input.GetKeyDown(KeyCode.RightArrow))
        {
            OnModeRight();
        }
        else if (Input.GetKeyDown(KeyCode.LeftBracket))
        {
            OnCategoryMove(true);
        }
        else if (Input.GetKeyDown(KeyCode.RightBracket))
        {
            OnCategoryMove(false);
        }

        #region 새로운 튜토리얼.
        else if (Input.GetKeyDown(KeyCode.F1))
        {
            StartCoroutine(IETutorial());
            AudioManager.Instance.PlaySe(AudioManager.SE.ConfirmButton);
        }
        #endregion

        #region 유튜브 -> Tab(키보드)
        else if (Input.GetKeyDown(KeyCode.Tab))
        {
            AudioManager.Instance.PlaySe(AudioManager.SE.ConfirmButton);

            string url = selectBar.bundle.info.url;
            if (string.IsNullOrEmpty(url))
            {
                Singleton<Popup>.Instance.Show("동영상이 존재하지 않습니다.");
            }
            else
            {
                // Choice index 0 opens the bundle's video link in the browser.
                Singleton<Popup>.Instance.Show("원본 영상을 볼까요?", "예", "아니오", (int index) =>
                {
                    if (index == 0)
                    {
                        Application.OpenURL(url);
                    }
                });
            }
        }
        #endregion

        #region 재생 속도 조정.
        else if (Input.GetKeyDown(KeyCode.Alpha1))
        {
            OnChangeSpeed(-1);
        }
        else if (Input.GetKeyDown(KeyCode.Alpha2))
        {
            OnChangeSpeed(1);
        }
        #endregion

        #region 옷장.
        else if (Input.GetKeyDown(KeyCode.LeftControl) || Input.GetKeyDown(KeyCode.RightControl))
        {
            closetManager.OnOpenCloset();
        }
        #endregion
        #region 장비.
        else if (Input.GetKeyDown(KeyCode.Space))
        {
            equipManager.OnOpenEquip();
        }
        #endregion
        #region Items.
        else if (Input.GetKeyDown(KeyCode.F9))
        {
            // Only one of the item and shop overlays can be open at a time.
            if (ArchiveBase.isShowArchivement || ArchiveBase.isShowShop)
            {
                return;
            }

            // Loaded additively so this screen stays underneath; the flag set here keeps
            // FadeOutBGM waiting until the overlay clears it.
            SceneManager.LoadSceneAsync("Archivement", LoadSceneMode.Additive);
            ArchiveBase.isShowArchivement = true;

            if (coFadeOutBGM != null)
            {
                // A running fade is stopped before a new one starts, so only one coroutine changes
                // the volume.
                StopCoroutine(coFadeOutBGM);
            }
            coFadeOutBGM = StartCoroutine(FadeOutBGM());
        }
        #endregion
        #region Shop.
        else if (Input.GetKeyDown(KeyCode.F10))
        {
            if (ArchiveBase.isShowArchivement || ArchiveBase.isShowShop)
            {
                return;
            }

            SceneManager.LoadSceneAsync("Shop", LoadSceneMode.Additive);
            ArchiveBase.isShowShop = true;

            if (coFadeOutBGM != null)
            {
                StopCoroutine(coFadeOutBGM);
            }
            coFadeOutBGM = StartCoroutine(FadeOutBGM());
        }
        #region 랜덤레벨
        else if (Input.GetKeyDown(KeyCode.LeftShift) || Input.GetKeyDown(KeyCode.RightShift))
        {
            // The random-level panel opens only on the random entry.
            if (selectBar.bundle.info.musicCategory == MUSIC_CATEGORY.None)
            {
                randomLevel.gameObject.SetActive(true);
                AudioManager.Instance.PlaySe(AudioManager.SE.ConfirmButton);
            }
        }
        #endregion
        #endregion

        else
        {
            bool isUp = Input.GetKey(KeyCode.UpArrow);
            bool isDown = Input.GetKey(KeyCode.DownArrow);

            // A fresh press moves one step and waits 0.5 s, then holding repeats every 0.1 s;
            // holding both arrows moves in neither direction.
            if (Input.GetKeyDown(KeyCode.UpArrow) && !isDown) // 위로 한칸 가는 키.
            {
                pressDealy = 0.5f;
                OnListUp();
            }
            else if (isUp && !isDown)
            {
                if ((pressDealy -= Time.deltaTime) <= 0f)
                {
                    pressDealy = 0.1f;
                    OnListUp();
                }
            }
            else if (Input.GetKeyUp(KeyCode.UpArrow))
            {
                pressDealy = 0.5f;
            }

            if (Input.GetKeyDown(KeyCode.DownArrow) && !isUp) // 아래로 한칸 가는 키.
            {
                pressDealy = 0.5f;
                OnListDown();
            }
            else if (isDown && !isUp)
            {
                if ((pressDealy -= Time.deltaTime) <= 0f)
                {
                    pressDealy = 0.1f;
                    OnListDown();
                }
            }
            else if (Input.GetKeyUp(KeyCode.DownArrow))
            {
                pressDealy = 0.5f;
            }
        }
    }

    /// <summary>
    /// Lowers the preview volume to zero at 1.2 per second, waits while an overlay scene is open,
    /// then raises it back to originVolumn.
    /// </summary>
    private IEnumerator FadeOutBGM()
    {
        // StartCoroutine runs this line before its result is stored, so after a stopped fade the
        // field still holds the old coroutine, and the volume saved first is kept rather than a
        // half-faded one.
        if (coFadeOutBGM == null) originVolumn = previewAudio.volume;
        while (previewAudio.volume > 0f)
        {
            previewAudio.volume = Mathf.Clamp(previewAudio.volume - Time.deltaTime * 1.2f, 0f, originVolumn);
            yield return null;
        }

        while (ArchiveBase.isShowArchivement || ArchiveBase.isShowShop)
        {
            yield return null;
        }

        while (previewAudio.volume < originVolumn)
        {
            previewAudio.volume = Mathf.Clamp(previewAudio.volume + Time.deltaTime * 1.2f, 0f, originVolumn);
            yield return null;
        }

        coFadeOutBGM = null;
    }
    #endregion

    #region AFK
    /// <summary>
    /// Grants the AreYouThere achievement after 180 s with no key, no mouse movement, focus kept
    /// and no overlay open, then stops checking for the rest of the scene.
    /// </summary>
    private IEnumerator CheckAFK()
    {
        DateTime afkTime = DateTime.Now;
        Vector3 afkMousePos = Input.mousePosition; // afk 체크용 마우스 위치.

        while (true)
        {
            if (Input.anyKey || Input.mousePosition != afkMousePos || !Application.isFocused
                || ArchiveBase.isShowArchivement || ArchiveBase.isShowShop)
            {
                afkTime = DateTime.Now;
                afkMousePos = Input.mousePosition;
            }

            if ((DateTime.Now - afkTime).TotalSeconds >= 180d)
            {
                BundlePackage.archivement.OnCheck(ARCHIVEMENT.AreYouThere, true);
                break;
            }

            yield return null;
        }
    }
    #endregion

    #region User Input
    /// <summary>
    /// Refreshes the info panel and redraws every bar with its current bundle, for example after
    /// the mode settings change.
    /// </summary>
    public void OnUpdateModeSetting()
    {
        musicInfo.SetupMusicInfo(selectBar.bundle);

        for (int i = 0; i < bars.Length; i++)
        {
            bars[i].Setup(bars[i].bundle);
        }
    }
    #endregion

    #region Music Button
    /// <summary>
    /// Scrolls the content up by one bar, so the selection moves to the next bar, wrapping from the
    /// last bar to the first.
    /// </summary>
    private void OnListDown() // Up
    {
        destination += (Vector3.up * barOffset);

        // The speed is the distance, times 20 per second in SortMusicBar, so one 85-unit step
        // takes about 0.05 s.
        moveSpeed = Vector3.Distance(barRect.localPosition, destination);

        int index = Array.IndexOf(bars, selectBar) + 1;
        if (index >= bars.Length)
        {
            index = 0;
        }

        BarSelect(index);
    }

    /// <summary>
    /// Scrolls the content down by one bar, so the selection moves to the previous bar, wrapping
    /// from the first bar to the last.
    /// </summary>
    private void OnListUp() // Down
    {
        destination += (Vector3.down * barOffset);

        moveSpeed = Vector3.Distance(barRect.localPosition, destination);

        int index = Array.IndexOf(bars, selectBar) - 1;
        if (index < 0)
        {
            index = bars.Length - 1;
        }

        BarSelect(index);
    }

    /// <summary>
    /// The difficulty changes only on a normal bundle, and the info and sound update only when
    /// ChangeMode reports a change.
    /// </summary>
    private void OnModeLeft()
    {
        if (selectBar.bundle.info.musicCategory != MUSIC_CATEGORY.None)
        {
            if (selectBar.bundle.ChangeMode(true))
            {
                SetupMusicInfo(selectBar.bundle);
                AudioManager.Instance.PlaySe(AudioManager.SE.SlideMove);
            }
        }
    }

    private void OnModeRight()
    {
        if (selectBar.bundle.info.musicCategory != MUSIC_CATEGORY.None)
        {
            if (selectBar.bundle.ChangeMode(false))
            {
                SetupMusicInfo(selectBar.bundle);
                AudioManager.Instance.PlaySe(AudioManager.SE.SlideMove);
            }
        }
    }

    /// <summary>
    /// Steps the category in the given direction with wrap-around between All and New, skipping
    /// locked ones; it tries at most one step per category, then rebuilds the list.
    /// </summary>
    private void OnCategoryMove(bool isLeft)
    {
        NORMAL_CATEGORY first = NORMAL_CATEGORY.All;
        NORMAL_CATEGORY last = NORMAL_CATEGORY.New;

        for (int i = 0; i < categorys.Length; i++)
        {
            currentCategory += isLeft ? -1 : 1;

            if ((currentCategory < first) || (last < currentCategory))
            {
                currentCategory = isLeft ? last : first;
            }

            if (!categorys[(int)currentCategory].isLocked)
            {
                break;
            }
        }

        categoryBundles = SearchBundles(currentCategory);

        InitMusicList();
    }

    /// <summary>
    /// Blocks further input, stores the selection as the last played one, counts the play outside
    /// story mode, resolves the random entry and starts the song.
    /// </summary>
    private void OnPlayMusic()
    {
        isPlayGame = true;
        selectBar.Play();

        BundlePackage.userRecord.lastSelected.musicName = selectBar.bundle.rootFileName;
        BundlePackage.userRecord.lastSelected.mode = selectBar.bundle.sheet.mode;
        BundlePackage.userRecord.lastSelected.category = currentCategory;
        if (!User.Instance.isStoryMode)
        {
            BundlePackage.userRecord.OnRecordPlayCount(selectBar.bundle, BundlePackage.closet.isPlusMode);
        }

        PlayMusicBundle playMusicBundle = null;

        if (selectBar.bundle.info.musicCategory == MUSIC_CATEGORY.None)
        {
            // 랜덤.
            try
            {
                // Candidates are all bundles within the saved random level range.
                var randoms = BundleHandler.Extract(BundlePackage.allBundles, BundlePackage.closet.randomLevelMin, BundlePackage.closet.randomLevelMax);

                string[] rSongs = randoms.Select(m => m.rootFileName).ToArray();
                string[] oldRandoms = BundlePackage.userRecord.playedRandomList.Intersect(rSongs).ToArray();

                // When every candidate is already in the history, those entries are cleared, and
                // the most recent one is added back so it is not picked again right away; for
                // example, candidates A, B, C with history B, A, C leave only C, so A or B is
                // picked.
                if (oldRandoms.Length >= rSongs.Length)
                {
                    foreach (string dRoot in oldRandoms)
                    {
                        BundlePackage.userRecord.playedRandomList.Remove(dRoot);
                    }

                    if (oldRandoms.Length > 1)
                    {
                        BundlePackage.userRecord.playedRandomList.Add(oldRandoms.Last());
                    }
                }

                randoms = randoms.Where(random => !BundlePackage.userRecord.playedRandomList.Contains(random.rootFileName)).ToList();

                // Shuffles with 500 random swaps before picking a random index.
                for (int i = 0; i < 500; i++)
                {
                    int index = UnityEngine.Random.Range(0, randoms.Count);
                    int index2 = UnityEngine.Random.Range(0, randoms.Count);

                    RandomMusicBundle rTemp = randoms[index];
                    randoms[index] = randoms[index2];
                    randoms[index2] = rTemp;
                }

                RandomMusicBundle rBundle = randoms[UnityEngine.Random.Range(0, randoms.Count)];
                string root = rBundle.rootFileName;
                MODE mode = rBundle.mode[UnityEngine.Random.Range(0, rBundle.mode.Length)];

                // The history keeps at most 20 names, dropping the oldest.
                if (BundlePackage.userRecord.playedRandomList.Count >= 20)
                {
                    BundlePackage.userRecord.playedRandomList.RemoveAt(0);
                }
                BundlePackage.userRecord.playedRandomList.Add(root);

                playMusicBundle = categoryBundles.Where(b => b.rootFileName == root).First();
                playMusicBundle.ChangeMode(mode);
            }
            catch
            {
                // Any failure in the selection, such as an empty candidate list, falls back to a
                // random bundle from all bundles in the current mode.
                playMusicBundle = BundlePackage.allBundles[UnityEngine.Random.Range(0, BundlePackage.allBundles.Length)];
                playMusicBundle.ChangeMode(selectBar.bundle.sheet.mode);
            }

            musicInfo.SetupBackImage(playMusicBundle.album);
            NoteGenerator.isPlayRandomMusic = true;
        }
        else
        {
            playMusicBundle = selectBar.bundle;
            NoteGenerator.isPlayRandomMusic = false;
        }

        BundlePackage.userRecord.Save();

        // When UpdateHidden returns true, the HideOnLordetra achievement is checked.
        if (playMusicBundle.UpdateHidden())
        {
            BundlePackage.archivement.OnCheck(ARCHIVEMENT.HideOnLordetra, true);
        }

        if (BundlePackage.userRecord.repeatMusic != playMusicBundle.rootFileName)
        {
            BundlePackage.archivement.OnResetArchive(ARCHIVEMENT.SuperRepeat);
        }

        PlayMusic(playMusicBundle);
    }
    #endregion

    #region Bar
    /// <summary>
    /// Moves the highlight to bars[index] and keeps the difficulty mode of the previous selection
    /// when the new bundle supports it.
    /// </summary>
    private void BarSelect(int index)
    {
        MODE current = MODE.Messi;

        if (selectBar != null)
        {
            current = selectBar.bundle.sheet.mode;
        }
        else if (user.selectedBundle != null)
        {
            current = User.Instance.selectedBundle.sheet.mode;
            User.Instance.selectedBundle = null;
        }

        selectBar?.DeSelected();

        selectBar = bars[index];

        // Tries lower modes one by one, wrapping to MODE.Minsu below 0, until ChangeMode accepts
        // one or MODE.Count tries have been made.
        for (int i = 0; i < (int)MODE.Count; i++)
        {
            if (selectBar.bundle.ChangeMode(current))
            {
                break;
            }

            int c = (int)current;
            current = (MODE)(--c);
            if (c < 0)
            {
                current = MODE.Minsu;
            }
        }

        selectBar.Selected();

        SetupMusicInfo(selectBar.bundle);

        isChangedMusic = true;
        changeVideoDelay = 0.35f;

        slider.MoveSlider(Array.IndexOf(categoryBundles, selectBar.bundle), categoryBundles.Length);
        AudioManager.Instance.PlaySe(AudioManager.SE.SlideMove);
    }

    /// <summary>
    /// Checks whether a bar overlaps the view, using bar positions local to barRect; for example,
    /// with barRect at y 170, the view top is -170, so a bar at y 0 (0 - 75 = -75 &gt; -170) is
    /// outside.
    /// </summary>
    private bool IsInside(RectTransform cell)
    {
        float upY = -barRect.localPosition.y;
        float downY = upY - viewRect.sizeDelta.y;

        float cellY = cell.localPosition.y;

        return (cellY - cellSize <= upY) && (cellY >= downY);
    }
    #endregion
}
