/*
 * Key settings window for the four Key4 bindings. Enabling it hides the popup and refreshes the
 * labels. OnChangeKey runs a coroutine that locks menu updates, shows a popup and waits for the
 * next key press to bind to the chosen slot.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class OptionKeyManager : MenuWindow
{
    [Header("Key Setting")]
    [SerializeField] private Animation popupAnim;
    [SerializeField] private OptionKey[] keys;

    protected override void OnEnable()
    {
        base.OnEnable();

        popupAnim.gameObject.SetActive(false);
        UpdateKeyImage();
    }

    private void UpdateKeyImage()
    {
        // Reads exactly four bindings, so keys needs at least four entries.
        for (int i = 0; i < 4; i++)
            keys[i].UpdateKey(Setting.Instance.GetKey(KEY.Key4, i, true));
    }

    public void OnChangeKey(int keyIndex)
    {
        StartCoroutine(IEChangeKey(keyIndex));
    }

    private IEnumerator IEChangeKey(int keyIndex)
    {
        // Locks menu updates while waiting, so arrow and confirm presses are not taken as
        // navigation.
        isLockUpdate = true;

        popupAnim.gameObject.SetActive(true);
        popupAnim.Play("PopupSideOpen");

        var keyCodes = (KeyCode[])System.Enum.GetValues(typeof(KeyCode));
        var selectKey = KeyCode.None;
        yield return new WaitForEndOfFrame();

        while (selectKey == KeyCode.None)
        {
            // Return is ignored, so it can never be bound.
            if (Input.anyKeyDown && !Input.GetKeyDown(KeyCode.Return))
            {
                // Takes the first pressed key in KeyCode enum order.
                foreach (var key in keyCodes)
                {
                    if (Input.GetKeyDown(key))
                    {
                        selectKey = key;
                        break;
                    }
                }
            }

            yield return null;
        }

        // Escape cancels without changing the binding.
        if (selectKey != KeyCode.Escape)
        {
            Setting.Instance.SetKey(KEY.Key4, keyIndex, selectKey, true);
            UpdateKeyImage();
        }

        popupAnim.Play("PopupSideClose");

        isLockUpdate = false;
    }
}
