/*
 * Cycles a loading-screen background image and tip text by crossfading a front and a back element.
 * In each pair, the front shows the current item and the back shows the next one. When a period
 * ends, the back's content moves to the front, whose alpha resets to full, and the back gets a new
 * item and fades in from zero. Items come from queues that are refilled with a freshly shuffled
 * set whenever they run empty, so each sprite or tip appears once per pass.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

using TMPro;

public class RandomBack : MonoBehaviour
{
    // === Inspector ===
    [Header("Sprite")]
    [SerializeField] private Image imageFront;
    [SerializeField] private Image imageBack;
    [SerializeField] private Sprite[] sprites;

    [Header("Tip")]
    [SerializeField] private TMP_Text textFront;
    [SerializeField] private TMP_Text textBack;
    [SerializeField] private string[] tips;

    // === Inner Variable ===
    private Queue<Sprite> spriteQueue = new Queue<Sprite>();
    private Queue<string> tipQueue = new Queue<string>();

    private const float CONVERT_SPRITE_TIME = 2;
    /// <summary>
    /// spriteTime counts toward the 7 s swap, and spriteValue counts toward the 2 s fade.
    /// </summary>
    private float spriteTime, spriteValue;

    private const float CONVERT_TEXT_TIME = 0.5f;
    private float textTime, textValue;

    // === Inner Function ===
    private Sprite GetSprite()
    {
        // Shuffles a copy with 30 random pair swaps, so the sprites array keeps its order.
        if(spriteQueue.Count <= 0)
        {
            List<Sprite> list = new List<Sprite>();
            foreach (var item in sprites)
                list.Add(item);

            // 섞기.
            for (int i = 0; i < 30; i++)
            {
                int a = Random.Range(0, sprites.Length);
                int b = Random.Range(0, sprites.Length);

                Sprite temp = list[a];
                list[a] = list[b];
                list[b] = temp;
            }

            spriteQueue = new Queue<Sprite>(list);
        }

        return spriteQueue.Dequeue();
    }
    private string GetTip()
    {
        // Unlike GetSprite, this shuffles the tips array itself, with 100 swaps, before queueing
        // it.
        if (tipQueue.Count <= 0)
        {
            // 섞기.
            for (int i = 0; i < 100; i++)
            {
                int a = Random.Range(0, tips.Length);
                int b = Random.Range(0, tips.Length);

                string temp = tips[a];
                tips[a] = tips[b];
                tips[b] = temp;
            }

            tipQueue = new Queue<string>(tips);
        }

        return tipQueue.Dequeue();
    }

    void Start()
    {
        // 이미지.
        imageFront.sprite = GetSprite();
        imageBack.sprite = GetSprite();

        // 텍스트.
        textFront.text = GetTip();
        textBack.text = GetTip();

        // 애니메이션 초기화.
        spriteValue = 0;
        textValue = 0;
    }

    // Update is called once per frame
    void Update()
    {
        UpdateSprite();
        UpdateText();
    }
    private void UpdateSprite()
    {
        // 시간이 다 되면, 앞이미지에 뒤 이미지를 적용하고, 뒤 이미지는 세팅함.
        if (spriteTime >= 7)
        {
            spriteTime = 0;
            spriteValue = 0;

            imageFront.sprite = imageBack.sprite;
            imageBack.sprite = GetSprite();
        }

        // 이미지 변환.
        spriteTime += Time.deltaTime;
        spriteValue = Mathf.Clamp(spriteValue + Time.deltaTime, 0, CONVERT_SPRITE_TIME);

        // 보간.
        Color front = new Color(1f, 1f, 1f, (CONVERT_SPRITE_TIME - spriteValue) / CONVERT_SPRITE_TIME);
        Color back = new Color(1f, 1f, 1f, spriteValue / CONVERT_SPRITE_TIME);

        imageFront.color = front;
        imageBack.color = back;
    }
    private void UpdateText()
    {
        // 시간이 다 되면, 앞텍스트에 뒤 텍스트 적용하고, 뒤 텍스트 세팅함.
        if (textTime >= 6)
        {
            textTime = 0;
            textValue = 0;

            textFront.text = textBack.text;
            textBack.text = GetTip();
        }

        // 텍스트 변환.
        textTime += Time.deltaTime;
        textValue = Mathf.Clamp(textValue + Time.deltaTime, 0, CONVERT_TEXT_TIME);

        // 보간.
        Color front = new Color(1f, 1f, 1f, (CONVERT_TEXT_TIME - textValue) / CONVERT_TEXT_TIME);
        Color back = new Color(1f, 1f, 1f, textValue / CONVERT_TEXT_TIME);

        textFront.color = front;
        textBack.color = back;
    }
}
