/*
 * Plays the story map transition and finishes only after the fade-out callback has run. Below
 * story level 15 it sets up one panel per stage, marks earlier stages, plays the latest stage's
 * clear effect and voices, advances the progress line by a third of its length and starts the next
 * panel. From level 15 on, it shows only the hidden panel with a "NEXT STAGE?" label.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary> 스토리모드) 맵개괄에 있는 스테이지 플로우 UI 관리 </summary>
public class StageFlower : MonoBehaviour
{
    [SerializeField] private TMP_Text nextText = default;
    [SerializeField] private Image backLine = default;
    [SerializeField] private Sprite[] memberSprites = default;
    [SerializeField] private StageFlowPanel[] flowPanels = default;
    [SerializeField] private StageFlowPanel hiddenPanel = default;

    [SerializeField] private StoryBundle bundle = default;

    [Header("Voice")]
    [SerializeField] private AudioSource wakgoodVoice = default;
    [SerializeField] private AudioSource memberVoice = default;


    public IEnumerator StartFlow()
    {
        // The line moves from one third per stage behind to one third per stage reached, clamped
        // to 0..1. For example, stageIndex 2 goes from 0.333 to 0.667, and stageIndex 0 gives 0
        // for both.
        float current = Mathf.Clamp((bundle.stageIndex - 1) / 3.0f, 0, 1);   // 최초는 스토리 모드용
        float destination = Mathf.Clamp((bundle.stageIndex / 3.0f), 0, 1);     // 최초는 스토리 모드용

        backLine.fillAmount = current;

        yield return new WaitForSeconds(1);

        // 플로우 위치 조정 
        int currentStage = bundle.stageIndex;
        hiddenPanel.gameObject.SetActive(false);

        Singleton<Fader>.Instance.FadeIn();

        if (bundle.value.storyLevel < 15) // 최초는 스토리 모드용
        {
            for (int i = 0; i < flowPanels.Length; i++)
            {
                // Stages are read by panel index, so bundle.value.stages needs at least as many
                // entries as flowPanels. Panels below currentStage get their cleared look.
                Stage stageInfo = bundle.value.stages[i];
                bool isClear = i < currentStage;
                Sprite memberSprite = GetMemberSprite(stageInfo.category, false);
                Sprite memberClearSprite = GetMemberSprite(stageInfo.category, true);

                flowPanels[i].Setup(memberSprite, memberClearSprite, isClear);
            }

            nextText.text = "NEXT STAGE";

            // 오브젝트 처리
            if (currentStage > 0)
            {
                // Every reached stage except the latest is shown as defeated. The latest only has
                // its blind removed here, so its clear effect can play below.
                for (int i = 0; i < currentStage - 1; i++)
                    flowPanels[i].Defeat();

                // 블라인드 처리
                flowPanels[currentStage - 1].SwitchBlind(false);

            }

            // 실질적인 연출 처리
            if (currentStage > 0)
            {
                yield return new WaitForSeconds(1);

                flowPanels[currentStage - 1].OnClear();

                wakgoodVoice.Play();

                yield return new WaitForSeconds(1);

                Stage stage = bundle.value.stages[currentStage - 1];
                // The voice key is the member's key followed by "09".
                memberVoice.clip = BundlePackage.resourceBundle.GetVoice($"{MemberConvert.ToKey(stage.category)}09");
                memberVoice.Play();


                yield return new WaitForSeconds(1.2f);

                // This reads BundlePackage.storyBundle rather than the serialized bundle. From
                // stage 12 on, the line is not advanced and only a 0.3 s pause follows.
                if (BundlePackage.storyBundle.stageIndex < 12)
                {
                    while (true)
                    {
                        // At 0.3 per second, the one-third step from 0.333 to 0.667 takes about
                        // 1.1 s.
                        current = Mathf.MoveTowards(current, destination, 0.3f * Time.deltaTime);
                        backLine.fillAmount = current;

                        if (current >= destination)
                            break;

                        yield return null;
                    }
                }
                else
                {
                    yield return new WaitForSeconds(0.3f);
                }
            }

            else
            {
                yield return new WaitForSeconds(1);
            }

            // 최종 보스 나오면 다음 보스 연출 처리 안해줌
            if (currentStage < flowPanels.Length)
                flowPanels[currentStage].OnStart();


            yield return new WaitForSeconds(1.5f);

            bool isEndFade = false;

            Singleton<Fader>.Instance.FadeOut(() =>
            {
                isEndFade = true;
            });

            while (!isEndFade)
                yield return null;

        }
        else // 최초는 맵개괄 X 한 번 봐주기
        {
            // The normal panels and the line are hidden, and the hidden panel is set up with no
            // sprites.
            for (int i = 0; i < flowPanels.Length; i++)
            {
                flowPanels[i].gameObject.SetActive(false);
            }

            hiddenPanel.gameObject.SetActive(true);
            backLine.gameObject.SetActive(false);

            hiddenPanel.Setup(null, null, false);

            nextText.text = "NEXT STAGE?";

            yield return new WaitForSeconds(1.5f);

            hiddenPanel.OnStart();

            yield return new WaitForSeconds(1.5f);

            bool isEndFade = false;

            Singleton<Fader>.Instance.FadeOut(() =>
            {
                isEndFade = true;
            });

            while (!isEndFade)
                yield return null;
        }
    }

    /// <summary>
    /// Looks up a sprite whose name is "f", the member key, then "02" for cleared or "01"
    /// otherwise, by linear search. Returns null when no sprite matches.
    /// </summary>
    private Sprite GetMemberSprite(STORY_CATEGORY member, bool isClear)
    {
        string key = "f" + MemberConvert.ToKey(member) + (isClear ? "02" : "01");

        for (int i = 0; i < memberSprites.Length; i++)
        {
            if (memberSprites[i].name == key)
                return memberSprites[i];
        }

        return null;
    }
}
