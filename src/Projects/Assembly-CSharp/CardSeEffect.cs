/*
 * A sound-effect object that follows the game's pause state and destroys itself when its sound
 * ends. It subscribes to the pause events in SetSE and unsubscribes before Destroy.
 */
using UnityEngine;

public class CardSeEffect : SeEffect
{
    private bool isPlayingAudio;

    private void Update()
    {
        // A paused source reports isPlaying false, so the flag set on pause keeps the object alive
        // until it is unpaused. Unsubscribing first removes this object's handlers from the
        // generator's events before it is destroyed.
        if (!source.isPlaying && !isPlayingAudio)
        {
            NoteGenerator.Instance.onPauseGame -= OnPuaseGame;
            NoteGenerator.Instance.onUnpauseGame -= OnUnpauseGame;
            Destroy(gameObject);
        }
    }

    public override void SetSE(AudioClip clip, float volumn)
    {
        base.SetSE(clip, volumn);
        NoteGenerator.Instance.onPauseGame += OnPuaseGame;
        NoteGenerator.Instance.onUnpauseGame += OnUnpauseGame;
    }

    private void OnPuaseGame()
    {
        isPlayingAudio = source.isPlaying;

        if (isPlayingAudio)
            source.Pause();
    }

    private void OnUnpauseGame()
    {
        if (isPlayingAudio)
            source.Play();

        // The flag is cleared after resuming, so Update can destroy the object once the sound
        // ends.
        isPlayingAudio = false;
    }
}
