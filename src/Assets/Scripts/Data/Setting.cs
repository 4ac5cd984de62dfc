/*
 * Lazily builds a single runtime Setting object that loads player options from PlayerPrefs and
 * applies them to the engine. Its properties mostly read PlayerPrefs on every get and write it on
 * every set. The first access to Instance restores the frame rate, the key bindings, the mixer
 * volumes, the toggles, the display mode and a de-duplicated resolution list, then applies the
 * screen mode. Each Change* method moves one option a step left or right, clamps it to its range,
 * and returns true only when the stored value changed.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Audio;

public class Setting : ScriptableObject
{
    /// <summary>
    /// Null until the first Instance access, which also fills resolutions, mixer and the key arrays
    /// that later methods index without checks.
    /// </summary>
    private static Setting instance;
    public static Setting Instance
    {
        get
        {
            if (instance == null)
            {
                // CreateInstance makes a runtime ScriptableObject rather than loading an asset, so
                // only field initializers such as refreshRateValue hold values at this point.
                instance = CreateInstance<Setting>();

                // The default index 3 selects 144 in refreshRateValue. Writing the index back
                // means later GetInt calls without a default, which return 0 for a missing key,
                // see the real index.
                var refreshRate = (REFRESH_RATE)PlayerPrefs.GetInt(KEY_REFRESH_RATE, 3);
                Application.targetFrameRate = instance.refreshRateValue[(int)refreshRate];
                PlayerPrefs.SetInt(KEY_REFRESH_RATE, (int)refreshRate);

                // Each lane holds a main and a sub Group, and each Group pairs a KeyCode with the
                // PlayerPrefs key it is saved under.
                instance.noteKey4 = new InputKey[4];
                instance.noteKey5 = new InputKey[5];

                // Lanes without a saved sub binding get KeyCode.None and an empty prefs key for
                // sub.
                instance.noteKey4[0] = new InputKey
                {
                    main = new InputKey.Group((KeyCode)PlayerPrefs.GetInt(KEY_INPUT_MAIN_4_0, (int)KeyCode.D), KEY_INPUT_MAIN_4_0),
                    sub = new InputKey.Group(KeyCode.None, string.Empty)
                };
                instance.noteKey4[1] = new InputKey
                {
                    main = new InputKey.Group((KeyCode)PlayerPrefs.GetInt(KEY_INPUT_MAIN_4_1, (int)KeyCode.F), KEY_INPUT_MAIN_4_1),
                    sub = new InputKey.Group(KeyCode.None, string.Empty)
                };
                instance.noteKey4[2] = new InputKey
                {
                    main = new InputKey.Group((KeyCode)PlayerPrefs.GetInt(KEY_INPUT_MAIN_4_2, (int)KeyCode.J), KEY_INPUT_MAIN_4_2),
                    sub = new InputKey.Group(KeyCode.None, string.Empty)
                };
                instance.noteKey4[3] = new InputKey
                {
                    main = new InputKey.Group((KeyCode)PlayerPrefs.GetInt(KEY_INPUT_MAIN_4_3, (int)KeyCode.K), KEY_INPUT_MAIN_4_3),
                    sub = new InputKey.Group(KeyCode.None, string.Empty)
                };


                instance.noteKey5[0] = new InputKey
                {
                    main = new InputKey.Group((KeyCode)PlayerPrefs.GetInt(KEY_INPUT_MAIN_5_0, (int)KeyCode.S), KEY_INPUT_MAIN_5_0),
                    sub = new InputKey.Group(KeyCode.None, string.Empty)
                };
                instance.noteKey5[1] = new InputKey
                {
                    main = new InputKey.Group((KeyCode)PlayerPrefs.GetInt(KEY_INPUT_MAIN_5_1, (int)KeyCode.D), KEY_INPUT_MAIN_5_1),
                    sub = new InputKey.Group(KeyCode.None, string.Empty)
                };
                // The middle lane of the 5-key layout is the only lane with a stored sub binding,
                // with defaults V for main and N for sub.
                instance.noteKey5[2] = new InputKey
                {
                    main = new InputKey.Group((KeyCode)PlayerPrefs.GetInt(KEY_INPUT_MAIN_5_2, (int)KeyCode.V), KEY_INPUT_MAIN_5_2),
                    sub = new InputKey.Group((KeyCode)PlayerPrefs.GetInt(KEY_INPUT_SUB_5_2, (int)KeyCode.N), KEY_INPUT_SUB_5_2)
                };
                instance.noteKey5[3] = new InputKey
                {
                    main = new InputKey.Group((KeyCode)PlayerPrefs.GetInt(KEY_INPUT_MAIN_5_3, (int)KeyCode.K), KEY_INPUT_MAIN_5_3),
                    sub = new InputKey.Group(KeyCode.None, string.Empty)
                };
                instance.noteKey5[4] = new InputKey
                {
                    main = new InputKey.Group((KeyCode)PlayerPrefs.GetInt(KEY_INPUT_MAIN_5_4, (int)KeyCode.L), KEY_INPUT_MAIN_5_4),
                    sub = new InputKey.Group(KeyCode.None, string.Empty)
                };

                // This must run before the volume assignments below, because every volume setter
                // calls mixer.SetFloat.
                instance.mixer = Resources.Load<AudioMixer>("Mixer");
                // Assigning through the setters pushes the decibel value to the mixer and saves
                // the step, so defaults become stored values. Master is set before Hit, so the
                // first VolumnDirectHit uses whatever Hit is stored (0 if nothing was saved yet).
                // The Hit assignment then recomputes it with both values.
                instance.VolumnMaster = PlayerPrefs.GetInt(KEY_VOLUMN_MASTER, 3);
                instance.VolumnBGM = PlayerPrefs.GetInt(KEY_VOLUMN_BGM, 8);
                instance.VolumnHit = PlayerPrefs.GetInt(KEY_VOLUMN_HIT, 7);
                instance.VolumnSE = PlayerPrefs.GetInt(KEY_VOLUMN_SE, 7);
                instance.VolumnVoice = PlayerPrefs.GetInt(KEY_VOLUMN_VOICE, 9);

                // Booleans are stored as 1 or 0. Passing the value back through the setter stores
                // the default, so the later getters, which call GetInt without a default, agree
                // with it.
                instance.IsVideoShowing = PlayerPrefs.GetInt(KEY_VIDEO_SHOWING, 1) == 1;
                instance.GearPosition = PlayerPrefs.GetInt(KEY_GEAR_POSITION, 0);
                instance.IsEndFast = PlayerPrefs.GetInt(KEY_END_FAST, 1) == 1;

                instance.DisplayMode = (DISPLAY_MODE)PlayerPrefs.GetInt(KEY_DISPLAY_MODE, 0);

                // Distinct drops identical entries and Reverse flips the order the platform
                // reports. The loop then keeps only the first entry for each width and height
                // pair, so modes that differ only in refresh rate collapse into one.
                var screenResolutions = Screen.resolutions.Distinct().Reverse().ToArray();
                var collectRes = new System.Collections.Generic.List<Resolution>();
                foreach (var res in screenResolutions)
                {
                    var w = res.width;
                    var h = res.height;
                    var skip = false;
                    for (int r = 0; r < collectRes.Count; r++)
                    {
                        if (collectRes[r].width == w)
                        {
                            if (collectRes[r].height == h)
                            {
                                skip = true;
                                break;
                            }
                        }
                    }
                    if (!skip)
                        collectRes.Add(res);
                }

                instance.resolutions = collectRes.ToArray();
                // Clamps a saved index into the filtered list, for example when fewer modes are
                // reported than when it was saved. The clamped value is written back through the
                // setter.
                instance.ResolutionIndex = Mathf.Clamp(PlayerPrefs.GetInt(KEY_RESOLUTION, 0), 0, instance.resolutions.Length - 1);

                // This has to run after resolutions is filled, because UpdateDisplayMode reads
                // GetResolution.
                instance.UpdateDisplayMode(instance.DisplayMode);
            }

            return instance;
        }
    }

    #region 화면 프레임
    private const string KEY_REFRESH_RATE = "REFRESH_RATE";

    /// <summary>
    /// There are eight frame rates, which matches the 0..7 clamp in ChangeRefreshRate.
    /// </summary>
    private int[] refreshRateValue = new int[] { 60, 90, 120, 144, 165, 180, 200, 240 };

    /// <summary>
    /// 프레임 속도를 변경합니다.
    /// 변경이되면 TRUE 를 리턴합니다.
    /// 기본값은 3번 인덱스(144)입니다.
    /// </summary>
    /// <returns></returns>
    public bool ChangeRefreshRate(bool isLeft)
    {
        // The method relies on the index that Instance stored. For example, a stored 3 with isLeft
        // gives 2, so the target frame rate becomes 120. A stored 7 moving right stays at 7 and
        // the method returns false.
        var before = PlayerPrefs.GetInt(KEY_REFRESH_RATE);
        var current = (REFRESH_RATE)Mathf.Clamp(before + (isLeft ? -1 : 1), 0, 7);
        if (before != (int)current)
        {
            Application.targetFrameRate = refreshRateValue[(int)current];
            PlayerPrefs.SetInt(KEY_REFRESH_RATE, (int)current);
            return true;
        }
        return false;
    }
    public int GetRefreshRate()
    {
        // Returns frames per second, not the stored index.
        return refreshRateValue[PlayerPrefs.GetInt(KEY_REFRESH_RATE)];
    }
    #endregion

    #region 디스플레이
    private const string KEY_DISPLAY_MODE = "FULLSCREEN_MODE";

    public DISPLAY_MODE DisplayMode
    {
        get => (DISPLAY_MODE)PlayerPrefs.GetInt(KEY_DISPLAY_MODE);
        set => PlayerPrefs.SetInt(KEY_DISPLAY_MODE, (int)value);
    }

    /// <summary>
    /// 디스플레이 모드를 변경하면 TRUE 를 반환합니다.
    /// </summary>
    /// <returns></returns>
    public bool ChangeDisplayMode(bool isLeft)
    {
        var current = DisplayMode;
        // Only two modes are reachable. FullScreen moving right is clamped back only if it is
        // already 1; otherwise it flips to the neighbouring mode and applies it at once.
        var next = (DISPLAY_MODE)Mathf.Clamp((int)current + (isLeft ? -1 : 1), 0, 1);
        if (current != next)
        {
            DisplayMode = next;
            UpdateDisplayMode(next);
            return true;
        }
        return false;
    }
    /// <summary>
    /// Any other enum value leaves the screen unchanged. It reads through the static instance,
    /// which is this same object once Instance has run.
    /// </summary>
    private void UpdateDisplayMode(DISPLAY_MODE mode)
    {
        switch (mode)
        {
            case DISPLAY_MODE.FullScreen:
                var fres = instance.GetResolution();
                Screen.SetResolution(fres.width, fres.height, true);
                break;
            case DISPLAY_MODE.Window:
                var wres = instance.GetResolution();
                Screen.SetResolution(wres.width, wres.height, false);
                break;
        }
    }
    /// <summary>
    /// Re-applies the stored display mode and resolution to the screen.
    /// </summary>
    public void Check()
    {
        UpdateDisplayMode(instance.DisplayMode);
    }
    #endregion

    #region 해상도
    private const string KEY_RESOLUTION = "RESOLUTION";
    private Resolution[] resolutions;
    public int ResolutionIndex
    {
        // This is an index into the filtered resolutions array, not into Screen.resolutions.
        get => PlayerPrefs.GetInt(KEY_RESOLUTION, 0);
        set => PlayerPrefs.SetInt(KEY_RESOLUTION, value);
    }
    public bool ChangeResolution(bool isLeft)
    {
        var current = ResolutionIndex;
        // Example: with 5 filtered modes, index 4 moving right stays at 4 and returns false.
        // Otherwise the new size is applied immediately with the current full-screen flag.
        var next = Mathf.Clamp(current + (isLeft ? -1 : 1), 0, resolutions.Length - 1);
        if (current != next)
        {
            ResolutionIndex = next;
            var res = resolutions[next];
            Screen.SetResolution(res.width, res.height, DisplayMode == DISPLAY_MODE.FullScreen);
            return true;
        }
        return false;
    }
    public Resolution GetResolution()
    {
        return resolutions[ResolutionIndex];
    }
    #endregion

    #region 영상 보이기
    private const string KEY_VIDEO_SHOWING = "VIDEO_SHOWING";
    public bool IsVideoShowing
    {
        get => PlayerPrefs.GetInt(KEY_VIDEO_SHOWING) == 1;
        private set => PlayerPrefs.SetInt(KEY_VIDEO_SHOWING, value ? 1 : 0);
    }

    /// <summary>
    /// 영상 표시를 바꿨을 경우 TRUE 를 반환합니다.
    /// </summary>
    /// <returns></returns>
    public bool ChangeVideoShowing(bool isLeft)
    {
        // Steps the raw 0/1 value. For example, shown (1) with isLeft becomes 0 (hidden), while
        // shown moving right stays 1 and returns false.
        var current = PlayerPrefs.GetInt(KEY_VIDEO_SHOWING);
        var next = Mathf.Clamp(current + (isLeft ? -1 : 1), 0, 1);
        if (current != next)
        {
            IsVideoShowing = next == 1;
            return true;
        }
        return false;
    }
    #endregion

    #region 기어 위치
    private const string KEY_GEAR_POSITION = "GEAR_POSITION";
    public int GearPosition
    {
        get => PlayerPrefs.GetInt(KEY_GEAR_POSITION);
        private set => PlayerPrefs.SetInt(KEY_GEAR_POSITION, value);
    }

    /// <summary>
    /// 기어 위치를 바꿨을 경우 TRUE 를 반환합니다.
    /// </summary>
    /// <returns></returns>
    public bool ChangeGearPosition(bool isLeft)
    {
        // The gear position has only two values, 0 and 1, set by the clamp.
        var current = PlayerPrefs.GetInt(KEY_GEAR_POSITION);
        var next = Mathf.Clamp(current + (isLeft ? -1 : 1), 0, 1);
        if (current != next)
        {
            GearPosition = next;
            return true;
        }
        return false;
    }
    #endregion

    #region 마지막 노트 속도 흔들기
    private const string KEY_END_FAST = "END_FAST";
    public bool IsEndFast
    {
        get => PlayerPrefs.GetInt(KEY_END_FAST) == 1;
        private set => PlayerPrefs.SetInt(KEY_END_FAST, value ? 1 : 0);
    }
    public bool ChangeEndFast(bool isLeft)
    {
        // Same 0/1 toggle pattern as the video option.
        var current = PlayerPrefs.GetInt(KEY_END_FAST);
        var next = Mathf.Clamp(current + (isLeft ? -1 : 1), 0, 1);
        if (current != next)
        {
            IsEndFast = next == 1;
            return true;
        }
        return false;
    }
    #endregion

    #region 음량
    private const string KEY_VOLUMN_MASTER = "VOLUMN_MASTER";
    private const string KEY_VOLUMN_BGM = "VOLUMN_BGM";
    private const string KEY_VOLUMN_HIT = "VOLUMN_HIT";
    private const string KEY_VOLUMN_SE = "VOLUMN_SE";
    private const string KEY_VOLUMN_VOICE = "VOLUMN_VOICE";

    private AudioMixer mixer;

    /// <summary>
    /// Each getter returns the stored integer step. Each setter converts the step to decibels,
    /// sends it to the matching mixer parameter and saves it. Only Master and Hit also refresh
    /// VolumnDirectHit.
    /// </summary>
    public int VolumnMaster
    {
        get => PlayerPrefs.GetInt(KEY_VOLUMN_MASTER);
        set
        {
            var v = LogVolumn(value);
            // The parameter names passed to SetFloat must match the exposed parameter names in the
            // loaded mixer asset.
            mixer.SetFloat("Master", v);
            PlayerPrefs.SetInt(KEY_VOLUMN_MASTER, value);
            SetDirectVolumn();
        }
    }
    public int VolumnBGM
    {
        get => PlayerPrefs.GetInt(KEY_VOLUMN_BGM);
        set
        {
            var v = LogVolumn(value);
            mixer.SetFloat("BGM", v);
            PlayerPrefs.SetInt(KEY_VOLUMN_BGM, value);
        }
    }
    public int VolumnHit
    {
        get => PlayerPrefs.GetInt(KEY_VOLUMN_HIT);
        set
        {
            var v = LogVolumn(value);
            mixer.SetFloat("HIT", v);
            PlayerPrefs.SetInt(KEY_VOLUMN_HIT, value);
            SetDirectVolumn();
        }
    }
    public int VolumnSE
    {
        get => PlayerPrefs.GetInt(KEY_VOLUMN_SE);
        set
        {
            var v = LogVolumn(value);
            mixer.SetFloat("SE", v);
            PlayerPrefs.SetInt(KEY_VOLUMN_SE, value);
        }
    }
    public int VolumnVoice
    {
        get => PlayerPrefs.GetInt(KEY_VOLUMN_VOICE);
        set
        {
            var v = LogVolumn(value);
            mixer.SetFloat("Voice", v);
            PlayerPrefs.SetInt(KEY_VOLUMN_VOICE, value);
        }
    }

    /// <summary>
    /// Maps a step to decibels: 10 gives 0 dB, 5 gives about -6.02 dB and 1 gives -20 dB. Zero or
    /// negative steps skip Log10, which would be negative infinity at 0, and use -80 dB.
    /// </summary>
    private float LogVolumn(int value)
    {
        var v = 0f;
        if (value <= 0)
            v = -80;
        else
            v = Mathf.Log10(0.1f * value) * 20;
        return v;
    }

    private void SetDirectVolumn()
    {
        // Builds a linear gain from the master and hit steps scaled by 0.65. For example, master 3
        // and hit 7 give 0.3 * 0.7 * 0.65 = 0.1365.
        float mVolMaster = (VolumnMaster) * (1f / 10f);
        float mVolDirectHit = (VolumnHit) * (1f / 10f);
        VolumnDirectHit = mVolMaster * mVolDirectHit * 0.65f;
    }

    /// <summary>
    /// Muting passes -80 into the LogVolumn branch for values at or below zero, which gives -80 dB.
    /// Unmuting re-applies the stored master step. Neither case changes PlayerPrefs or
    /// VolumnDirectHit.
    /// </summary>
    public void SwitchMute(bool isMute)
    {
        var v = LogVolumn(isMute ? -80 : VolumnMaster);
        mixer.SetFloat("Master", v);
    }

    public float VolumnDirectHit { get; private set; }
    #endregion

    #region 키 설정
    /// <summary>
    /// These are the PlayerPrefs keys for each lane; the _S key holds the sub binding of lane 2 in
    /// the 5-key layout.
    /// </summary>
    private const string KEY_INPUT_MAIN_4_0 = "KEY_4_0";
    private const string KEY_INPUT_MAIN_4_1 = "KEY_4_1";
    private const string KEY_INPUT_MAIN_4_2 = "KEY_4_2";
    private const string KEY_INPUT_MAIN_4_3 = "KEY_4_3";

    private const string KEY_INPUT_MAIN_5_0 = "KEY_5_0";
    private const string KEY_INPUT_MAIN_5_1 = "KEY_5_1";
    private const string KEY_INPUT_MAIN_5_2 = "KEY_5_2";
    private const string KEY_INPUT_SUB_5_2 = "KEY_5_2_S";
    private const string KEY_INPUT_MAIN_5_3 = "KEY_5_3";
    private const string KEY_INPUT_MAIN_5_4 = "KEY_5_4";

    private InputKey[] noteKey4;
    private InputKey[] noteKey5;


    /// <summary>
    /// Returns KeyCode.None for a KEY value other than Key4 or Key5. The index must fall within the
    /// chosen layout, 0..3 or 0..4.
    /// </summary>
    public KeyCode GetKey(KEY key, int index, bool isMain)
    {
        InputKey[] keyList = null;
        switch (key)
        {
            case KEY.Key4:
                keyList = noteKey4;
                break;
            case KEY.Key5:
                keyList = noteKey5;
                break;
        }
        if (keyList == null)
            return KeyCode.None;

        // Sub keys of lanes without a stored sub binding come back as KeyCode.None.
        if (!isMain)
            return keyList[index].sub.key;
        return keyList[index].main.key;
    }
    public void SetKey(KEY key, int index, KeyCode inputKey, bool isMain)
    {
        InputKey[] keyList = null;
        switch (key)
        {
            case KEY.Key4:
                keyList = noteKey4;
                break;
            case KEY.Key5:
                keyList = noteKey5;
                break;
        }

        // Captures the target group before the loop, so its old key is still available to hand to
        // a conflicting lane.
        InputKey.Group group = isMain ? keyList[index].main : keyList[index].sub;

        // Any other lane in the same group type that already uses inputKey gets the target lane's
        // old key, which is then saved. Example: with 4-key mains D F J K, SetKey(Key4, 0, F,
        // true) saves D under KEY_4_1 and F under KEY_4_0.
        for (int i = 0; i < keyList.Length; i++)
        {
            if (i != index)
            {
                InputKey.Group cGroup = isMain ? keyList[i].main : keyList[i].sub;
                if (cGroup.key == inputKey)
                {
                    cGroup.key = group.key;
                    PlayerPrefs.SetInt(cGroup.prefsKey, (int)cGroup.key);
                }
            }
        }
        // Saved under the group's own prefs key, which is an empty string for the default sub
        // groups.
        group.key = inputKey;
        PlayerPrefs.SetInt(group.prefsKey, (int)group.key);
    }
    #endregion
}
