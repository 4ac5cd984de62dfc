/*
 * On Awake it hides all guide panels, resets the closet to the PLUS game mode, and shows panel 0
 * or panel 2 depending on whether the timing tutorial has been seen, so guidPanels needs at least
 * three entries. OnFadeIn and OnFadeOut move the volume between 0 and 0.8 over 0.7 seconds.
 */
using UnityEngine;

public class TimmingBGM : MonoBehaviour
{
    [SerializeField] private AudioSource audioSource;
    [SerializeField] private GameObject[] guidPanels;

    private void Awake()
    {
        for (int g = 0; g < guidPanels.Length; g++)
            guidPanels[g].gameObject.SetActive(false);

        BundlePackage.closet.Reset();
        BundlePackage.closet.gameMode = GAMEMODE.PLUS;

        if (!TutorialData.Instance.IsTutorial(TutorialData.TUTORIAL.TimmingStart))
        {
            guidPanels[0].gameObject.SetActive(true);
        }
        else
        {
            guidPanels[2].gameObject.SetActive(true);
        }
    }

    public void OnFadeIn()
    {
        StartCoroutine(IEFadeIn());
    }

    private System.Collections.IEnumerator IEFadeIn()
    {
        var maxTime = 0.7f;
        var time = 0f;

        while (true)
        {
            time = Mathf.Clamp(time + Time.deltaTime, 0f, maxTime);
            // Volume grows in line with time, up to 0.8. After 0.35 seconds it is 0.35 / 0.7 * 0.8
            // = 0.4.
            audioSource.volume = time / maxTime * 0.8f;
            if (time >= maxTime)
                break;
            yield return null;
        }

        audioSource.volume = 0.8f;
    }

    public void OnFadeOut()
    {
        StartCoroutine(IEFadeOut());
    }

    private System.Collections.IEnumerator IEFadeOut()
    {
        var maxTime = 0.7f;
        var time = maxTime;

        while (true)
        {
            time = Mathf.Clamp(time - Time.deltaTime, 0f, maxTime);
            // Same scale as the fade-in, going down: the volume reaches 0 when time reaches 0.
            audioSource.volume = time / maxTime * 0.8f;
            if (time <= 0f)
                break;
            yield return null;
        }

        audioSource.volume = 0f;
    }
}
