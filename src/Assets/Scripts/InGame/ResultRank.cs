/*
 * Plays the rank cut-in: Show picks the rank's sprites and label, makes the group visible and
 * starts the default animation. OnEndAppear then switches to the looping clip and, for the Kagae
 * rank only, turns on an extra effect.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary> // 컷인시 랭크 연출 </summary>
public class ResultRank : MonoBehaviour
{
    [SerializeField] private Animation anim = null;

    [SerializeField] private Animation kageEffectAnim = null;

    [SerializeField] private CanvasGroup group = null;

    [SerializeField] private Image rankUpImage = null;
    [SerializeField] private Image rankDownImage = null;
    [SerializeField] private TMP_Text rankText = default;

    [SerializeField] private RankImage[] rankImages = null;

    /// <summary>
    /// This holds the value from the last Show call, so OnEndAppear depends on Show having run
    /// first.
    /// </summary>
    private RANK rank;

    private void Start()
    {
        group.alpha = 0;
        kageEffectAnim.gameObject.SetActive(false);
    }

    public void Show(RANK rank)
    {
        this.rank = rank;
        // Lookup is by (int)rank, so rankImages must be ordered like the RANK values. The rank
        // field inside RankImage is not used for the lookup.
        rankUpImage.sprite = rankImages[(int)rank].upSprite;
        rankDownImage.sprite = rankImages[(int)rank].downSprite;
        rankText.text = rankKorea[(int)rank];

        group.alpha = 1;
        anim.Play();
    }

    /// <summary> 연출 끝나고 실행됨 </summary>
    public void OnEndAppear()
    {
        anim.Play("Rank_Loop");

        if (rank == RANK.Kagae)
        {
            kageEffectAnim.gameObject.SetActive(true);
            kageEffectAnim.Play();
        }
    }

    [System.Serializable]
    private struct RankImage
    {
        public RANK rank;
        public Sprite downSprite;
        public Sprite upSprite;
    }

    /// <summary>
    /// Display labels indexed by (int)rank, so there are six entries and the rank values must stay
    /// below 6.
    /// </summary>
    private readonly string[] rankKorea = { "눕", "계륵", "프로", "국밥", "해커", "리카게" };
}
