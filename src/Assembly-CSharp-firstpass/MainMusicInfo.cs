/*
 * Fills the main screen's detail panel for one bundle. It sets the text fields, the rank and
 * full-combo icons, the mode toggles, the option frames, the paging arrows and the level pips.
 * Random-music bundles (category None) show "???" placeholders, have no record, and show the
 * random level panel. The high-score data comes from the sheet's current mode and the closet's
 * plus setting. SetupMusicInfo is virtual, and the rank and arrow fields are protected, so
 * subclasses can extend them.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 메인 화면의 곡 정보를 담당하는 클래스
/// </summary>
public class MainMusicInfo : MonoBehaviour
{
    [Header("Key Panel")]
    [SerializeField]
    private Image backImage;
    [SerializeField]
    private Image albumImage;
    [SerializeField]
    private GameObject plusFrame;
    [SerializeField]
    private GameObject equipFrame;
    [SerializeField]
    private GameObject autoModeFrame;
    [SerializeField]
    private GameObject mirrorFrame;
    [SerializeField]
    private GameObject lineRandomFrame;

    [Header("Text")]
    [SerializeField]
    private TMP_Text titleText;
    [SerializeField]
    private TMP_Text artistText;
    [SerializeField]
    private TMP_Text infoBpmText;
    [SerializeField]
    private TMP_Text infoHighScoreText;
    [SerializeField]
    private TMP_Text infoRateText;
    [SerializeField]
    private TMP_Text infoMakerText;
    [SerializeField]
    private TMP_Text timeText;

    [Header("Rank")]
    [SerializeField]
    protected Image fullComboImage;
    [SerializeField]
    protected Image rankImage;
    [SerializeField]
    private Sprite[] rankSprites;

    [Header("Arrow")]
    [SerializeField]
    protected GameObject leftArrow;
    [SerializeField]
    protected GameObject rightArrow;

    [Header("Toggle")]
    [SerializeField]
    private GameObject normalLevel;
    [SerializeField]
    private GameObject minsuLevel;
    [SerializeField]
    private GameObject randomLevel;
    [SerializeField]
    private ModeToggle[] modeToggles;
    [SerializeField]
    private Toggle[] levelToggles;
    [SerializeField]
    private Toggle[] minsuLevelToggles;

    public virtual void SetupMusicInfo(PlayMusicBundle bundle)
    {
        var sheet = bundle.sheet;
        bool isRandomMusic = bundle.info.musicCategory == MUSIC_CATEGORY.None;

        backImage.sprite = bundle.album;
        albumImage.sprite = bundle.album;
        titleText.text = bundle.info.title;
        artistText.text = (isRandomMusic)? "???" : bundle.info.artist;

        int highScore = 0;
        string rateText = string.Empty;
        bool isFullCombo = false;
        RANK rank = RANK.None;
        if (!isRandomMusic)
        {
            var scoreData = BundlePackage.userRecord.GetHighScore(bundle.rootFileName, bundle.sheet.mode, BundlePackage.closet.isPlusMode);
            highScore = scoreData.noteScore.score;
            float rate = scoreData.noteScore.rate;
            // The rate string is cut to its first five characters; for example, 98.7654 shows as
            // "98.76", and shorter strings such as "100" stay as they are.
            rateText = rate.ToString();
            if (rateText.Length > 5)
            {
                rateText = rateText.Substring(0, 5);
            }
            rank = scoreData.rank;
            isFullCombo = scoreData.IsFullCombo();
        }

        infoBpmText.text = (isRandomMusic)? "???" : bundle.info.bpm.ToString();
        infoHighScoreText.text = (isRandomMusic)? "???" : highScore.ToString("#,##0");
        infoRateText.text = (isRandomMusic)? "???" : rateText + "%";
        infoMakerText.text = (isRandomMusic)? "???" : bundle.sheet.Maker;

        var time = System.TimeSpan.FromSeconds(bundle.info.time);
        // Only the Minutes and Seconds parts of the TimeSpan are shown; for example, 125 seconds
        // shows as "2:05".
        timeText.text = (isRandomMusic)? "0:00" : string.Format("{0}:{1}", time.Minutes, time.Seconds.ToString("00"));

        if(rank == RANK.None)
        {
            rankImage.enabled = false;
            fullComboImage.enabled = false;
        }
        else
        {
            rankImage.enabled = true;
            // RANK.Mark uses sprite slot 6, and every other rank uses its enum value as the index,
            // so rankSprites needs an entry for both.
            rankImage.sprite = rankSprites[(rank == RANK.Mark)? 6 : (int)rank];
            fullComboImage.enabled = isFullCombo;
        }

        // The first pass sets each toggle's sprite, switches it off and shows it if the bundle has
        // that mode. The lines below then override this, so a Minsu sheet shows only the Minsu
        // toggle and a random song shows none.
        for (int i = 0; i < modeToggles.Length; i++)
        {
            var sprite = BundlePackage.resourceBundle.GetModeSprite((MODE)i);
            modeToggles[i].ChangeSprite(sprite, BundlePackage.closet.gameMode == GAMEMODE.PLUS);
            modeToggles[i].SwitchToggle(false);
            modeToggles[i].gameObject.SetActive(bundle.IsContains((MODE)i));
        }

        plusFrame.SetActive(BundlePackage.closet.gameMode == GAMEMODE.PLUS);
        autoModeFrame.SetActive(BundlePackage.closet.gameMode == GAMEMODE.AUTO);
        equipFrame.SetActive(BundlePackage.closet.IsEquipMode(bundle.sheet.mode));
        lineRandomFrame.SetActive(BundlePackage.closet.pattern == PATTERN.RANDOM);
        mirrorFrame.SetActive(BundlePackage.closet.pattern == PATTERN.MIRROR);

        bool isMinsu = sheet.mode == MODE.Minsu;

        modeToggles[(int)MODE.Messi].gameObject.SetActive(!isRandomMusic && !isMinsu && bundle.IsContains(MODE.Messi));
        modeToggles[(int)MODE.Angel].gameObject.SetActive(!isRandomMusic && !isMinsu && bundle.IsContains(MODE.Angel));
        modeToggles[(int)MODE.Wakgood].gameObject.SetActive(!isRandomMusic && !isMinsu && bundle.IsContains(MODE.Wakgood));
        modeToggles[(int)MODE.Minsu].gameObject.SetActive(!isRandomMusic & isMinsu);
        // Turns on only the toggle for the sheet's own mode, and only when the song is not random.
        modeToggles[(int)sheet.mode].SwitchToggle(!isRandomMusic);

        // The left arrow appears on a Minsu sheet when the bundle has other modes. The right arrow
        // appears on a mode ordered before Minsu when a Minsu sheet exists. Both arrows are hidden
        // in story mode and for random music.
        bool isLeftArrow = (bundle.sheet.mode == MODE.Minsu && bundle.ActiveModes.Length > 1);
        bool isRightArrow = ((int)bundle.sheet.mode < (int)MODE.Minsu && bundle.IsContains(MODE.Minsu));
        if (User.Instance.isStoryMode)
        {
            leftArrow.SetActive(false);
            rightArrow.SetActive(false);
        }
        else
        {
            leftArrow.SetActive(isLeftArrow && !isRandomMusic);
            rightArrow.SetActive(isRightArrow && !isRandomMusic);
        }

        for (int i = 0; i < levelToggles.Length; i++)
        {
            // Normal level pips light the first sheet.level toggles; for example, level 7 turns on
            // toggles 0 through 6.
            levelToggles[i].isOn = (i < sheet.level);
        }

        for (int i = 0; i < minsuLevelToggles.Length; i++)
        {
            // Minsu pips count from 15, so level 18 lights three toggles, and a level of 15 or
            // lower lights none.
            minsuLevelToggles[i].isOn = (i < sheet.level - 15);
        }

        normalLevel.SetActive(sheet.mode != MODE.Minsu && !isRandomMusic);
        minsuLevel.SetActive(sheet.mode == MODE.Minsu && !isRandomMusic);
        randomLevel.SetActive(isRandomMusic);
    }

    public void SetupBackImage(Sprite sprite)
    {
        this.backImage.sprite = sprite;
    }
}
