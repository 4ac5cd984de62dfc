/*
 * Controls the achievement and shop menu windows. Input is locked through isLockUpdate while
 * opening, closing, tutorials and shop popups run, and unlocked when they end. Closing plays an
 * animation, clears the matching static flag and fades the music out; OnEndClose and
 * OnEndCloseShop unload the matching scene.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

public class ArchiveBase : MenuWindow
{
	public static bool isShowArchivement;
	public static bool isShowShop;

	[SerializeField]
	private AudioSource source;
	[SerializeField]
	private AudioSource se;

	[SerializeField]
	private Animation anim;

	[SerializeField]
	private StoryTutorial tutorial;

	private bool isShowTutorial;

	protected override void OnEnable()
	{
		base.OnEnable();
		Windows.OpenWindow(gameObject);
		isLockUpdate = true;
		StartCoroutine(IETutorial());
	}

	private IEnumerator IETutorial()
	{
		// The tutorial starts only for the shop and only until it has been completed. It unlocks
		// input when it ends, so OnEndShow leaves the lock alone while it is pending.
		if (isShowShop && !TutorialData.Instance.IsTutorial(TutorialData.TUTORIAL.Shop))
		{
			isShowTutorial = true;

			yield return new WaitForSeconds(0.8f);
			tutorial.OnStartTutorial(() => isLockUpdate = false);
		}
	}

	protected void OnDestroy()
    {
		Windows.CloseWindow(gameObject);

		isLockUpdate = false;
	}

	/// <summary>
	/// Keeps input locked until the shop popup closes and then for three more frame ends.
	/// </summary>
	public void OnSubmit() => StartCoroutine(IELocked());

	private IEnumerator IELocked()
	{
		isLockUpdate = true;
		var shop = ShopPopup.Instance;
		while (shop.IsShowing)
        {
			yield return null;
        }

		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();

		isLockUpdate = false;
	}

	public void OnImpact()
	{
		se.Play();
	}

	public void OnEndShow() 
	{
		if (!isShowTutorial)
        {
			isLockUpdate = false;
		}
	}

	public void OnEndClose() => SceneManager.UnloadSceneAsync("Archivement");
	public void OnEndCloseShop() => SceneManager.UnloadSceneAsync("Shop");

	public void OnCloseArchivement()
	{
		anim.Play("CloseArchive");
		isLockUpdate = true;

		isShowArchivement = false;

		StartCoroutine(OnFadeOutBGM());
	}

	public void OnCloseShop()
	{
		anim.Play("CloseShop");
		isLockUpdate = true;

		isShowShop = false;

		StartCoroutine(OnFadeOutBGM());
	}

	private IEnumerator OnFadeOutBGM()
	{
		while (source.volume > 0f)
		{
			// Lowers volume by 1.5 per second, so a fade from full volume takes about two thirds
			// of a second.
			source.volume -= Time.deltaTime * 1.5f;
			yield return null;
		}
	}
}
