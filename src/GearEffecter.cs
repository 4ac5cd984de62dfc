/*
 * Plays the gear's one-shot effects. At Start it writes the song title with its mode, sizes the
 * blind behind the title, and hides the full-combo and new-record animations. Callers then trigger
 * full combo, new record, shake or game over. Game over fades the canvas group and the BGM volume
 * together over 2.5 seconds, then stops the music through Music.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GearEffecter : Singleton<GearEffecter>
{
    [SerializeField]
    private TMP_Text musicNameText;
    [SerializeField]
    private TMP_Text fullComboText;
    [SerializeField]
    private RectTransform musicNameBlind;
    [SerializeField]
    private Animation shakeAnim;
    [SerializeField]
    private Animation fullComboAnim;
    [SerializeField]
    private Animation newRecordAnim;

    [SerializeField]
    private AudioClip fullComboClip;

    [Header("Game Over")]
    [SerializeField]
    private AudioSource bgm;
    [SerializeField]
    private CanvasGroup group;

    private void Start()
    {
        MusicBundle bundle = User.Instance.selectedBundle;
        // Plus mode appends "+" to the sheet mode, so the label reads "Title (mode+)". Other modes
        // show the mode alone.
        string modeName = bundle.sheet.mode + (BundlePackage.closet.gameMode == GAMEMODE.PLUS ? "+" : string.Empty);
        musicNameText.text = bundle.info.title + " (" + modeName + ")";
        // The blind is the title's preferred width plus 30, so it grows with long titles; its
        // height is kept.
        musicNameBlind.sizeDelta = new Vector2(musicNameText.preferredWidth + 30, musicNameBlind.sizeDelta.y);

        fullComboAnim.gameObject.SetActive(false);
        newRecordAnim.gameObject.SetActive(false);
    }

    public void OnFullCombo(bool isPerfect)
    {
        fullComboAnim.gameObject.SetActive(true);
        // isPerfect picks which two-line label shows; the animations, voice and sound play the
        // same either way.
        fullComboText.text = isPerfect ? "PERFECT\nPLAY" : "FULL\nCOMBO";
        shakeAnim.Play();
        fullComboAnim.Play();
        // The voice comes from the current skin's gear bundle, and a fixed clip also plays as a
        // sound effect at volume 0.7.
        GearBundle.GearAudio gearAudio = BundlePackage.resourceBundle.GetGearBundle(BundlePackage.closet.skinType).audio;
        AudioManager.Instance.PlayVoice(gearAudio.fullCombo);
        AudioManager.Instance.PlaySe(fullComboClip, 0.7f, false);
    }

    public void OnNewScore()
    {
        newRecordAnim.gameObject.SetActive(true);
        newRecordAnim.Play();
    }

    public void OnGameOver()
    {
        StartCoroutine(IEGameOver());
    }

    public void GearShake()
    {
        shakeAnim.Play();
    }

    private IEnumerator IEGameOver()
    {
        float maxTime = 2.5f;
        float time = maxTime;
        while (true)
        {
            // time counts down from 2.5 and is clamped at 0, so the volume falls linearly from 1
            // to 0. For example, after 1.25 s both alpha and volume are 0.5. The zero value is
            // applied before the loop breaks, so the fade always ends fully silent and
            // transparent.
            time = Mathf.Clamp(time - Time.deltaTime, 0, maxTime);
            float volume = time / maxTime;
            group.alpha = volume;
            bgm.volume = volume;
            if (time <= 0) break;
            yield return null;
        }
        // The music is stopped only after the fade reaches zero.
        Music.Instance.OnStopMusic();
    }
}
