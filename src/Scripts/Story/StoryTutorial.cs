/*
 * Shows the panels one at a time. Enter moves to the next panel, and each press creates a sound
 * effect. The static isShowTutorial is true while the tutorial runs. At the end the callback is
 * called and the object deactivates itself.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

public class StoryTutorial : MonoBehaviour
{
    [SerializeField] private SeEffect seEffectPrefab;
    [SerializeField] private GameObject[] panels;
    [SerializeField] private UnityEvent<int> tutorialEvent;

    public static bool isShowTutorial;

    public void OnStartTutorial(Action onEndTutorial)
    {
        StartCoroutine(Updates(onEndTutorial));
    }

    private IEnumerator Updates(Action onEndTutorial)
    {
        isShowTutorial = true;
        for (int p = 0; p < panels.Length; p++)
        {
            for (int i = 0; i < panels.Length; i++)
                panels[i].SetActive(p == i);

            tutorialEvent?.Invoke(p);
            // The first panel waits 0.8 seconds and later panels wait 0.3 seconds before Enter is
            // accepted, so a held or repeated press does not skip a panel at once.
            yield return new WaitForSeconds(p == 0 ? 0.8f : 0.3f);

            while (true)
            {
                if (Input.GetKeyDown(KeyCode.Return))
                    break;

                yield return null;
            }

            Instantiate(seEffectPrefab);
        }

        onEndTutorial?.Invoke();
        gameObject.SetActive(false);
        isShowTutorial = false;
    }
}
