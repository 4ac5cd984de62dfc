/*
 * Plays a boss's entry cut-in. SetupBossSkill loads the boss image, room background and voice
 * clip, ActiveSkill plays the entry or jammer animation with the boss voice, and OnJammer switches
 * from the boss voice to the jammer voice and particle effect. Both animation clips and both
 * voices pause and resume with the game.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary> 보스 등장할때 </summary>
public class BossSkillActive : MonoBehaviour
{
    [SerializeField] private Image bossImage = default;
    [SerializeField] private Image bossRoomImage = default;

    // 보스 대화 출력
    [SerializeField] private AudioSource memberVoice = default;
    [SerializeField] private AudioSource jammerVoice = default;

    // 등장시 출력되는 이펙트
    [SerializeField] private ParticleSystem jammerFx = default;

    [SerializeField] private Animation anim = default;

    private bool isPlayingBossVoice;
    private bool isPlayingJammerVoice;

    void Start()
    {
        NoteGenerator.Instance.onPauseGame += OnPuaseGame;
        NoteGenerator.Instance.onUnpauseGame += OnUnpauseGame;
    }

    private void OnPuaseGame()
    {
        // Both clips are frozen, whichever one is playing. The voices are paused only if they were
        // playing, and that state is stored for unpausing.
        anim["BossSkillActive"].speed = 0;
        anim["BossSkillJammer"].speed = 0;

        isPlayingBossVoice = memberVoice.isPlaying;
        isPlayingJammerVoice = jammerVoice.isPlaying;

        if (isPlayingBossVoice)
            memberVoice.Pause();

        if (isPlayingJammerVoice)
            jammerVoice.Pause();
    }

    private void OnUnpauseGame()
    {
        anim["BossSkillActive"].speed = 1;
        anim["BossSkillJammer"].speed = 1;

        if (isPlayingBossVoice)
            memberVoice.Play();

        if (isPlayingJammerVoice)
            jammerVoice.Play();
    }

    public void SetupBossSkill(STORY_CATEGORY boss)
    {
        // At story level 15 the key is fixed to 'p' and background index 1 ("b01"). Otherwise the
        // member key is used with index (int)boss + 2, so a boss value of 3 gives "b05".
        char bossKey = BundlePackage.storyBundle.value.storyLevel == 15 ? 'p' : MemberConvert.ToKey(boss);
        int bgIndex = BundlePackage.storyBundle.value.storyLevel == 15 ? 1 : ((int)boss + 2);

        bossImage.sprite = BundlePackage.resourceBundle.GetMemberSprite(bossKey + "01");
        bossRoomImage.sprite = BundlePackage.resourceBundle.GetBackground("b0" + bgIndex);
        memberVoice.clip = BundlePackage.resourceBundle.GetVoice(bossKey + "08");
    }

    public void ActiveSkill(bool isJammer)
    {
        memberVoice.Play();
        // Stopping first means a call during a running cut-in restarts from the chosen clip's
        // beginning.
        anim.Stop();

        anim.Play(isJammer ? "BossSkillJammer" : "BossSkillActive");
    }

    // 토도방출시 실행됨
    private void OnJammer()
    {
        // The boss voice is cut off before the jammer voice starts, and the effect object is
        // enabled before it plays.
        memberVoice.Stop();
        jammerVoice.Play();
        jammerFx.gameObject.SetActive(true);
        jammerFx.Play();
    }
}
