/*
 * Keeps a timeline slider in step with Music. Each frame it shows the playback time, mirrors the
 * sample position and locks the slider during playback. Play, pause and stop events swap the play
 * button's label. Pointer down, drag and scroll move the slider, push the new fraction to Music
 * and then tell EditGenerator to refresh, in that order.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
[RequireComponent(typeof(Slider))]
public class EditSliderUI : Singleton<EditSliderUI>, IPointerDownHandler, IDragHandler
{
    [SerializeField]
    private Text timeText;
    [SerializeField]
    private Text playButtonText;
    private Music music;
    private Slider slider;
    private RectTransform sliderRect;

    private void Start()
    {
        music = Music.Instance;
        slider = GetComponent<Slider>();
        sliderRect = slider.GetComponent<RectTransform>();
        Music.Instance.onPlayMusic += PlayMusicEvent;
        Music.Instance.onPauseMusic += PauseMusicEvent;
        Music.Instance.onStopMusic += StopMusicEvent;
    }
    private void Update()
    {
        if (!music.isSetMusic) return;
        // Shows minutes, seconds and milliseconds; for example, 75.5 seconds prints as
        // "01:15:500".
        timeText.text = TimeSpan.FromSeconds(music.currentSec).ToString("mm\\:ss\\:fff");
        slider.interactable = !music.isPlaying;
        // Fraction of samples played, from 0 to 1. The float cast keeps the division fractional
        // even if both operands are integers.
        slider.value = (float)music.currentSample / music.maxSample;
    }

    private void PlayMusicEvent()
    {
        playButtonText.text = "Pause";
    }
    private void PauseMusicEvent()
    {
        playButtonText.text = "Play";
    }
    private void StopMusicEvent()
    {
        playButtonText.text = "Play";
    }

    public void OnPlayButton() => music.OnPlayMusic();
    public void OnStopButton() => music.OnStopMusic();
    public void OnPointerDown(PointerEventData eventData)
    {
        ChangeSlider();
    }
    public void OnDrag(PointerEventData eventData)
    {
        ChangeSlider();
    }
    private void ChangeSlider()
    {
        // middle-left : -960, middle-right : 960
        Vector3 localPos = sliderRect.InverseTransformPoint(Input.mousePosition);
        // Maps the pointer's local x across 1920 units centred on the pivot. For example, x = -480
        // gives 480 / 1920 = 0.25. Points past either end clamp to 0 or 1.
        slider.value = Mathf.Clamp((localPos.x + 960), 0, 1920) / 1920.0f;
        music.OnChangeMusicSlide(slider.value);
        EditGenerator.Instance.OnChangeMusicSlide();
    }
    public void ScollSlider(bool isUp)
    {
        var value = slider.value;
        // Steps by notePerSec * 4 / maxTime. For example, notePerSec 0.5 and maxTime 120 moves 2 /
        // 120 ≈ 0.0167 per scroll; up adds and down subtracts, and the result is clamped to 0 to
        // 1.
        value += (float)(music.notePerSec * 4.0 / music.maxTime * (isUp ? 1.0f : -1.0f));
        value = Mathf.Clamp(value, 0.0f, 1.0f);
        slider.value = value;
        music.OnChangeMusicSlide(slider.value);
        EditGenerator.Instance.OnChangeMusicSlide();
    }
}
