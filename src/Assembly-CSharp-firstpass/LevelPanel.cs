/*
 * Turns on the first `level` toggles of the main row, and in a second row turns on only the part
 * of the level above 15.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 곡의 레벨을 칸으로 보여주는 패널
/// </summary>
public class LevelPanel : MonoBehaviour
{
    [SerializeField]
    private Toggle[] levelToggles;
    [SerializeField]
    private Toggle[] minsuLevelToggles;

    public void Setup(int level)
    {
        for (int i = 0; i < levelToggles.Length; i++)
        {
            levelToggles[i].isOn = (i < level);
        }

        for (int i = 0; i < minsuLevelToggles.Length; i++)
        {
            // With level 17 only the first two of these are on (i < 2); at level 15 or below all
            // of them are off.
            minsuLevelToggles[i].isOn = (i < level - 15);
        }
    }
}
