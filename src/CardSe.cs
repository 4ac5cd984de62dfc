/*
 * Plays sound effects by clip name and a shield particle. It subscribes to NoteGenerator's pause
 * events in Start so that the particle pauses and resumes with the game.
 */
using UnityEngine;

public class CardSe : MonoBehaviour
{
    [SerializeField] private SeEffect seEffect;

    [SerializeField] private ParticleSystem shieldFx;

    [SerializeField] private AudioClip[] clips;

    private bool isPlayingShieldFx;

    protected void Start()
    {
        NoteGenerator.Instance.onPauseGame += OnPuaseGame;
        NoteGenerator.Instance.onUnpauseGame += OnUnpauseGame;
    }

    protected virtual void OnPuaseGame()
    {
        // Remembers whether the particle was running, so unpause resumes only a particle that
        // pause stopped.
        isPlayingShieldFx = shieldFx.isPlaying;

        if (isPlayingShieldFx)
            shieldFx.Pause();
    }

    protected virtual void OnUnpauseGame()
    {
        if (isPlayingShieldFx)
            shieldFx.Play();
    }

    public void PlaySE(string name)
    {
        // Linear search by clip name: the first match plays and an unknown name plays nothing.
        for (int i = 0; i < clips.Length; i++)
        {
            if (clips[i].name == name)
            {
                // Every call spawns a separate SeEffect instance for the clip.
                Instantiate(seEffect).SetSE(clips[i], 0.8f);
                return;
            }
        }
    }

    public void ShieldEffect()
    {
        shieldFx.gameObject.SetActive(true);
        shieldFx.Play();
    }

    public virtual void BreakEffect() => Singleton<GearBack>.Instance.PlayBreakEffect();

    public virtual void BossEffect(STORY_CATEGORY member, bool isOn = false)
    {

    }
}
