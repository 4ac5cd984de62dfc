/*
 * Lists every achievement record through the shared up-down list base, shows the stone balance,
 * and toggles the up and down arrows using the flags the base passes in.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using TMPro;
using Lordetra.Archive;

public class ArchiveManager : UpdownSoloButton<ArchivementPanel, ArchiveData>
{
	[Header("Archivement")]
	[SerializeField]
	private TMP_Text rewardText;
	[SerializeField]
	private Image arrowUp;
	[SerializeField]
	private Image arrowDown;

	public override void Init()
	{			
		base.Init();
		rewardText.text = BundlePackage.archivement.Stone.ToString("#,##0");
	}

	public override ArchiveData[] GetDatas()
	{
		return BundlePackage.archivement.GetArchiveDatas();
	}

	protected override void UpdateSlider(bool isUp, bool isDown)
	{
		arrowUp.enabled = isUp;
		arrowDown.enabled = isDown;
	}
}
