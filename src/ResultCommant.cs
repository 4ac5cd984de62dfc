/*
 * Shows the result-screen commentary for a rank. Show stores the rank, plays the panel animation,
 * and picks a sprite and voice clip from the rank's enum value. PlayCommant later reveals the
 * animated text with a fixed line per rank. PlayCommant reads the rank that Show stored, so Show
 * must run first.
 */
using UnityEngine;
using UnityEngine.UI;

public class ResultCommant : MonoBehaviour
{
    [SerializeField]
    private GameObject panel;
    [SerializeField]
    private Animation anim;

    [Header("Angel")]
    [SerializeField]
    private Sprite[] angelSprites;
    [SerializeField]
    private Image angleImage;
    [SerializeField]
    private AudioSource voiceAudio;

    [Header("Commant")]
    [SerializeField]
    private TextAnimation textAnim;

    RANK rank;

    void Start()
    {
        panel.SetActive(false);
        textAnim.gameObject.SetActive(false);
    }

    public void Show(RANK rank)
    {
        this.rank = rank;
        panel.SetActive(true);
        anim.Play();

        int rankIndex = (int)rank;
        // Two ranks share each sprite: values 0 and 1 use sprite 0, values 2 and 3 use sprite 1.
        angleImage.sprite = angelSprites[rankIndex / 2];
        // The voice name is "a0" followed by the rank value plus one; for example, value 2 loads
        // "a03".
        voiceAudio.clip = BundlePackage.resourceBundle.GetVoice("a0" + (rankIndex + 1));
        voiceAudio.Play();
    }

    public void PlayCommant()
    {
        textAnim.gameObject.SetActive(true);

        string missionText = string.Empty;
        // A rank with no case below leaves the text empty.
        switch (rank)
        {
            case RANK.Noob:
                missionText = "처음부터 차근차근\n다시 시작해보도록 하죠~";
                break;

            case RANK.Chicken:
                missionText = "더 연습하시면\n좋은 결과가 나올겁니다~";
                break;

            case RANK.Pro:
                missionText = "나쁘지 않게 잘하셨습니다!";
                break;

            case RANK.Bob:
                missionText = "오 잘 하시는데요?? 킹아킹아~!!";
                break;

            case RANK.Hacker:
                missionText = "이게 해커의 실력이죠!!";
                break;

            case RANK.Kagae:
                missionText = "대박~~ 진짜 레게노네요!!\n축하드립니다!";
                break;
        }

        textAnim.PlayText(missionText);
    }
}
