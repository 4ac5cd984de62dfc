/*
 * Plays one sound effect and destroys its own object once the audio source stops playing.
 */
using UnityEngine;

/// <summary>
/// 효과음을 한 번 재생하고 사라지는 오브젝트
/// </summary>
public class SeEffect : MonoBehaviour
{
    [SerializeField] protected AudioSource source;

    private void Start()
    {
        // Skips starting playback when SetSE has already started it.
        if (!source.isPlaying)
            source.Play();
    }

    private void Update()
    {
        if (!source.isPlaying)
            Destroy(gameObject);
    }

    public virtual void SetSE(AudioClip clip, float volumn)
    {
        source.clip = clip;
        source.volume = volumn;
        source.Play();
    }
}
