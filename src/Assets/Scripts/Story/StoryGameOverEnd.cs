/*
 * Plays the final story failure sequence. A line of text plays first, the fail panel appears 1
 * second later, and the submit prompt 1.5 seconds after that. Return then starts a 2-second fade,
 * and 1.5 seconds after the fade ends the Title scene loads.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class StoryGameOverEnd : MonoBehaviour
{
    [SerializeField] private GameObject failPanel = null;
    [SerializeField] private GameObject submitPanel = null;
    [SerializeField] private TextAnimation textAnim = null;

    private void Start()
    {
        failPanel.SetActive(false);
        submitPanel.SetActive(false);
        textAnim.gameObject.SetActive(true);
        StartCoroutine(IESubmit());
    }

    private IEnumerator IESubmit()
    {
        yield return new WaitForEndOfFrame();
        textAnim.PlayText("아아아아아아아아아아아!!!");

        yield return new WaitForSeconds(1f);
        failPanel.SetActive(true);

        yield return new WaitForSeconds(1.5f);
        submitPanel.SetActive(true);

        while (true)
        {
            if (Input.GetKeyDown(KeyCode.Return))
                break;

            yield return null;
        }

        // The fade time is set before FadeOut so this fade runs for 2.
        Fader.Instance.ChangeFadeTime(2);
        Fader.Instance.FadeOut(() =>
        {
            // The extra delay runs as a coroutine on this component, started from the fade
            // callback, so the component must still exist when the fade ends.
            StartCoroutine(GoTitle());
        });
    }

    private IEnumerator GoTitle()
    {
        yield return new WaitForSeconds(1.5f);
        SceneManager.LoadScene("Title");
    }
}
