/*
 * Tracks which tutorials the player has seen, using one PlayerPrefs flag per TUTORIAL value behind
 * a lazily created singleton.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "TutorialData", menuName = "LORDETRA/TutorialData", order = 11)]
public class TutorialData : ScriptableObject
{
    public enum TUTORIAL
    {
        Story,
        Boss,
        Card,

        Normal,
        Fail,

        TimmingEntry,
        TimmingStart,
        TimmingEnd,

        Shop,
    }

    static TutorialData instance;
    public static TutorialData Instance
    {
        get
        {
            if(instance == null)
            {
                instance = CreateInstance<TutorialData>();
            }

            return instance;
        }
    }

    /// <summary>
    /// Returns whether the tutorial was already seen and marks it seen, so the first call returns
    /// false and every later call returns true.
    /// </summary>
    public bool IsTutorial(TUTORIAL type)
    {
        string key = string.Format("Tutorial_{0}", type);
        var isSaw = PlayerPrefs.GetInt(key, 0) == 1;

        if(!isSaw)
        {
            PlayerPrefs.SetInt(key, 1);
        }

        return isSaw;
    }

    public void ResetTimmingTutorial()
    {
        // Only TimmingStart is cleared.
        string key = string.Format("Tutorial_{0}", TUTORIAL.TimmingStart);
        PlayerPrefs.DeleteKey(key);
    }
}
