/*
 * Shows the story save's lives and hp. There is one toggle per life up to the toggle count, a +N
 * label for lives beyond that, and an hp bar with text. From story level 15, all toggles are off
 * and the label reads +??.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class StoryLifePanel : MonoBehaviour
{
    [SerializeField] private StoryBundle storyBundle = null;
    [SerializeField] private Image hpImage = null;
    [SerializeField] private TMP_Text hpText = null;
    [SerializeField] private TMP_Text lifePlusText = null;
    [SerializeField] private StageToggle[] lifeToggles = null;

    private void Start()
    {
        UpdateLifeState();
    }

    public void UpdateLifeState()
    {
        var saveData = storyBundle.value;
        for (int i = 0; i < lifeToggles.Length; i++)
            lifeToggles[i].SwitchToggle(i < saveData.life && saveData.storyLevel < 15);

        if (saveData.storyLevel < 15)
        {
            // Counts the lives beyond the toggles: 5 lives with 3 toggles shows +2. The label is
            // hidden when none are left over.
            var life = Mathf.Clamp(saveData.life - lifeToggles.Length, 0, 99);
            lifePlusText.gameObject.SetActive(saveData.life > lifeToggles.Length);
            lifePlusText.text = $"+{life}";
        }
        else
        {
            lifePlusText.gameObject.SetActive(true);
            lifePlusText.text = $"+??";
        }

        // Fill is hp over max hp: 30/120 gives 0.25.
        hpImage.fillAmount = (float)saveData.hp / (float)saveData.maxHp;
        hpText.text = $"{saveData.hp}/{saveData.maxHp}";
    }
}
