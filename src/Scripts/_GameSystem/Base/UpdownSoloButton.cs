/*
 * A generic vertical list control that the up and down arrows move through. Init clears old panels
 * under panelRect, creates one prefab copy per item from GetDatas, fills them through
 * OnUpdatePanels and selects the first. An arrow press moves the selection by one and then calls
 * OnMovedContent. That method re-highlights the selection and scrolls panelRect by whole rows when
 * the selected panel leaves myRect. It also refreshes the two UpdateSlider hooks, which subclasses
 * override to show scroll hints, and plays a sound. Init must run before any arrow press or
 * OnUpdatePanels, since they all index into panels.
 */
using UnityEngine;
using UnityEngine.UI;

using System.Linq;

public abstract class UpdownSoloButton<TPanel, TData> : UIButton
    where TPanel : MonoBehaviour, ISoloButtons<TData>
    where TData : class
{
    [SerializeField] private TPanel prefab;

    [Header("Rect")]
    [SerializeField] private RectTransform myRect = null;
    [SerializeField] private RectTransform panelRect = null;
    [SerializeField] private VerticalLayoutGroup panelGroup;

    /// <summary>
    /// The selected panel; only this class can change it, and subclasses read it.
    /// </summary>
    protected TPanel current { get; private set; }
    private TPanel[] panels;

    public abstract TData[] GetDatas();

    public override void Init()
    {
        // Destroy only takes effect at the end of the frame, so the old panels are still children
        // while the new ones are created.
        foreach(var ui in panelRect.GetComponentsInChildren<TPanel>())
            Destroy(ui.gameObject);

        var datas = GetDatas();
        panels = new TPanel[datas.Length];
        for(int i = 0; i < datas.Length; ++i)
            panels[i] = Instantiate(prefab, panelRect);

        OnUpdatePanels();

        // Assumes GetDatas returned at least one item; with none, panels[0] is out of range.
        current = panels[0];
        current.OnSwitchSelected(true);

        // Runs after a short delay, so IsInside checks the rects after the layout group has had
        // time to place the new panels.
        Invoke("UpdateSliderHandler", 0.05f);
    }

    protected void OnUpdatePanels()
    {
        // The selected panel is kept and switched on again after every Setup, so refreshing the
        // data does not lose the highlight. On the first Init, current is still null and nothing
        // is restored.
        var temp = current;

        var datas = GetDatas();
        // Assumes GetDatas still returns the same number of items that Init used to size panels.
        for(int i = 0; i < datas.Length; ++i)
            panels[i].Setup(datas[i]);

        if(temp != null)
        {
            current = temp;
            current.OnSwitchSelected(true);
        }
    }

    private void UpdateSliderHandler()
    {
        // Panels fully inside the visible rect, in list order. First and Last need at least one
        // such panel.
        var insides = panels.Where(b => SkinCustom.IsInside(b.Rect, myRect));
        int firstInsideIndex = System.Array.IndexOf(panels, insides.First());
        int lastInsideIndex = System.Array.IndexOf(panels, insides.Last());

        // Example: with 10 panels and panels 3 to 6 visible, there is something above (3 > 0) and
        // something below (6 < 9).
        UpdateSlider(firstInsideIndex > 0,
            lastInsideIndex < panels.Length - 1);

        UpdateSlider(System.Array.IndexOf(panels, current), panels.Length);
    }

    protected override UIButton OnArrowUp()
    {
        int index = System.Array.IndexOf(panels, current);
        // At the top of the list nothing changes and no sound plays.
        if(index > 0)
        {
            current = panels[index - 1];
            OnMovedContent();
        }

        // Returning this keeps input focus on this control.
        return this;
    }

    protected override UIButton OnArrowDown()
    {
        int index = System.Array.IndexOf(panels, current);
        if(index < panels.Length - 1)
        {
            current = panels[index + 1];
            OnMovedContent();
        }

        return this;
    }

    private void OnMovedContent()
    {
        for(int i = 0; i < panels.Length; ++i)
            panels[i].OnSwitchSelected(false);

        current.OnSwitchSelected(true);

        UpdatePosition();
        UpdateSliderHandler();
        
        AudioManager.Instance.PlaySe(isSlideAudio ? AudioManager.SE.mouse_wheel_1 : AudioManager.SE.button_click_2, false);
    }

    private void UpdatePosition()
    {
        if(!SkinCustom.IsInside(current.Rect, myRect))
        {
            var insides = panels.Where(b => SkinCustom.IsInside(b.Rect, myRect));
            int firstInsideIndex = System.Array.IndexOf(panels, insides.First());
            int lastInsideIndex = System.Array.IndexOf(panels, insides.Last());
            int currentIndex = System.Array.IndexOf(panels, current);
            int offset = 0;
            // Example: if panels 2 to 5 are visible and the selection moves to 6, the offset is 6
            // - 5 = 1 and the content moves up one row. If it moves to 1, the offset is -1.
            if(currentIndex < firstInsideIndex)
                offset = currentIndex - firstInsideIndex;
            else
                offset = currentIndex - lastInsideIndex;

            // Row height is the selected panel's height plus spacing, so this assumes all rows are
            // the same height.
            float distance = current.Rect.sizeDelta.y + panelGroup.spacing;
            var temp = panelRect.localPosition;
            temp.y += distance * offset;
            panelRect.localPosition = temp;
        }
    }

    protected virtual void UpdateSlider(bool isUp, bool isDown)
    {

    }

    protected virtual void UpdateSlider(int currentIndex, int max)
    {

    }

    /// <summary>
    /// The same re-highlight as the start of OnMovedContent, without scrolling, slider updates or
    /// sound.
    /// </summary>
    private void UpdateContent()
    {
        for(int i = 0; i < panels.Length; ++i)
            panels[i].OnSwitchSelected(false);

        current.OnSwitchSelected(true);
    }
}
