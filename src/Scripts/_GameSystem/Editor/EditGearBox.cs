/*
 * Gear box variant whose BGA setup step is overridden to do nothing.
 */
using UnityEngine;


public class EditGearBox : GearBox
{    
    protected override void OnSetupBGA()
    {
    }
}
