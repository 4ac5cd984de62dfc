/*
 * Sets up the background and the gear placement once on Awake. The album image shows only when
 * video display is on and the song has no video URL. Every gear content rect is moved to x -560
 * for gear position 0, or to x 0 otherwise.
 */
using UnityEngine;
using UnityEngine.UI;

public class GearBox : MonoBehaviour
{
    [SerializeField]
    private Image backImage;
    [SerializeField]
    private RawImage videoTexture;

    [SerializeField]
    private RectTransform[] gearContents;

    protected void Awake()
    {
        OnSetupBGA();
        OnSetupPoisition();
    }

    protected virtual void OnSetupBGA()
    {
        if (Setting.Instance.IsVideoShowing == false)
        {
            backImage.enabled = false;
            videoTexture.enabled = false;
        }
        else
        {
            if (string.IsNullOrEmpty(User.Instance.selectedBundle.original.videoUrl))
            {
                backImage.sprite = User.Instance.selectedBundle.album;
                backImage.enabled = true;
                videoTexture.enabled = false;
            }
            else
            {
                // With a video URL, only the album image is hidden; videoTexture keeps its current
                // enabled state.
                backImage.enabled = false;
            }
        }
    }

    private void OnSetupPoisition()
    {
        bool isLeft = Setting.Instance.GearPosition == 0;
        foreach (RectTransform content in gearContents)
        {
            // Only x changes here: y is kept and z is set to 0.
            content.localPosition = new Vector3(isLeft ? -560 : 0, content.localPosition.y, 0);
        }
    }
}
