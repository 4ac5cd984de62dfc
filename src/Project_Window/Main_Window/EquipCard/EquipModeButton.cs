/*
 * UI button whose SwitchSelected sets its Toggle, which EquipManager uses to show whether a mode
 * is applied.
 */
using UnityEngine;
using UnityEngine.UI;

public class EquipModeButton : UIButton
{
    [SerializeField]
    private Toggle modeToggle;
    public void SwitchSelected(bool isOn)
    {
        modeToggle.isOn = isOn;
    }
}
