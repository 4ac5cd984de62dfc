/*
 * A pooled grid cell that caches its RectTransform in Init and, on UpdateBeat, shows its bar line
 * only when index is a multiple of Music.Instance.beatMeter.
 */
using UnityEngine;

public class BeatBar : MonoBehaviour
{
    [System.NonSerialized] public RectTransform rect;
    [System.NonSerialized] public int index;

    [SerializeField] private BeatBarLine barLine;

    public virtual void Init()
    {
        rect = GetComponent<RectTransform>();
    }

    public virtual void UpdateBeat()
    {
        bool isActive = index % Music.Instance.beatMeter == 0;
        barLine.gameObject.SetActive(isActive);
    }

    public virtual void UpdateKey()
    {
    }
}
