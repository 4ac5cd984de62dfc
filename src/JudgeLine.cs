/*
 * Represents one lane's judge line. Start creates the lane's note queue, spawns a hit particle at
 * the hit pivot, and reads the lane key for its index. Judgement then queues this lane's notes
 * here, calls Press each frame to light the line and its toggle, and calls HitEffect on hits.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class JudgeLine : MonoBehaviour
{
    [SerializeField]
    private int index = 0;
    [SerializeField]
    private RectTransform lineRect;
    [SerializeField]
    private Image lineImage;
    [SerializeField]
    private RectTransform hitPivot;
    [SerializeField]
    private ParticleSystem hitEffect;

    private ParticleSystem effect;
    private Toggle button;

    public KeyCode mainKey { get; private set; }
    public Queue<Note> noteList { get; private set; }

    private void Start()
    {
        noteList = new Queue<Note>();

        effect = Instantiate(hitEffect);
        // The pivot's screen position is turned into a world point through the main camera, with z
        // forced to 0.
        Vector3 effectPos = Camera.main.ScreenToWorldPoint(hitPivot.position);
        effectPos.z = 0;
        effect.transform.position = effectPos;

        lineImage.enabled = false;
        gameObject.SetActive(true);
        mainKey = Setting.Instance.GetKey(KEY.Key4, index, true);
    }

    private void OnDestroy()
    {
        // The particle is a separate scene object, so it is destroyed along with its line.
        if (effect != null)
        {
            Destroy(effect.gameObject);
        }
    }

    public void SetButton(Toggle button)
    {
        this.button = button;
    }

    public void Press(bool isOn)
    {
        lineImage.enabled = isOn;
        // SetButton must run before the first Press, because button stays null until then.
        button.isOn = isOn;
    }

    public void HitEffect()
    {
        effect.Play();
    }
}
