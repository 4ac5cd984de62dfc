/// <summary>
/// Title button that ignores submit and keeps focus on itself for the up and down arrows while any
/// window is showing; otherwise it defers to TitleButtonUI.
/// </summary>
public class TitleButtonDifficult : TitleButtonUI
{
    public override void OnSubmit()
    {
        if (Windows.isShowing)
            return;
        base.OnSubmit();
    }

    protected override UIButton OnArrowUp()
    {
        if (Windows.isShowing)
            return this;

        return base.OnArrowUp();
    }
    protected override UIButton OnArrowDown()
    {
        if (Windows.isShowing)
            return this;
        return base.OnArrowDown();
    }
}
