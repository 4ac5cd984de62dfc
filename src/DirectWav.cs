using UnityEngine;

/// <summary>
/// 노트 타격음을 재생하는 클래스
/// </summary>
public class DirectWav : Singleton<DirectWav>
{
    /// <summary>
    /// Static, so muting applies to every instance.
    /// </summary>
    public static bool isMute;

    [SerializeField]
    private AudioSource source;
    // SE_HIT 순서
    [SerializeField]
    private AudioClip[] hitClips;

    private AudioClip current;

    private void Start()
    {
        ChangeCurrent();
    }

    /// <summary> 옷장에 설정된 타격음으로 바꿈 </summary>
    public void ChangeCurrent()
    {
        // hitClips must be in SE_HIT order, and the closet must be loaded before Start runs.
        current = hitClips[(int)BundlePackage.closet.hitType];
    }

    public void Play()
    {
        if (isMute)
            return;

        source.PlayOneShot(current, Setting.Instance.VolumnDirectHit);
    }
}
