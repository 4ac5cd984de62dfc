/*
 * Shows the note speed and score on the gear base and exposes its lane toggles. Start writes the
 * stored user speed and a zero score, and later calls overwrite the text.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class GearBase : Singleton<GearBase>
{
    [SerializeField]
    private TMP_Text speedText;
    [SerializeField]
    private TMP_Text scoreText;
    [SerializeField]
    private Toggle[] gearButtons;

    public Toggle[] GetGearButtons()
    {
        return gearButtons;
    }

    protected override void Awake()
    {
        base.Awake();
        transform.localPosition = Vector3.zero;
    }

    private void Start()
    {
        OnSpeed(User.Instance.UserSpeed);
        OnScore(0);
    }

    public void OnSpeed(float speed)
    {
        // One decimal place with an x prefix, for example a speed of 2 shows as "x2.0".
        speedText.text = "x" + speed.ToString("F1");
    }

    public void OnScore(int score)
    {
        scoreText.text = "" + score;
    }
}
