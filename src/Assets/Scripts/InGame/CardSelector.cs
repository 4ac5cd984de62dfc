/*
 * Runs the reward scene. It rolls cards from the resource bundle, lets the player move between
 * them with the arrow keys and pick one with Return, and applies each pick to the story save. The
 * Start coroutine loops one frame at a time until pickCount picks are made, rolling the cards
 * again between picks. It then saves the story, closes the window, invokes onEndSelect once and
 * unloads the scene.
 */
using System;
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// 스테이지 클리어 후 보상 카드를 고르는 씬(SelectCard)의 관리 클래스
/// </summary>
public class CardSelector : MonoBehaviour
{
    /// <summary>
    /// Invoked once after all picks are saved, then cleared so that a later visit does not run the
    /// same callback again.
    /// </summary>
    public static Action onEndSelect;
    /// <summary>
    /// Read once when Start begins, so changing it during a selection does not change the running
    /// loop.
    /// </summary>
    public static int pickCount = 1;

    [SerializeField] private EquipCardObject[] cards;

    /// <summary>
    /// Matched by index with cards, so GetCardGacha must return at least as many entries as there
    /// are card slots.
    /// </summary>
    private Card[] gachaCards;
    private int index;

    private StorySaveData save => BundlePackage.storyBundle.value;

    private IEnumerator Start()
    {
        Windows.OpenWindow(gameObject);
        SetupCards();

        // Keys pressed in the first half second after the cards appear are not read.
        yield return new WaitForSeconds(0.5f);

        var count = pickCount;
        while (count > 0)
        {
            if (Input.GetKeyDown(KeyCode.LeftArrow))
                SelectCard(index - 1);
            else if (Input.GetKeyDown(KeyCode.RightArrow))
                SelectCard(index + 1);
            else if (Input.GetKeyDown(KeyCode.Return))
            {
                AudioManager.Instance.PlaySe(AudioManager.SE.ConfirmButton, false);

                // 고멤무스메는 카드 목록을 다시 뽑음
                if (gachaCards[index].id != CARD.Gomem)
                {
                    // Any card other than Gomem is applied and counts as a pick; Gomem only leads
                    // to a new roll.
                    PickCard(gachaCards[index]);
                    count--;
                }

                // After the last pick the cards are not rolled again, so the loop ends with the
                // final choice still shown.
                if (count > 0)
                    SetupCards();
            }

            yield return null;
        }

        BundlePackage.storyBundle.SaveStory();
        Windows.CloseWindow(gameObject);

        onEndSelect?.Invoke();
        onEndSelect = null;

        SceneManager.UnloadSceneAsync("SelectCard");
    }

    private void SetupCards()
    {
        gachaCards = BundlePackage.resourceBundle.GetCardGacha();
        for (int i = 0; i < cards.Length; i++)
            cards[i].Setup(gachaCards[i]);

        SelectCard(0);
    }

    private void SelectCard(int index)
    {
        // Because of the clamp, Left on the first card or Right on the last card leaves the index
        // unchanged, and no focus sound plays.
        index = Mathf.Clamp(index, 0, cards.Length - 1);
        if (this.index != index)
            AudioManager.Instance.PlaySe(AudioManager.SE.Focus, false);

        this.index = index;
        for (int i = 0; i < cards.Length; i++)
            cards[i].SwitchSelected(i == index);
    }

    private void PickCard(Card card)
    {
        switch (card.id)
        {
            case CARD.Water:
                // Heals half of maxHp, rounded, capped at maxHp: with maxHp 15 and hp 10,
                // RoundToInt(7.5) is 8, 10 + 8 = 18, and the clamp gives 15.
                save.hp = Mathf.Clamp(save.hp + Mathf.RoundToInt(save.maxHp * 0.5f), 0, save.maxHp);
                break;

            case CARD.Subscribe:
                save.life += card.Value;
                break;

            case CARD.Thief:
                // Levels up one random owned card that is not at max level; if every owned card is
                // maxed, nothing happens.
                var levelCards = save.haveCards.Where(c => !c.isMaxLevel).ToArray();
                if (levelCards.Length > 0)
                    LevelUp(levelCards[UnityEngine.Random.Range(0, levelCards.Length)]);
                break;

            case CARD.Drops:
                // LevelUp skips cards that are already at max level, so only the rest rise by one.
                foreach (var haveCard in save.haveCards)
                    LevelUp(haveCard);
                break;

            // Picking Pop changes nothing in the save.
            case CARD.Pop:
                break;

            // 나머지는 소지 카드로 추가하거나 레벨을 올림
            default:
                var have = BundlePackage.storyBundle.GetHaveCard(card.id);
                if (have == null)
                {
                    // A newly owned card is passed with 0 as its before level, so a new Bmw adds
                    // the whole bonus for its current level.
                    have = new HaveCard(card);
                    save.haveCards.Add(have);
                    OnChangeLevel(have, 0);
                }
                else
                {
                    LevelUp(have);
                }
                break;
        }
    }

    private void LevelUp(HaveCard haveCard)
    {
        if (haveCard.isMaxLevel)
            return;

        haveCard.level++;
        // Passes the old level so that OnChangeLevel adds only the difference between the two
        // levels.
        OnChangeLevel(haveCard, haveCard.level - 1);
    }

    // 페리도트그린은 오른 레벨만큼 최대 체력을 올림
    private void OnChangeLevel(HaveCard haveCard, int beforeLevel)
    {
        if (haveCard.id != CARD.Bmw)
            return;

        // A before level of 0 means no earlier bonus. If Bmw's value were 2 at level 1 and 5 at
        // level 2, going from 1 to 2 would add 5 - 2 = 3.
        var before = beforeLevel > 0 ? BundlePackage.resourceBundle.GetCard(CARD.Bmw, beforeLevel).Value : 0;
        var plusHp = BundlePackage.resourceBundle.GetCard(CARD.Bmw, haveCard.level).Value - before;

        save.maxHp += plusHp;
        // hp rises by the same amount as maxHp and is not clamped here.
        save.hp += plusHp;
    }
}
