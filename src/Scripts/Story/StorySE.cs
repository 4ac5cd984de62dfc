/*
 * Adds boss-stage visual and sound effects to CardSe. BossEffect picks an effect by stage
 * category. On pause it records which of the three particle systems were playing and pauses only
 * those, so that unpause resumes just those systems and not ones that had stopped.
 */
using UnityEngine;

public class StorySE : CardSe
{
    [Header("Boss")]
    [SerializeField] private ParticleSystem ineFx;
    [SerializeField] private GameObject burgerFx;
    [SerializeField] private LilpaSkill lilpaSkill;
    [SerializeField] private JururuBlind jururuBlind;
    [SerializeField] private ParticleSystem goseguFx;
    [SerializeField] private ParticleSystem viichanFx;

    /// <summary>
    /// Recorded in OnPuaseGame and read in OnUnpauseGame, so a pause must come before its unpause.
    /// </summary>
    private bool isPlayingInelFx;
    private bool isPlayingGosegu;
    private bool isPlayingViichanFx;

    protected override void OnPuaseGame()
    {
        base.OnPuaseGame();
        isPlayingInelFx = ineFx.isPlaying;
        isPlayingGosegu = goseguFx.isPlaying;
        isPlayingViichanFx = viichanFx.isPlaying;
        if (isPlayingInelFx)
            ineFx.Pause();
        if (isPlayingGosegu)
            goseguFx.Pause();
        if (isPlayingViichanFx)
            viichanFx.Pause();
    }

    protected override void OnUnpauseGame()
    {
        base.OnUnpauseGame();
        if (isPlayingInelFx)
            ineFx.Play();
        if (isPlayingGosegu)
            goseguFx.Play();
        if (isPlayingViichanFx)
            viichanFx.Play();
    }

    /// <summary>
    /// isOn is used only by the two switchable effects. The others start once when called, and a
    /// category without a case does nothing.
    /// </summary>
    public override void BossEffect(STORY_CATEGORY member, bool isOn)
    {
        switch (member)
        {
            case STORY_CATEGORY.INE:
                IneEffect();
                break;
            case STORY_CATEGORY.JINGBURGER:
                BurgerEffect();
                break;
            case STORY_CATEGORY.LILPA:
                LilpaEffect(isOn);
                break;
            case STORY_CATEGORY.JURURU:
                JururuEffect(isOn);
                break;
            case STORY_CATEGORY.GOSEGU:
                GoseguEffect();
                break;
            case STORY_CATEGORY.VIICHAN:
                ViichanEffect();
                break;
        }
    }

    private void IneEffect()
    {
        ineFx.gameObject.SetActive(true);
        ineFx.Play();
        PlaySE("IneBoss");
    }

    /// <summary>
    /// The effect is only switched on; nothing here turns it off.
    /// </summary>
    private void BurgerEffect()
    {
        burgerFx.SetActive(true);
    }

    /// <summary>
    /// The object is activated first so that both StartLilpa and EndLilpa run on an active object.
    /// </summary>
    private void LilpaEffect(bool isOn)
    {
        lilpaSkill.gameObject.SetActive(true);
        if (isOn)
            lilpaSkill.StartLilpa();
        else
            lilpaSkill.EndLilpa();
    }

    private void JururuEffect(bool isOn)
    {
        jururuBlind.gameObject.SetActive(true);
        if (isOn)
            jururuBlind.StartBlind();
        else
            jururuBlind.EndBlind();
    }

    private void GoseguEffect()
    {
        goseguFx.gameObject.SetActive(true);
        goseguFx.Play();
    }

    private void ViichanEffect()
    {
        viichanFx.gameObject.SetActive(true);
        viichanFx.Play();
    }
}
