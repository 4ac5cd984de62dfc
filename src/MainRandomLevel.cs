/*
 * Panel that shows the random level range as toggles and saves the closet settings when it closes.
 * On enabling, it sets the static Instance the first time, registers as an open window and
 * refreshes the toggles. Disabling it unregisters the window and saves.
 */
using UnityEngine;
using UnityEngine.UI;

public class MainRandomLevel : MenuWindow
{
    public static MainRandomLevel Instance
    {
        get;
        private set;
    }

    [Header("Random")]
    [SerializeField] private Toggle[] levelToggles = null;

    protected void Start()
    {
        // The Return key also closes this panel.
        athorCloseKeys = new KeyCode[] { KeyCode.Return };
    }

    protected override void OnEnable()
    {
        if (Instance == null)
        {
            Instance = this;
        }

        base.OnEnable();

        Windows.OpenWindow(gameObject);
        UpdateRandomLevel();
    }

    protected void OnDisable()
    {
        Windows.CloseWindow(gameObject);
        BundlePackage.closet.Save();
    }

    public void UpdateRandomLevel()
    {
        // Toggle i stands for level i + 1 and is on when that level is within min and max; for
        // example, with min 3 and max 6, toggles 2 to 5 are on.
        for (int i = 0; i < levelToggles.Length; i++)
        {
            int level = i + 1;
            levelToggles[i].isOn = (BundlePackage.closet.randomLevelMin <= level) &&
                (!(level > BundlePackage.closet.randomLevelMax));
        }
    }

    public void ClosePanel() => OnCloseForce();
}
