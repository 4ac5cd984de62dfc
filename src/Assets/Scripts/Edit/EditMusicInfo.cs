/*
 * Modal form for a song's basic info: title, artist, BPM, URL, version, length, categories and
 * meter. Show fills the fields from a bundle, opens the panel and starts a coroutine. While the
 * panel is open, that coroutine gives Tab, Shift+Tab, Enter and Escape keyboard handling.
 * OnConfirm validates the input; for existing songs it also asks for confirmation, because
 * changing the info resets the sheet. ConfirmHandler then writes the fields, reports true or false
 * to the caller's callback and hides the panel.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class EditMusicInfo : Singleton<EditMusicInfo>
{
    [SerializeField] private GameObject panel;
    [SerializeField] private GameObject cancelButton;

    [SerializeField] private TMP_Text windowText;
    [SerializeField] private TMP_InputField titleText;
    [SerializeField] private TMP_InputField artistText;
    [SerializeField] private TMP_InputField bpmText;
    [SerializeField] private TMP_InputField urlText;
    [SerializeField] private TMP_InputField versionText;
    [SerializeField] private TMP_InputField timeText;

    [SerializeField] private TMP_Dropdown musicCategoryDropdown;
    [SerializeField] private TMP_Dropdown storyCategoryDropdown;
    [SerializeField] private TMP_Dropdown meterDropdown;

    private EventSystem system;

    private EditMusicBundle bundle;
    /// <summary>
    /// Receives true only when the form's values were written into the bundle.
    /// </summary>
    private System.Action<bool> onEndEdit;
    /// <summary>
    /// When creating a new song, the cancel button is hidden and Escape is ignored.
    /// </summary>
    private bool isCreateNew;

    private void Start()
    {
        panel.SetActive(false);

        // One option per MUSIC_CATEGORY value below Count, so each option index equals its enum
        // value.
        musicCategoryDropdown.ClearOptions();
        musicCategoryDropdown.AddOptions(
            Enumerable.Range(0, (int)MUSIC_CATEGORY.Count)
            .Select(c => ((MUSIC_CATEGORY)c).ToKorea()).ToList());

        storyCategoryDropdown.ClearOptions();
        // Range(-1, 9) yields -1 through 7, so option index = enum value + 1. Show adds 1 and
        // ConfirmHandler subtracts 1; value -1 is option 0.
        storyCategoryDropdown.AddOptions(
            Enumerable.Range(-1, 9)
            .Select(c => ((STORY_CATEGORY)c).ToKorea()).ToList());
    }

    /// <summary>
    /// Runs once per frame until the panel is hidden. Tab follows the Selectable's navigation
    /// downward, and Shift+Tab upward.
    /// </summary>
    private IEnumerator IEUpdate()
    {
        while (panel.activeSelf)
        {
            if (Input.GetKeyDown(KeyCode.Tab))
            {
                if (system.currentSelectedGameObject == null)
                {
                    // Nothing is selected, so Tab has nowhere to move from this frame.
                    yield return null;
                    continue;
                }

                var selectable = system.currentSelectedGameObject.GetComponent<Selectable>();
                if (selectable == null)
                {
                    yield return null;
                    continue;
                }

                var next = Input.GetKey(KeyCode.LeftShift) ? selectable.FindSelectableOnUp() : selectable.FindSelectableOnDown();
                if (next != null)
                {
                    next.Select();
                }
            }

            if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
            {
                OnConfirm();
            }

            if (Input.GetKeyDown(KeyCode.Escape) && !isCreateNew)
            {
                OnCancel();
            }

            yield return null;
        }

        yield return new WaitForEndOfFrame();
    }

    public void Show(bool isCreateNew, EditMusicBundle bundle, System.Action<bool> onEndEdit)
    {
        this.bundle = bundle;
        this.onEndEdit = onEndEdit;
        this.isCreateNew = isCreateNew;

        cancelButton.SetActive(!isCreateNew);
        string windowTitle = isCreateNew ? "기본 정보 입력" : "기본 정보 변경";
        windowText.text = (windowTitle + ": " + bundle.folder);
        titleText.text = bundle.info.title;
        artistText.text = bundle.info.artist;
        bpmText.text = bundle.info.bpm.ToString();
        urlText.text = bundle.info.url;

        // An empty version is shown as "0.0".
        if (string.IsNullOrEmpty(bundle.info.version))
        {
            versionText.text = "0.0";
        }
        else
        {
            versionText.text = bundle.info.version;
        }

        timeText.text = bundle.info.time.ToString();
        musicCategoryDropdown.value = (int)bundle.info.musicCategory;
        storyCategoryDropdown.value = (int)bundle.info.storyCategory + 1;
        meterDropdown.value = (int)bundle.info.beatMeter;

        panel.SetActive(true);

        // Stored for IEUpdate, which reads the current selection each frame.
        system = EventSystem.current;
        titleText.Select();

        StartCoroutine(IEUpdate());
    }

    public void OnConfirm()
    {
        if (string.IsNullOrEmpty(titleText.text)) { Singleton<Popup>.Instance.Show("제목을 입력해주세요."); return; }
        if (string.IsNullOrEmpty(artistText.text)) { Singleton<Popup>.Instance.Show("가수를 입력해주세요."); return; }
        if (string.IsNullOrEmpty(bpmText.text)) { Singleton<Popup>.Instance.Show("BPM을 입력해주세요."); return; }
        if (string.IsNullOrEmpty(versionText.text)) { Singleton<Popup>.Instance.Show("노래가 추가되는 버전을 입력해주세요."); return; }
        if (string.IsNullOrEmpty(timeText.text)) { Singleton<Popup>.Instance.Show("시간을 입력해주세요."); return; }
        // Both values must be integer text, since int.Parse throws FormatException otherwise. Zero
        // or negative values are rejected with a popup.
        if (int.Parse(timeText.text) <= 0) { Singleton<Popup>.Instance.Show("시간은 0이하가 될 수 없습니다."); return; }
        if (int.Parse(bpmText.text) <= 0) { Singleton<Popup>.Instance.Show("BPM은 0이하가 될 수 없습니다."); return; }

        if (!isCreateNew)
        {
            // Popup button 0 applies the values; any other button discards them.
            Singleton<Popup>.Instance.Show("기본 정보 변경 시\n기존 시트 정보가 초기화 됩니다.", "변경", "취소", (index) =>
            {
                if (index == 0) ConfirmHandler(true);
                else ConfirmHandler(false);
            });
        }
        else
        {
            ConfirmHandler(true);
        }
    }
    /// <summary>
    /// With isApply false the bundle is left unchanged, but the callback still runs and the panel
    /// still closes.
    /// </summary>
    private void ConfirmHandler(bool isApply)
    {
        if (isApply)
        {
            bundle.info.title = titleText.text;
            bundle.info.artist = artistText.text;
            bundle.info.bpm = int.Parse(bpmText.text);
            bundle.info.url = urlText.text;
            bundle.info.version = versionText.text;
            bundle.info.time = int.Parse(timeText.text);
            bundle.info.musicCategory = (MUSIC_CATEGORY)musicCategoryDropdown.value;
            // The enum is cast first and then shifted down by one, matching the +1 offset used in
            // Show.
            bundle.info.storyCategory = (STORY_CATEGORY)storyCategoryDropdown.value - 1;
            bundle.info.beatMeter = (BEAT_METER)meterDropdown.value;
        }

        onEndEdit?.Invoke(isApply);
        panel.SetActive(false);
    }

    /// <summary>
    /// Reports false without touching the bundle.
    /// </summary>
    public void OnCancel()
    {
        onEndEdit?.Invoke(false);
        panel.SetActive(false);
    }
}
