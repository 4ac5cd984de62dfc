/*
 * Equip card window. Each time it opens, it fills the list cards from resourceBundle by index,
 * refreshes the equipped slots, selection marks and mode toggles, plays its open animation and
 * sound, and registers with Windows. Picking a card shows it in showCard. Equipping toggles the
 * card in the closet, with a limit of three, and mode submits switch apply modes; both then re-run
 * UpdateEquip. Closing saves the closet and plays the close animation, and OnEndClose deactivates
 * the object.
 */
using UnityEngine;
[RequireComponent(typeof(Animation))]
public class EquipManager : MenuWindow
{
    [SerializeField]
    private EquipCardObject showCard;
    [SerializeField]
    private EquipCardObject[] equipCards;
    [SerializeField]
    private EquipCardObject[] listCards;
    [SerializeField]
    private EquipModeButton[] modeButtons;
    private Animation anim;
    protected void Start()
    {
        // Gives the MenuWindow base the Space key as its athorCloseKeys.
        athorCloseKeys = new KeyCode[] { KeyCode.Space };
    }
    protected override void OnEnable()
    {
        base.OnEnable();
        if (anim == null)
        {
            anim = GetComponent<Animation>();
        }
        for (int i = 0; i < listCards.Length; i++)
        {
            listCards[i].Setup(BundlePackage.resourceBundle.GetEquipCard(i));
        }
        inputDelayTime = 0.2f;
        UpdateEquip();
        anim.Play("OpenEquip");
        AudioManager.Instance.PlaySe(AudioManager.SE.OpenDoor, false);
        Windows.OpenWindow(gameObject);
    }

    protected void OnDisable()
    {
        isLockUpdate = false;
        Windows.CloseWindow(gameObject);
    }
    protected void Update()
    {
        if(!StoryTutorial.isShowTutorial)
        {
            base.Update();
        }
    }

    public void OnOpenEquip()
    {
        gameObject.SetActive(true);
    }
    public void OnCloseEquip()
    {
        // Blocks input while the close animation plays, until OnDisable clears the lock.
        isLockUpdate = true;
        BundlePackage.closet.Save();
        anim.Play("CloseEquip");
        AudioManager.Instance.PlaySe(AudioManager.SE.CloseDoor, false);
    }
    private void OnEndClose()
    {
        gameObject.SetActive(false);
    }

    private void UpdateEquip()
    {
        // Slots beyond the number of equipped cards show a question card. For example, with two
        // cards equipped and three slots, slot 2 calls Question.
        for (int i = 0; i < equipCards.Length; i++)
        {
            if (BundlePackage.closet.equipCard.Count > i)
            {
                // Equipped cards are looked up by their id, while list cards are looked up by
                // position.
                equipCards[i].Setup(BundlePackage.resourceBundle.GeEquiptCard(BundlePackage.closet.equipCard[i].id));
            }
            else
            {
                equipCards[i].Question();
            }
        }
        for (int i = 0; i < listCards.Length; i++)
        {
            listCards[i].SwitchSelected(BundlePackage.closet.IsEquipCard(BundlePackage.resourceBundle.GetEquipCard(i)));
        }
        for (int i = 0; i < modeButtons.Length; i++)
        {
            // Each button index is cast to MODE, so the button order must follow the enum.
            modeButtons[i].SwitchSelected(BundlePackage.closet.IsApplyMode((MODE)i));
        }
    }

    public void OnSelectedCard(int index)
    {
        showCard.Setup(BundlePackage.resourceBundle.GetEquipCard(index));
    }
    public void OnEquipCard(int index)
    {
        var card = BundlePackage.resourceBundle.GetEquipCard(index);
        if (!BundlePackage.closet.IsEquipCard(card))
        {
            // The limit of three is checked only when adding; un-equipping is always allowed.
            if(BundlePackage.closet.equipCard.Count >= 3)
            {
                SystemPopup.Instance.Show("최대 3장까지만 선택할 수 있습니다.");
                return;
            }
            BundlePackage.closet.EquipCard(card);
        }
        else
        {
            BundlePackage.closet.UnEquipCard(card);
        }
        UpdateEquip();
    }

    public void OnSubmitMode(int index)
    {
        BundlePackage.closet.SwitchApplyMode(index);
        UpdateEquip();
    }


}
