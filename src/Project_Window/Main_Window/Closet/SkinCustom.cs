using UnityEngine;

public static class SkinCustom
{
    /// <summary>
    /// Treats the target's world pivot position as a screen point and passes no camera, which
    /// matches an overlay canvas.
    /// </summary>
    public static bool IsInside(this RectTransform target, RectTransform inRect)
    {
        return RectTransformUtility.RectangleContainsScreenPoint(inRect, target.position);
    }
}
