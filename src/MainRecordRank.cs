/*
 * Shows the best rank of a record, or an empty marker when there is no rank. The rank indexes the
 * sprite array by its enum value; Mark uses the Kagae sprite, and Kagae always shows the
 * full-combo badge.
 */
using UnityEngine;
using UnityEngine.UI;

public class MainRecordRank : MonoBehaviour
{
    [SerializeField] private Image emptyImage = null;

    [SerializeField] private Image rankImage = null;

    [SerializeField] private Image fullComboImage = null;

    [SerializeField] private Sprite[] rankSprites = null;

    private void Awake()
    {
        Clear();
    }

    public void SetupRank(RANK rank, bool isFullCombo)
    {
        if (rank == RANK.None)
        {
            Clear();
            return;
        }

        emptyImage.enabled = false;
        rankImage.enabled = true;

        rankImage.sprite = rankSprites[(int)(rank == RANK.Mark ? RANK.Kagae : rank)];
        fullComboImage.enabled = isFullCombo || (rank == RANK.Kagae);
    }

    private void Clear()
    {
        emptyImage.enabled = true; // Empty 표시.
        rankImage.enabled = false; // 랭크 이미지 표시 X.
        fullComboImage.enabled = false; // FC 이미지 표시 X.
    }
}
