/*
 * Gives other components the EditBeatBarLine that is set on this object.
 */
using UnityEngine;
using UnityEngine.UI;

public class BeatBarLineHandler : MonoBehaviour
{
    [SerializeField] private EditBeatBarLine editBeatLine;

    public EditBeatBarLine GetEditNoteLine()
    {
        return editBeatLine;
    }
}
