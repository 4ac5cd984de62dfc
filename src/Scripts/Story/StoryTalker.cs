/*
 * Plays one conversation from the rows that GetStory returns. SetupStory must be called before
 * StartStory. IEStory shows each row's background, voice, characters and animated text, then waits
 * for a key. IESkip runs alongside it: holding Escape for one second ends the talk early.
 * onEndTalk is called from IESkip or from the end of IEStory, never both, because once isSkiped is
 * set the key check in IEStory can no longer pass.
 */
using System;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class StoryTalker : Singleton<StoryTalker>
{
    [Header("Background")]
    [SerializeField] private Image backImage;
    [Header("Skip")]
    [SerializeField] private GameObject skipButton;
    [SerializeField] private Image skipCircle;
    [Header("Text")]
    [SerializeField] private TMP_Text nameText;
    [SerializeField] private TextAnimation textAnim;
    [SerializeField] private GameObject textPointer;
    [Header("Charactor")]
    [SerializeField] private StoryCharactor leftCharactor;
    [SerializeField] private StoryCharactor rightCharactor;
    [Header("Audio")]
    [SerializeField] private AudioSource audioBgm;
    [SerializeField] private AudioSource audioSe;
    [SerializeField] private AudioSource audioVoice;

    private StoryRow[] storyRows;
    private Vector3 leftPoint;
    /// <summary>
    /// The left position with x set to 0, used when only one character is shown.
    /// </summary>
    private Vector3 alonePoint;
    private Vector3 rightPoint;
    private Action onEndTalk;

    private bool isTalking;
    private bool isShowSkip;
    private bool isSkiped;

    /// <summary>
    /// Reads storyRows[0] for the first background, so at least one row is needed. Hides the text,
    /// name, characters and skip button until StartStory.
    /// </summary>
    public void SetupStory(bool isBGM, bool isShowSkip, Action onEndTalk)
    {
        this.onEndTalk = onEndTalk;

        audioBgm.volume = isBGM ? 1 : 0;
        storyRows = BundlePackage.storyBundle.GetStory();
        backImage.sprite = BundlePackage.resourceBundle.GetBackground(storyRows[0].bg);

        leftPoint = leftCharactor.transform.localPosition;
        rightPoint = rightCharactor.transform.localPosition;
        alonePoint = leftCharactor.transform.localPosition;
        alonePoint.x = 0f;

        textPointer.SetActive(false);
        nameText.text = string.Empty;
        textAnim.gameObject.SetActive(false);
        leftCharactor.SetImage(null, false);
        rightCharactor.SetImage(null, false);

        skipButton.gameObject.SetActive(false);
        this.isShowSkip = isShowSkip;
    }

    public void StartStory()
    {
        isTalking = true;
        StartCoroutine(IEStory());
        audioBgm.Play();

        if (isShowSkip)
            StartCoroutine(IESkip());
    }

    private IEnumerator IEStory()
    {
        foreach (var row in storyRows)
        {
            nameText.text = row.name;

            if(!string.IsNullOrEmpty(row.bg))
                backImage.sprite = BundlePackage.resourceBundle.GetBackground(row.bg);

            if (!string.IsNullOrEmpty(row.voice))
            {
                audioVoice.clip = BundlePackage.resourceBundle.GetVoice(row.voice);
                audioVoice.Play();
            }

            leftCharactor.SetImage(BundlePackage.resourceBundle.GetMemberSprite(row.sprite1), row.isLeft);
            rightCharactor.SetImage(BundlePackage.resourceBundle.GetMemberSprite(row.sprite2), row.isLeft);

            // A character stays at its own side only while the other one is active; otherwise it
            // moves to the centre.
            leftCharactor.SetPoint(rightCharactor.isActive ? leftPoint : alonePoint);
            rightCharactor.SetPoint(leftCharactor.isActive ? rightPoint : alonePoint);

            var isTexting = true;

            textPointer.SetActive(false);
            textAnim.gameObject.SetActive(true);
            textAnim.PlayText(row.talk, () =>
            {
                isTexting = false;
            });

            while (isTexting)
                yield return null;

            textPointer.SetActive(true);

            while (true)
            {
                // Escape is excluded so that holding it to skip does not also advance the text.
                if (Input.anyKeyDown && !isSkiped && !Input.GetKeyDown(KeyCode.Escape))
                    break;

                yield return null;
            }
        }

        isTalking = false;
        if (!isSkiped)
            onEndTalk?.Invoke();
    }

    /// <summary>
    /// The skip button appears after 0.5 seconds. The circle fills while Escape is held and resets
    /// to empty on release, so holding for 0.6 seconds and letting go starts again from 0.
    /// </summary>
    private IEnumerator IESkip()
    {
        skipCircle.fillAmount = 0f;
        var pressTime = 0f;
        var fullTime = 1f;

        yield return new WaitForSeconds(0.5f);
        skipButton.gameObject.SetActive(true);

        while (isTalking)
        {
            if (Input.GetKey(KeyCode.Escape))
                pressTime = Mathf.Clamp(pressTime + Time.deltaTime, 0f, fullTime);
            else
                pressTime = 0f;

            skipCircle.fillAmount = pressTime / fullTime;

            if (pressTime >= fullTime)
            {
                isSkiped = true;
                onEndTalk?.Invoke();
                break;
            }

            yield return null;
        }
    }
}
