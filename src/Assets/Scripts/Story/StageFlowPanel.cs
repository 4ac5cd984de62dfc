/*
 * Shows one stage's portrait, or a question-mark image when the stage is not open, under a blind
 * overlay, and plays its start and clear animations. Setup must run before Defeat, because Setup
 * stores the sprite that Defeat swaps in.
 */
using UnityEngine;
using UnityEngine.UI;

public class StageFlowPanel : MonoBehaviour
{
    [SerializeField] private Animation anim = null;
    [SerializeField] private Image memberImage = null;
    [SerializeField] private Image queastionImage = null;
    [SerializeField] private Image blind = null;

    private Sprite defeatSprite;

    public void Setup(Sprite normalSprite, Sprite defeatSprite, bool isOpen)
    {
        this.defeatSprite = defeatSprite;
        memberImage.sprite = normalSprite;
        memberImage.enabled = isOpen;
        queastionImage.enabled = !isOpen;
        // Setup always turns the blind on. Callers lift it through SwitchBlind.
        blind.enabled = true;
    }

    public void SwitchBlind(bool isOn)
    {
        blind.enabled = isOn;
    }

    public void Defeat()
    {
        memberImage.sprite = defeatSprite;
    }

    public void OnClear()
    {
        anim.Play("StageClear");
    }

    private void OnChangeDefeat()
    {
        // Sets the same sprite as Defeat.
        memberImage.sprite = defeatSprite;
    }

    public void OnStart()
    {
        anim.Play("StageStart");
    }
}
