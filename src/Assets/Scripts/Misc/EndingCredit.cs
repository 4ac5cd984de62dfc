/*
 * Scrolls the credits text upward from the origin until it has moved by its own height, then shows
 * the confirm button. It waits for Enter, then starts a fade-out and ramps the music volume to
 * zero over one second. IEFast runs alongside and, after 7 seconds, lets a held Escape speed the
 * scroll up fourfold.
 */
using System.Collections;
using UnityEngine;

public class EndingCredit : MonoBehaviour
{
    [SerializeField] private RectTransform textRect = null;
    [SerializeField] private GameObject speedButton = null;
    [SerializeField] private GameObject confirmButton = null;
    [SerializeField] private AudioSource bgmSource = null;

    // 기본 스피드
    private float speed = 80;

    // 빨리감기에 따른 배수
    private float accel = 1;

    private void Start()
    {
        StartCoroutine(StartCredit());
    }

    // 크레딧
    public IEnumerator StartCredit()
    {
        // 처음에 마우스 바깥에 있으면 문제가 생김
        textRect.transform.localPosition = Vector3.zero;

        // The scroll target is the text's own height. For example, a height of 1600 takes 20 s at
        // 80 units per second, or 5 s while Escape is held.
        float destination = textRect.sizeDelta.y;

        speedButton.SetActive(false);
        confirmButton.SetActive(false);
        StartCoroutine(IEFast());

        // 연출 처리
        yield return new WaitForSeconds(1.5f);
        {
            // Exact equality ends the loop because MoveTowards returns the target itself once the
            // remaining distance is within one step.
            while (textRect.transform.localPosition.y != destination)
            {
                Vector3 pos = textRect.transform.localPosition;
                pos.y = Mathf.MoveTowards(pos.y, destination, speed * accel * Time.deltaTime);
                textRect.transform.localPosition = pos;

                yield return null;
            }
        }

        confirmButton.SetActive(true);
        speedButton.SetActive(false);

        while (!Input.GetKeyDown(KeyCode.Return))
            yield return null;

        // 엔터를 누르면 끝남
        bool isEndCredit = false;

        Singleton<Fader>.Instance.FadeOut(() =>
        {
            isEndCredit = true;
        });

        // 볼륨 점점 줄어듦
        float fadeTime = 1;
        // The volume equals the time left, so it falls linearly from 1 to 0 over about one second.
        // It is then forced to exactly 0.
        while (true)
        {
            fadeTime -= Time.deltaTime;
            if (fadeTime <= 0)
                break;

            bgmSource.volume = fadeTime;

            yield return null;
        }

        bgmSource.volume = 0;

        // 페이드 인/아웃이 다 될 때 까지
        while (!isEndCredit)
        {
            yield return null;
        }    
    }

    private IEnumerator IEFast()
    {
        yield return new WaitForSeconds(7f);

        speedButton.SetActive(true);

        while (true)
        {
            // The multiplier is re-read every frame, so speeding up lasts only while Escape is
            // held down.
            accel = Input.GetKey(KeyCode.Escape) ? 4 : 1;

            yield return null;
        }
    }
}
