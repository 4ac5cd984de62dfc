/*
 * Runs a credits window. When enabled, it subscribes OnTalk to every Developer's onSelected event,
 * clears the record of names already viewed and fades the canvas in; OnDisable removes the same
 * handlers. OnTalk looks up a fixed message for the selected name, shows the name and types the
 * message out through textAnim, keeping the next icon hidden until the text finishes. It then
 * records the name, and once the number of distinct names viewed during one opening reaches the
 * number of developers, the HelpMe achievement is checked.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using System;

public class DevelopWindow : MenuWindow
{
    [SerializeField]
    private CanvasGroup canvasGroup;
    [SerializeField]
    private TMP_Text nameText;
    [SerializeField]
    private TextAnimation textAnim;
    [SerializeField]
    private GameObject nextIcon;
    [SerializeField]
    private Developer[] developers;

    /// <summary>
    /// Distinct names selected since the window was last enabled; only its count matters for the
    /// achievement.
    /// </summary>
    private List<string> showDeveloperList;

    protected override void OnEnable()
    {
        // Handlers added here are removed in OnDisable, so repeated openings leave one
        // subscription per developer instead of stacking duplicates.
        for (int i = 0; i < developers.Length; i++)
        {
            developers[i].onSelected += OnTalk;
        }

        // The field is not serialized, so it is null on the first enable and is created once here.
        if (showDeveloperList == null)
        { 
            showDeveloperList = new List<string>();
        }
        // Cleared on every enable, so all developers must be viewed within a single opening of the
        // window to reach the achievement.
        showDeveloperList.Clear();
        StartCoroutine(IEFadeIn());
        base.OnEnable();
    }

    protected void OnDisable()
    {
        for (int i = 0; i < developers.Length; i++)
        {
            developers[i].onSelected -= OnTalk;
        }
    }

    /// <summary>
    /// Keeps the canvas invisible for 0.1 s, then uses the elapsed seconds directly as alpha, so
    /// the fade is linear and lasts about one second; at 0.5 s the alpha is 0.5.
    /// </summary>
    IEnumerator IEFadeIn()
    {
        float time = 0;
        canvasGroup.alpha = 0;
        yield return new WaitForSeconds(0.1f);

        while (true)
        {
            time += Time.deltaTime;
            canvasGroup.alpha = time;

            if (time >= 1)
            {
                break;
            }
            yield return null;
        }
        // Elapsed time usually overshoots 1 on the last frame, for example reaching 1.016, so
        // alpha is set to exactly 1.
        canvasGroup.alpha = 1;

    }

    /// <summary>
    /// The name must match a case exactly. An unmatched name leaves the text empty, but the name is
    /// still shown, an empty animation still runs and the name still counts toward the achievement.
    /// </summary>
    public void OnTalk(string name)
    {
        string text = string.Empty;
        switch (name)
        {
            case "팀원01":
                text = "3개월이 어떻게 지나갔는지 모르겠습니다. 혼자 만들 생각이었는데 그랬다면 완성은\n" +
                    "꿈도 못 꿨을 겁니다. 팀원들 모두 고생했죠... 이 살벌한 일정을 끝까지 함께 해줘서 정말 감사합니다.";
                break;
            case "팀원02":
                text = "많은 공부가 되었습니다. 미흡한 부분이 많더라도 어여삐 봐주세요.\n(원래 짭치였는데 똥강아지로 바뀐건 안비밀)";
                break;
            case "팀원03":
                text = "마감까지 시간이 촉박해 걱정이 많았지만 무사히 그림 다 그릴 수 있어서 정말 다행이고 감사했습니다. " +
                            "팀원 모두 열심히 준비했습니다. 즐겁게 플레이해주세요!";
                break;
            case "팀원04":
                text = "팀에 늦게 들어가 시간이 촉박했지만 열심히 제작했습니다!\n" +
                        "저희 모두가 열심히 준비하고 제작했으니 즐겁게 플레이 해주세요~!";
                break;
            case "팀원05":
                text = "모두들 열심히 제작했습니다. 재밌게 즐겨주세요.";
                break;
            case "팀원06":
                text = "왁타버스 노래들로 리듬게임하면 재밌겠다고 생각만 했었는데 제작에 참여할 수 있어서 너무 킹아였습니다!" +
                        " 게임 재밌게 플레이해주세요~!";
                break;
            case "팀원07":
                text = "시청만하다가 처음 참여하는 연공전에 뒷늦게 팀에 참가해서 한 달도 안 되는 시간 동안\n" +
                        "믿고 맡겨주신 팀장님과 팀원분들 정말 감사합니다~!!\n" +
                        "너무 재밌었습니다!! 재밌게 플레이해주세요!!";
                break;
            case "팀원08":
                text = "밤새워 가며 채보를 만들었는데, 노력한 만큼 결과물도 좋게 나와 행복합니다…!\n" +
                        "모두 열심히 제작한 게임이니 즐겁게 플레이하며 얼마 안 남은 22년 잘 보내세요~\n" +
                        "킹애~!";
                break;
            case "팀원09":
                text = "너무 잘 만든 게임에 발만 담갔습니다. 평소에도 왁타버스 노래로 리듬 게임에서 플레이하고 싶었는데" +
                        " 꿈이 이루어져서 너무 좋았습니다. 왁제이맥스 재미있게 플레이 부탁드립니다!";
                break;
            case "팀원10":
                text = "처음으로 연공전에 참가하게 되었습니다! 현생 때문에 많은 걸 하지는 못하고 살짝\n숟가락만 얹었습니다만 이런 좋은 퀄리티의 게임에 참여할 수 있어서 영광이었습니다.\n다들 재밌게 플레이해주세요 감사합니다~!!";
                break;
            case "팀원11":
                text = "하고 싶어서 들어갔고 열심히 만들다보니 의도치 않게 채보든 BGM이든 공장 가동이\n되어버렸습니다. 아무튼 플레이해주신 모든 분께 감사 인사드립니다.";
                break;
            case "팀원12":
                text = "이렇게 퀄리티 높은 팀에 합류하게 되어서 영광이었습니다. 저는 원키 리듬 게임 유저라 이런 노트형 리듬 게임은 그리 잘하지는 못해서 제 채보가 어떨지 모르겠네요.\n여튼 저튼 재미있게 플레이 해주시고 많은 관심 부탁드립니다!!";
                break;
            case "팀원13":
                text = "평소에 리듬 게임을 좋아하던 사람으로서, 재밌는 프로젝트에 참여하게 돼 너무 행복합니다!! 열심히 채보 찍는 그 과정이 너무 재밌어서 더 하고 싶어요~~ " +
                    "연말이니 가수01 님의\n저스트 포유 많은 관심 부탁드리며 재밌게 플레이해주셨으면 좋겠습니다.";
                break;
            case "팀원14":
                text = "첫 팀 참가입니다! 노트 제작자로 참가했어요! 첫 작업이 제 인생의 대부분을 함께한 리듬 게임이라 너무 좋았어요!" +
                    " 팀원분들 모두 열심히 만들어주셨습니다!\n재밌게 즐겨주세요!!!";
                break;
            case "팀원15":
                text = "리듬 게임과 왁타버스의 오랜 팬으로 멋진 프로젝트에 합류할 수 있어 영광입니다!\n" +
                    "더 업데이트할 노래가 없을 때까지 가즈아~";
                break;
            case "팀원16":
                text = "연공전 참여는 아니지만 추가로 영상 담당을 하게 되었습니다.\n" +
                    "뒤늦게나마 참가 할 수 있어서 팀원분들께 감사드립니다.\n" +
                    "열심히 깨부하고 전곡 추가 할 때까지 달려보겠습니다!";
                break;
            case "팀원17":
                text = "연공전 이후에 합류하게 되었습니다!\n" +
                    "수록곡이 더욱 풍부해질 때까지 힘쓰겠습니다!\n" +
                    "다들 재밌게 플레이 해주세요! 킹애~~";
                break;
            case "팀원18":
                text = "재밌게 플레이한 게임이라 조금이나마 돕고 싶은 마음에 뒤늦게 합류하게 되었습니다!"+
                    "\n멋진 팀원분들과 함께할 수 있어 너무나도 큰 영광이었습니다."+
                    "\n수록곡 추가를 위해 열심히 갈려나갈테니 재밌게 즐겨주세요! 킹아~";
                break;
            case "팀원19":
                text = "연공전 이후 추가인력으로 투입된 팀원19 입니다.\n"+
									 "배포 직후부터 재밌게 플레이 해왔는데 인력으로 참여할 수 있어 큰 영광이였습니다."+
									 "\n앞으로도 손 닿는곳까지 힘낼테니 여러분도 즐겨주셨으면 좋겠습니다! 킹아~";
                break;
            case "팀원20":
                text = "잘 만들어진 게임에 숟가락 살짝 얹고 갑니다.\n"+
                        "리듬게임을 좋아하는 한 유저 입장에서 게임에 뭔가 기여했다는 기분이 들어 좋네요.\n^^7";
                break;
            case "팀원21":
                text = "테스터로 왁제이맥스 플레이하며 지금까지 플레이만 하다가\n" +
                        "이번에 노트 제작자로 추가 투입된 팀원21입니다!\n" +
                        "리듬게임 경력을 살려서 맛있는 채보만 만들겠습니다!";
                break;
            case "팀원22":
                text = "방송도 조용히 보고 연공전때부터 재밌게 하던 팬게임이였는데\n" +
                        "이번에 처음으로 팀 프로젝트에 참가하게 되어 매우 신기하고 영광입니다.\n" +
                        "재밌는 채보 만들어보겠습니다! 화이팅!";
                break;
        }

        nameText.text = name;
        // The next icon stays hidden while the text types out and reappears only from the
        // completion callback.
        nextIcon.SetActive(false);
        textAnim.PlayText(text, () =>
        {
            nextIcon.SetActive(true);
        });

        if (!showDeveloperList.Contains(name))
        {
            showDeveloperList.Add(name);
            // Checked only when a new name is added; with 22 developers, the achievement is
            // checked on the 22nd distinct name.
            if (showDeveloperList.Count >= developers.Length)
            {
                BundlePackage.archivement.OnCheck(ARCHIVEMENT.HelpMe, true);
            }
        }

    }
}
