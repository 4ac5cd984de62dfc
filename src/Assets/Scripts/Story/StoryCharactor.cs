/*
 * Drives one dialogue portrait. SetImage hides it when it gets no sprite and tints it by speaker
 * side. SetImage and SetPoint replay its animation only when the sprite or the position really
 * changes. Components are cached in Awake.
 */
using UnityEngine;
using UnityEngine.UI;

public class StoryCharactor : MonoBehaviour
{
    [SerializeField] private bool isLeft = false;
    [SerializeField] private Color talkColor;
    [SerializeField] private Color untalkColor;

    private RectTransform rect = null;
    private Image image = null;
    private Animation anim = null;

    public bool isActive { get; private set; } = false;

    private void Awake()
    {
        rect = GetComponent<RectTransform>();
        image = GetComponent<Image>();
        anim = GetComponent<Animation>();
    }

    public void SetImage(Sprite sprite, bool isLeft)
    {
        // A null sprite hides the portrait and marks it inactive, and no animation plays.
        isActive = sprite != null;
        image.enabled = isActive;

        var before = image.sprite;

        image.sprite = sprite;
        // The parameter names the speaking side. When it matches this portrait's serialized side
        // the portrait gets talkColor, otherwise untalkColor.
        image.color = this.isLeft == isLeft ? talkColor : untalkColor;

        if (sprite != null && before != sprite)
            anim.Play();
    }

    public void SetPoint(Vector3 localPosition)
    {
        var before = rect.localPosition;
        rect.localPosition = localPosition;

        if (before != rect.localPosition)
            anim.Play();
    }
}
