/*
 * One list entry for a music bundle. Setup fills in the album, the title and artist text, and a
 * rank icon for each mode from the user's records. Selected and DeSelected share a single
 * coroutine slot that eases a fill-image highlight up or down, and each new call stops the one
 * that is running. Play starts the bar's Animation.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;
using System.Linq;

/// <summary>
/// 메인 화면의 음악바를 관리하는 클래스
/// MainScrollViewAdapter 에 의해 생성됨
/// </summary>
public class MainMusicBar : MonoBehaviour
{
    // cache
    public PlayMusicBundle bundle {get; private set;}
    public RectTransform rect{get; private set;}

    [SerializeField]
    private Animation anim;
    [SerializeField]
    private Image selectImage;
    [SerializeField]
    private Image albumImage;
    [SerializeField]
    private Image backImage;
    [SerializeField]
    private TMP_Text titleText;
    [SerializeField]
    private TMP_Text artistText;
    [SerializeField]
    private MainRecordRank[] recordRanks;
    /// <summary>
    /// Holds the running highlight coroutine so that Selected or DeSelected can stop it before
    /// starting the next one.
    /// </summary>
    private Coroutine scaler;
    private Color originBackColor;
    private Color originTextColor;

    private void Awake()
    {
        selectImage.fillAmount = 0.0f;
        rect = GetComponent<RectTransform>();
        originBackColor = backImage.color;
        originTextColor = titleText.color;
    }

    public void Setup(PlayMusicBundle bundle, bool isDeselect = true)
    {
        this.bundle = bundle;

        albumImage.sprite = bundle.album;
        titleText.text = bundle.info.title;
        artistText.text = bundle.info.artist;

        UserRecord userRecord = BundlePackage.userRecord;
        bool isPlus = BundlePackage.closet.isPlusMode;
        bool isRandomMusic = bundle.info.musicCategory == MUSIC_CATEGORY.None;
        // Walks the modes from Messi to Minsu, and recordRanks is indexed by the mode value, so it
        // needs an entry for each. Bars for random music (category None) hide every rank icon.
        for (MODE mode = MODE.Messi; mode <= MODE.Minsu; mode++)
        {
            bool isActive = bundle.ActiveModes.Contains(mode) && !isRandomMusic;
            recordRanks[(int)mode].gameObject.SetActive(isActive);
            if (isActive)
            {
                // Records are looked up with the current plus setting, so the same song shows
                // different ranks in plus mode.
                var highScoreData = userRecord.GetHighScore(bundle.rootFileName, mode, isPlus);
                recordRanks[(int)mode].SetupRank(highScoreData.rank, highScoreData.IsFullCombo());
            }
        }

        // 만약 랜덤 음악이면 투명하게
        if(bundle.info.musicCategory == MUSIC_CATEGORY.None)
        {
            // Random music gets a plain white back tint that keeps the original alpha.
            Color color = Color.white;
            color.a = originBackColor.a;
            backImage.color = color;
        }
        else
        {
            backImage.color = originBackColor;
        }

        // DeSelected starts the fade, and fillAmount is then forced to 0, so the fade coroutine
        // finds the target reached on its next frame and ends.
        if(isDeselect)
        {
            DeSelected();
            selectImage.fillAmount = 0.0f;
        }
    }

    public void Selected()
    {
        if (!ReferenceEquals(scaler, null))
        {
            StopCoroutine(scaler);
        }
        scaler = StartCoroutine(IEScaler(true));
    }

    public void DeSelected()
    {
        if (!ReferenceEquals(scaler, null))
        {
            StopCoroutine(scaler);
        }
        scaler = StartCoroutine(IEScaler(false));
    }

    public void Play()
    {
        anim.Play();
    }

    private IEnumerator IEScaler(bool isSelected)
    {
        float destination = (isSelected) ? 1.0f : 0.0f;
        for (; selectImage.fillAmount != destination; )
        {
            // Each frame covers deltaTime*5 of the remaining gap, which is about 8% at 60 fps, so
            // the fill eases toward the target and slows as it gets close.
            selectImage.fillAmount = Mathf.Lerp(selectImage.fillAmount, destination, Time.deltaTime * 5.0f);
            yield return null;
        }
    }
}
