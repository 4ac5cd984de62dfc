/*
 * Drives the editor side panel. It shows the open sheet's file name, title, artist, meter, BPM and
 * combo count, plus the speed and beat-snap readouts. EditGenerator pushes values in through
 * Setup, OnChangeNoteCount, ChangeSpeedText and ChangeBeatSnapText. The toggles store their state
 * in PlayerPrefs and pass it to Judgement, the note classes and EditGenerator. The mode, level and
 * maker controls write straight into EditGenerator's current sheet. The panel stops taking input
 * while music plays.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class EditInfoUI : Singleton<EditInfoUI>
{
    [SerializeField] private CanvasGroup group;

    [Header("Name")]
    [SerializeField] private Text fileNameTxt;
    [SerializeField] private Text titleText;
    [SerializeField] private Text artistText;

    [Header("Details")]
    [SerializeField] private Text beatMeterText;
    [SerializeField] private Text bpmText;
    [SerializeField] private Text comboCountText;

    [Header("Inspector")]
    [SerializeField] private Dropdown modeDrop;
    [SerializeField] private Dropdown levelDrop;
    [SerializeField] private InputField makerField;

    [Header("Toggle")]
    [SerializeField] private GameObject backImage;
    [SerializeField] private Toggle backToggle;
    [SerializeField] private Toggle autoToggle;
    [SerializeField] private Toggle plusToggle;
    [SerializeField] private Toggle observeToggle;

    [Header("Control")]
    [SerializeField] private Text speedText;
    [SerializeField] private Text beatSnapText;
    [SerializeField] private GameObject autoPanel;

    [Header("Observe")]
    [SerializeField] private Image perfectAreaImage;

    [SerializeField] private ClosetBundle closet;

    // Value
    private User user;
    private MusicSheet sheet;

    /// <summary>
    /// Restored toggle defaults are background on, auto play on and plus mode off. OnPlusToggle
    /// already uses EditGenerator.Instance here, which is assigned in that class's Awake.
    /// </summary>
    private void Start()
    {
        user = User.Instance;

        closet.value.Reset();
        Music.Instance.onPlayMusic += PlayMusicEvent;
        Music.Instance.onPauseMusic += PauseMusicEvent;
        Music.Instance.onStopMusic += StopMusicEvent;

        OnBackToggle(PlayerPrefs.GetInt("BACK_SHOW", 1) == 1);
        OnAutoToggle(PlayerPrefs.GetInt("AUTO_PLAY", 1) == 1);
        OnPlusToggle(PlayerPrefs.GetInt("PLUS_MODE", 0) == 1);
        ChangeSpeedText(user.UserSpeed);
        ChangeBeatSnapText(user.BeatSnap);

        Setting.Instance.Check();
        User.Instance.Check();
    }

    /// <summary>
    /// The level dropdown is zero-based, so level 1 is option 0; OnChangeLevel adds the 1 back.
    /// Meter values other than 3/4 and 4/4 leave the old text in place.
    /// </summary>
    public void Setup(EditMusicBundle bundle)
    {
        this.sheet = bundle.sheet;
        OnChangedEditorTitle();
        titleText.text = bundle.info.title;
        artistText.text = bundle.info.artist;
        modeDrop.value = (int)sheet.mode;
        levelDrop.value = sheet.level - 1;
        makerField.text = sheet.Maker;
        switch (bundle.info.beatMeter)
        {
            case BEAT_METER.BEAT3: beatMeterText.text = "3/4"; break;
            case BEAT_METER.BEAT4: beatMeterText.text = "4/4"; break;
        }
        bpmText.text = bundle.info.bpm.ToString();
        OnChangeNoteCount(sheet.notes.Select(note => note.ComboCount()).Sum());
    }

    /// <summary>
    /// Does nothing before Setup. An asterisk marks unsaved changes, and a placeholder name is used
    /// when fileName is empty.
    /// </summary>
    public void OnChangedEditorTitle()
    {
        if (sheet == null) return;
        string fileName = string.IsNullOrEmpty(sheet.fileName) ? "파일명 없음" : sheet.fileName;
        fileNameTxt.text = (sheet.IsChange ? "*" : string.Empty) + "Note Editor - " + fileName;
    }
    public void OnChangeNoteCount(int noteCount)
    {
        // Groups thousands, so 12345 shows as "12,345" and 0 as "0".
        comboCountText.text = noteCount.ToString("#,##0");
    }

    #region Music State
    /// <summary>
    /// The panel accepts no input during playback; pause and stop make it usable again.
    /// </summary>
    private void PlayMusicEvent()
    {
        group.interactable = false;
    }
    private void PauseMusicEvent()
    {
        group.interactable = true;
    }
    private void StopMusicEvent()
    {
        group.interactable = true;
    }
    #endregion

    #region Control
    public void ChangeSpeedText(float speed)
    {
        // Always one decimal place, so 2 shows as "2.0".
        speedText.text = speed.ToString("0.0");
    }
    public void ChangeBeatSnapText(int beatCount)
    {
        // A snap of 4 shows as "1/4".
        beatSnapText.text = string.Format("1/{0}", beatCount);
    }
    #endregion

    #region Toggle
    /// <summary>
    /// Each toggle handler also sets its Toggle, so Start's calls keep the controls in step with
    /// the stored values.
    /// </summary>
    public void OnBackToggle(bool isOn)
    {
        backToggle.isOn = isOn;
        backImage.SetActive(isOn);
        PlayerPrefs.SetInt("BACK_SHOW", isOn ? 1 : 0);
    }
    public void OnAutoToggle(bool isOn)
    {
        autoToggle.isOn = isOn;
        autoPanel.SetActive(isOn);
        Judgement.Instance.SwitchAutoPlay(isOn);
        PlayerPrefs.SetInt("AUTO_PLAY", isOn ? 1 : 0);
    }
    /// <summary>
    /// Judgement is set up again after the mode switch, and the perfect area is resized because the
    /// perfect window can change.
    /// </summary>
    public void OnPlusToggle(bool isOn)
    {
        plusToggle.isOn = isOn;
        Judgement.Instance.SwitchPlusMode(isOn);
        Judgement.Instance.Setup();
        EditGenerator.Instance.UpdatePerfectArea();
        PlayerPrefs.SetInt("PLUS_MODE", isOn ? 1 : 0);
    }

    /// <summary>
    /// The static flags are read by edit notes when they are hit, so they apply to every note at
    /// once.
    /// </summary>
    public void OnObserveToggle(bool isOn)
    {
        observeToggle.isOn = isOn;
        EditNote.isShowPoint = isOn;
        EditLongNote.isShowPoint = isOn;
        perfectAreaImage.enabled = isOn;
        PlayerPrefs.SetInt("OBSERVE", isOn ? 1 : 0);
    }
    /// <summary>
    /// These handlers write straight into the generator's current sheet, so a bundle must be open.
    /// </summary>
    public void OnChangeMode()
    {
        EditGenerator.Instance.bundle.sheet.mode = (MODE)modeDrop.value;
    }
    public void OnChangeLevel()
    {
        EditGenerator.Instance.bundle.sheet.level = levelDrop.value + 1;
    }
    public void OnChangeMaker()
    {
        EditGenerator.Instance.bundle.sheet.Maker = makerField.text;
    }
    #endregion
}
