/*
 * After the base Awake, waits for the end of the first frame. It then moves each effect to the
 * world point under its matching UI pivot, with z set to 0.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class StoryGearBox : GearBox
{
    [SerializeField] private RectTransform[] effectPivot = null;
    [SerializeField] private Transform[] effects = null;

    protected void Awake()
    {
        base.Awake();

        StartCoroutine(IESetupPosition());
    }

    private IEnumerator IESetupPosition()
    {
        yield return new WaitForEndOfFrame();
        var cam = Camera.main;

        // Entries are paired by index, so effects needs at least as many entries as effectPivot.
        for (int i = 0; i < effectPivot.Length; i++)
        {
            var pos = cam.ScreenToWorldPoint(effectPivot[i].position);
            pos.z = 0;
            effects[i].position = pos;
        }
    }
}
