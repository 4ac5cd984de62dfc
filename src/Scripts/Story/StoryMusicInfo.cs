/*
 * Adds a mission line and a boss-skill line to the main music info panel, and hides the rank and
 * full-combo images in story mode. The boss skill text is chosen by the stage category, and only
 * when the same boss condition as in StoryMain holds. Otherwise the default texts are kept.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class StoryMusicInfo : MainMusicInfo
{
    [Header("Story")]
    [SerializeField] private TMP_Text infoMissionText;
    [SerializeField] private TMP_Text infoBossSkillText;
    [SerializeField] private Animation infoBossSkillAnim;

    public override void SetupMusicInfo(PlayMusicBundle bundle)
    {
        base.SetupMusicInfo(bundle);

        // Default texts, kept for non-boss stages and for any category that has no case below.
        var mission = "곡 완주하기";
        var bossSkill = "알 수 없음";

        var storyBundle = BundlePackage.storyBundle;
        // 이번 스테이지에 플레이하는 곡이 보스면
        if (storyBundle.waveIndex == 2 || storyBundle.value.storyLevel == 12 || storyBundle.value.storyLevel == 15)
        {
            switch (storyBundle.GetCurrentStage().category)
            {
                case STORY_CATEGORY.INE: 
                    bossSkill = "현재 체력을 절반으로 만든다.";
                    break;
                case STORY_CATEGORY.JINGBURGER:
                    bossSkill = "모든 스킬 효과를 사용하지 못한다.";
                    break;
                case STORY_CATEGORY.LILPA:
                    bossSkill = "일정 시간 귀를 멀게 해 노래가 들리지 않는다.";
                    break;
                case STORY_CATEGORY.JURURU:
                    bossSkill = "주르르가 등장해 일정 시간 노트를 가린다.";
                    break;
                case STORY_CATEGORY.GOSEGU:
                    bossSkill = "노트가 내려오는 속도가 매우 느려진다.";
                    break;
                case STORY_CATEGORY.VIICHAN:
                    bossSkill = "모든 노트의 판정 범위가 30% 감소한다.";
                    break;
                // For the last two categories the text depends on whether the difficulty is Hell.
                case STORY_CATEGORY.ISEDOL:
                    if (storyBundle.value.difficult == STORY_DIFFICULT.Hell)
                        bossSkill = "모든 이세돌의 스킬이 발동한다.";
                    else
                        bossSkill = "등장하지 않은 이세돌 2명의 스킬이 발동한다.";
                    break;
                case STORY_CATEGORY.WAKGOOD:
                    if (storyBundle.value.difficult == STORY_DIFFICULT.Hell)
                        bossSkill = "한 번 실패 시 게임 오버가 됩니다.";
                    else
                        bossSkill = "팬치가 무언가를 준비중입니다. 데미지 50% 감소";
                    break;
            }

            // The skill animation plays only for boss songs.
            infoBossSkillAnim.Play();
        }

        infoMissionText.text = mission;
        infoBossSkillText.text = bossSkill;
        rankImage.enabled = false;
        fullComboImage.enabled = false;
    }
}
