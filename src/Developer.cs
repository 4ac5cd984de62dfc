/*
 * A UI button that passes its name text to onSelected listeners when selected. On exactly the
 * third OnSelectDeveloper call it swaps the image sprite and plays a voice clip. A static counter
 * shared by every instance counts these swaps and reports the ARCHIVEMENT.Hentai check once it
 * reaches 2. OnEnable puts the old sprite back and resets both counters.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class Developer : UIButton
{
    [SerializeField] private Image oneImage;
    [SerializeField] private Sprite changeSprite;
    [SerializeField] private TMP_Text nameText;
    [SerializeField] private AudioSource voiceFx;

    private int count = 0;
    private Sprite beforeSprite;
    public event Action<string> onSelected;

    private static int showHentaiCount = 0;

    protected void OnEnable()
    {
        if (beforeSprite != null)
        {
            oneImage.sprite = beforeSprite;
        }

        // 홈으로 돌아오면 초기화
        showHentaiCount = 0;
        count = 0;
    }

    public override void OnSelect()
    {
        base.OnSelect();
        onSelected?.Invoke(nameText.text);
    }

    public void OnSelectDeveloper()
    {
        count++;
        // Only the third click triggers this; the fourth and later ones do not.
        if (count == 3 && changeSprite != null)
        {
            beforeSprite = oneImage.sprite;
            oneImage.sprite = changeSprite;
            voiceFx.Play();

            // 새로고침 하면 초기화
            showHentaiCount++;
            Debug.Log(showHentaiCount);

            if (showHentaiCount >= 2) 
            {
                BundlePackage.archivement.OnCheck(ARCHIVEMENT.Hentai, true);
            }
        }
    }
}
