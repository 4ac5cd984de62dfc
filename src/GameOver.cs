/*
 * Runs the game-over sequence: it hides the menu, plays the light effect and voice, and records a
 * failed score outside story mode. It then fades the canvas group in over 3 seconds before showing
 * the menu. Subclasses can override OnGameOver and EndGameOver.
 */
using System.Collections;
using UnityEngine;

public class GameOver : MonoBehaviour
{
    [Header("GameOver")]
    [SerializeField] protected GameObject menuWindow;
    [SerializeField] private ParticleSystem lightFx;
    [SerializeField] private CanvasGroup group;

    public virtual void OnGameOver()
    {
        group.alpha = 0f;
        menuWindow.SetActive(false);

        lightFx.Play();

        if (!User.Instance.isStoryMode)
        {
            // Outside story mode the attempt is recorded with a fresh ScoreBase for the selected
            // bundle and current plus mode.
            BundlePackage.userRecord.OnRecord(new Lordetra.UserRecord.ScoreBase(), User.Instance.selectedBundle, false, BundlePackage.closet.isPlusMode);
            BundlePackage.archivement.OnCheck(ARCHIVEMENT.FailMother, true);
        }

        AudioManager.Instance.PlayVoice(BundlePackage.resourceBundle.GetGearBundle(BundlePackage.closet.skinType).audio.gameOver);
        StartCoroutine(IEGameOver());
    }

    private IEnumerator IEGameOver()
    {
        // Short pause before the fade so the light effect shows first.
        yield return new WaitForSeconds(0.3f);

        float time = 0f;
        float maxTime = 3f;

        while (true)
        {
            time = Mathf.Clamp(time + Time.deltaTime, 0f, maxTime);
            // Linear fade: after 1.5 seconds alpha is 0.5, reaching 1 at 3 seconds.
            group.alpha = time / maxTime;

            if (time >= maxTime)
                break;

            yield return null;
        }

        // Brief hold at full alpha before the menu appears.
        yield return new WaitForSeconds(0.25f);

        EndGameOver();
    }

    protected virtual void EndGameOver()
    {
        menuWindow.SetActive(true);
    }
}
