/*
 * Shows a loading panel that survives scene loads, then fades its canvas group out over 1.5
 * seconds and destroys its own GameObject.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class LoadingFader : Singleton<LoadingFader>
{
    [SerializeField]
    private LoadingPanel panel;
    [SerializeField]
    private CanvasGroup group;

    private void Start()
    {
        panel.gameObject.SetActive(false);
    }

    public void Setup()
    {
        panel.Setup();
        panel.UpdateSlider(1f);
    }

    public void Active()
    {
        panel.ActiveBackground();
        panel.gameObject.SetActive(true);
        DontDestroyOnLoad(gameObject);
    }

    public void FadeOut()
    {
        StartCoroutine(IEFadeOut());
    }

    private IEnumerator IEFadeOut()
    {
        float max = 1.5f;
        float time = max;

        // Alpha falls in a straight line from 1 to 0; for example, 0.75 s into the fade, time is
        // 0.75 and alpha is 0.5.
        while (time > 0f)
        {
            time = Mathf.Clamp(time - Time.deltaTime, 0f, max);
            group.alpha = (time / max);
            yield return null;
        }

        Destroy(this.gameObject);
    }
}
