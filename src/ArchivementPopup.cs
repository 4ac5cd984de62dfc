/*
 * Shows unlocked achievements one at a time. ShowPopup queues a snapshot, and IEUpdate plays the
 * popup animation for each queued item in order, waiting for each to finish. Only one IEUpdate
 * runs at a time, because coUpdate is set while it runs and cleared when the queue empties.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Lordetra.Archive;

public class ArchivementPopup : Singleton<ArchivementPopup>
{
	public bool IsShowing { get; private set; }

	[SerializeField]
	private GameObject panel;
	[SerializeField]
	private Animation anim;

	[Header("Content")]
	[SerializeField]
	private Image iconImage;
	[SerializeField]
	private Image frameImage;
	[SerializeField]
	private TMP_Text titleText;
	[SerializeField]
	private TMP_Text descriptionText;

	private Coroutine coUpdate;
	private Queue<ShowBundle> bundles = new Queue<ShowBundle>();

	private void Start()
	{
		// Kept across scene loads so queued popups survive a scene change.
		DontDestroyOnLoad(gameObject);
		panel.SetActive(false);
	}

	/// <summary>
	/// Values are copied when queued, so each popup shows what the data held at that moment even if
	/// it levels up again before its turn.
	/// </summary>
	public void ShowPopup(ArchiveData bundle)
	{
		ShowBundle showBundle;

		showBundle.icon = bundle.icon;
		showBundle.rankFrame = bundle.rankFrame;
		showBundle.title = bundle.title;
		showBundle.description = bundle.ClearDescription;

		bundles.Enqueue(showBundle);
		if (coUpdate == null)
		{
			Debug.Log("Start Popup");
			coUpdate = StartCoroutine(IEUpdate());
		}
	}

	private IEnumerator IEUpdate()
	{
		while (bundles.Count > 0)
		{
			var bundle = bundles.Dequeue();

			iconImage.sprite = bundle.icon;
			frameImage.sprite = bundle.rankFrame;
			titleText.text = bundle.title;
			descriptionText.text = bundle.description;

			anim.Play();

			// True for the length of each animation, so other code can wait until the popup
			// finishes.
			IsShowing = true;

			while (anim.isPlaying)
			{
				yield return null;
			}

			IsShowing = false;
		}

		coUpdate = null;
	}

	private struct ShowBundle
    {
		public Sprite icon;
		public Sprite rankFrame;
		public string title;
		public string description;
	}
}
