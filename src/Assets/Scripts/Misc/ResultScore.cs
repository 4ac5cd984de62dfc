/*
 * Shows one result row: Setup writes the value and reveals the row, ShowNew turns on the
 * new-record mark, and ShowIncrese writes a coloured arrow line for the difference from the
 * previous record. Start hides all three parts first.
 */
using TMPro;
using UnityEngine;

/// <summary> 결과창에 표시되는 점수 UI 하나를 관리 </summary>
public class ResultScore : MonoBehaviour       
{
    [SerializeField] private GameObject panel = null;
    [SerializeField] private TMP_Text scoreText = null;
    [SerializeField] private TMP_Text increaseText = null;
    [SerializeField] private GameObject newText = null;

    /// <summary>
    /// These are TextMeshPro rich-text opening tags, prepended to the arrow text. No closing tag is
    /// added.
    /// </summary>
    private const string colorGreen = "<color=#00BFA5>";
    private const string colorRed = "<color=#E62828>";
    private const string colorGray = "<color=#C3C3C3>";

    protected void Start()
    {
        panel.SetActive(false);
        newText.SetActive(false);
        increaseText.text = string.Empty;
    }

    public virtual void Setup(string score)
    {
        scoreText.text = score;
        panel.SetActive(true);
    }

    public virtual void ShowNew()
    {
        newText.SetActive(true);
    }

    /// <summary>
    /// Plus gives green "▲" and Minus gives red "▼", with the colours swapped when isReverse is
    /// set. Equal is always gray "-". For example, Minus with "3" and isReverse gives green "▼ 3".
    /// </summary>
    public void ShowIncrese(NUMSIGN numSign, string str, bool isReverse = false)
    {
        switch (numSign)
        {
            case NUMSIGN.Plus :
                increaseText.text = (isReverse ? colorRed : colorGreen) + "▲ " + str;
                break;

            case NUMSIGN.Minus :
                increaseText.text = (isReverse ? colorGreen : colorRed) + "▼ " + str;
                break;

            case NUMSIGN.Equal :
                increaseText.text = colorGray + "- " + str;
                break;
        }
    }
}
