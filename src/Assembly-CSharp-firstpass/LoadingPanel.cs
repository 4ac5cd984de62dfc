/*
 * Fills the loading screen from the user's selected bundle. Setup sets the album art, title,
 * artist and level bar, then shows one mode icon panel. UpdateSlider shows a 0–1 progress value on
 * the slider and as a rounded percentage.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 로딩씬의 패널을 관리하는 클래스
/// </summary>
public class LoadingPanel : MonoBehaviour
{
    [Header("Loading")]
    [SerializeField]
    private Image backgroundImage;
    [SerializeField]
    private TMP_Text titleText;
    [SerializeField]
    private TMP_Text artistText;
    [SerializeField]
    private TMP_Text processText;
    [SerializeField]
    private Slider slider;

    [Header("Level")]
    [SerializeField]
    private Image normalLevelIcon;
    [SerializeField]
    private Image minsuLevelIcon;
    [SerializeField]
    private TMP_Text levelText;

    [Header("Mode Icon")]
    [SerializeField]
    private LevelPanel levelPanel;
    [SerializeField]
    private GameObject[] modePanels;

    public void Setup()
    {
        MusicBundle currentBundle = User.Instance.selectedBundle;

        // 앨범 이미지 셋팅
        backgroundImage.sprite = currentBundle.album;

        // 제목 셋팅
        titleText.text = currentBundle.info.title;

        // 아티스트 셋팅
        artistText.text = currentBundle.info.artist;

        // 레벨바 셋팅
        levelPanel.Setup(currentBundle.sheet.level);

        // The mode panels hold one block per mode, then a second block for PLUS offset by
        // MODE.Count, so a PLUS game uses panel mode + MODE.Count.
        int index = (int)User.Instance.selectedBundle.sheet.mode + ((BundlePackage.closet.gameMode == GAMEMODE.PLUS)? (int)MODE.Count : 0);
        for (int i = 0; i < modePanels.Length; i++)
        {
            // Only the panel matching the index stays active; an index past the array's end leaves
            // every panel hidden.
            modePanels[i].SetActive(i == index);
        }
    }

    public void ActiveBackground()
    {
        backgroundImage.gameObject.SetActive(true);
    }

    public void UpdateSlider(float value)
    {
        slider.value = value;

        // For example, a value of 0.456 becomes 45.6 and rounds to 46, so the text reads "46%".
        processText.text = $"{Mathf.RoundToInt(value * 100.0f)}%";
    }
}
