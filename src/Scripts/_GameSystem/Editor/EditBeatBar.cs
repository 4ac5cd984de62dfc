/*
 * Editor beat bar that shows as many snap lines as the user's beat snap setting, makes the last of
 * them bright, and labels every bar start. It hands each line a callback that finds the key column
 * under the mouse.
 */
using UnityEngine;

using TMPro;

public class EditBeatBar : BeatBar
{
    [SerializeField] private EditBeatBarLine[] barLines;
    [SerializeField] private RectTransform[] verticalLines;

    [SerializeField] private TMP_Text barCountText;
    
    public override void Init()
    {
        base.Init();
        for(int i = 0; i < barLines.Length; ++i)
            barLines[i].Init(GetVerticalData);

        UpdateKey();
    }

    public override void UpdateBeat()
    {
        int max = User.Instance.BeatSnap;
        // True on every beatMeter-th beat index, meaning the start of a bar.
        bool isFirstDrum = index % Music.Instance.beatMeter == 0;
        for(int i = 0; i < barLines.Length; ++i)
        {
            bool isFirst = i == max - 1;

            barLines[i].gameObject.SetActive(i < max);
            barLines[i].UpdateSnapColor(isFirst);
            barLines[i].UpdateSnapScale(isFirst && isFirstDrum);
        }

        if(isFirstDrum)
        {
            // Shows the bar number. Example: index 8 with a meter of 4 shows "2".
            barCountText.text = (index == 0 ? 0 : (float)index / Music.Instance.beatMeter).ToString();
            barCountText.gameObject.SetActive(true);
        }
        else
            barCountText.gameObject.SetActive(false);
    }

    public override void UpdateKey()
    {
        int keyCount = Music.Instance.keyCount;
        for(int i = 0; i < verticalLines.Length; ++i)
        {
            verticalLines[i].gameObject.SetActive(i < keyCount);
        }
    }

    /// <summary>
    /// Reused buffer, so that corner lookups do not allocate each time.
    /// </summary>
    private Vector3[] corners = new Vector3[4];

    /// <summary>
    /// Returns the index of the column whose bottom-left to bottom-right x range holds the mouse,
    /// and that column's x. If no column matches, index ends at verticalLines.Length and positionX
    /// stays 0.
    /// </summary>
    private void GetVerticalData(out int index, out float positionX)
    {
        var currentMousePosition = Input.mousePosition;
        index = 0;
        positionX = 0f;
        foreach(var line in verticalLines)
        {
            line.GetWorldCorners(corners);

            if(corners[0].x <= currentMousePosition.x && currentMousePosition.x <= corners[3].x)
            {
                positionX = line.position.x;
                break;
            }

            ++index;
        }
    }
}
