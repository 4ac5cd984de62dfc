/*
 * Shows exactly one of two objects: enable when on, disable when off.
 */
using UnityEngine;

public class StageToggle : MonoBehaviour
{
    [SerializeField] private GameObject disable = null;
    [SerializeField] private GameObject enable = null;

    public void SwitchToggle(bool isOn)
    {
        disable.SetActive(!isOn);
        enable.SetActive(isOn);
    }
}
