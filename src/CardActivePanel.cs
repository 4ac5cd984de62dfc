/*
 * Shows an activated card's sprite and name for two seconds of unpaused game time, and exposes
 * isActive while it is shown.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 게임 중 발동한 카드를 잠시 보여주는 패널
/// </summary>
public class CardActivePanel : MonoBehaviour
{
    private const float SHOW_TIME = 2f;

    [SerializeField] private Image cardImage;
    [SerializeField] private TMP_Text nameText;

    public bool isActive { get; private set; }

    public void Active(HaveCard card)
    {
        isActive = true;

        cardImage.sprite = BundlePackage.resourceBundle.GetCardSprite(card.id);
        nameText.text = card.name;

        gameObject.SetActive(true);
        StartCoroutine(IEActive());
    }

    private IEnumerator IEActive()
    {
        var time = SHOW_TIME;
        while (time > 0f)
        {
            // The timer only runs while the game is not paused, so a pause lengthens the display
            // by the time spent paused.
            if (!Generator.isPauseGame)
                time -= Time.deltaTime;

            yield return null;
        }

        isActive = false;
        gameObject.SetActive(false);
    }
}
