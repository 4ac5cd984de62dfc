/*
 * Fills one achievement row from an ArchiveData: icon, frame, title, description, completion mark,
 * progress bar and reward.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Lordetra.Archive;

public class ArchivementPanel : MonoBehaviour, ISoloButtons<ArchiveData>
{
	[SerializeField]
	private Image iconImage;
	[SerializeField]
	private Image frameImage;
	[SerializeField]
	private TMP_Text titleText;
	[SerializeField]
	private TMP_Text descriptionText;

	[SerializeField]
	private GameObject completeImage;

	[SerializeField]
	private GameObject outline;

	[Header("Reward")]
	[SerializeField]
	private TMP_Text progressText;
	[SerializeField]
	private Image progressBack;
	[SerializeField]
	private Image progressFill;
	[SerializeField]
	private TMP_Text rewardText;

	private RectTransform rect;
	public RectTransform Rect
	{
        get
        {
			if (rect == null)
            {
				rect = GetComponent<RectTransform>();
            }
            return rect;
        }
	}
		

	public void Setup(ArchiveData data)
	{
		completeImage.SetActive(data.isComplete);
		iconImage.sprite = data.icon;
		frameImage.sprite = data.rankFrame;
		titleText.text = data.Title;
		// Hidden entries show a placeholder until they are complete.
		descriptionText.text = (!data.isComplete && data.isHidden) ? "내용을 알 수 없습니다." : data.Description;

		// OhMyEye and event entries have no bar. For OhMyEye the text is still computed below but
		// not shown.
		bool isActive = data.id != ARCHIVEMENT.OhMyEye && !data.IsEvent;
		progressText.enabled = isActive;
		progressBack.enabled = isActive;
		progressFill.enabled = isActive;
		
		if (!data.IsEvent)
        {
			int progress = 0;
			int maxProgress = 0;
			string text = string.Empty;

			if (data.id == ARCHIVEMENT.PointRich)
            {
				progress = data.progress;
				// PointRich limits are kept in units of ten thousand. With maxProgress 500 and
				// progress 2,345,678, the text reads "234만 / 500만"; below 1,000,000, full numbers
				// are shown instead.
				maxProgress = data.maxProgress * 10000;

				if (progress < 1000000)
                {
					text = $"{progress.ToString("#,##0")} / {maxProgress.ToString("#,##0")}";
                }
				else
                {
					text = $"{(int)(progress * 0.0001)}만 / {(int)(maxProgress * 0.0001)}만";
				}
            }
            else
            {
				progress = data.progress;
				maxProgress = data.maxProgress;
				text = $"{progress.ToString("#,##0")} / {maxProgress.ToString("#,##0")}";
			}

			progressText.text = text;
			// This is a float division, so a maxProgress of 0 does not throw.
			progressFill.fillAmount = (float)progress / (float)maxProgress;
		}
		rewardText.text = data.Reward.ToString("#,##0");

		OnSwitchSelected(false);
	}

	public void OnSwitchSelected(bool isOn)
    {
		outline.SetActive(isOn);
    }
}
