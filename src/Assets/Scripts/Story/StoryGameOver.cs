/*
 * Replaces the end of the normal game-over flow in story mode. It spends a life and marks the
 * failure in the story save, then plays a defeat dialogue in a freshly made talker. After that it
 * either shows the story-over panel or restores hp and waits for Return before reloading the
 * StoryMain scene.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class StoryGameOver : GameOver
{
    [Header("Story")]
    [SerializeField] private AudioSource confirm = null;
    [SerializeField] private GameObject storyOverPanel = null;
    [SerializeField] private StoryBundle storyBundle = null;
    [SerializeField] private StoryTalker talkerPrefab = null;

    public override void OnGameOver()
    {
        storyOverPanel.SetActive(false);
        base.OnGameOver();
    }

    protected override void EndGameOver()
    {
        storyBundle.StoryDefeat();
        StartCoroutine(IEStoryDefeat());
    }

    private IEnumerator IEStoryDefeat()
    {
        bool isStoryOver = false;
        // The life is spent before the check, so a save with 1 life reaches 0 here and takes the
        // story-over path.
        storyBundle.value.life--;
        storyBundle.value.isBeforeFail = true;
        storyBundle.value.musicState = MUSIC_STATE.Fail;
        if (storyBundle.value.life <= 0)
        {
            // On Hard and above the story save is dropped. Easier difficulties are left with 1
            // life and full hp, but still end on the story-over panel.
            if (storyBundle.value.difficult >= STORY_DIFFICULT.Hard)
            {
                storyBundle.value.isHaveStory = false;
            }
            else
            {
                storyBundle.value.life = 1;
                storyBundle.value.hp = storyBundle.value.maxHp;
            }

            isStoryOver = true;
            storyBundle.SaveStory();
        }

        yield return new WaitForSeconds(0.5f);

        var talker = Instantiate(talkerPrefab);
        bool isEndStory = false;
        storyBundle.StoryDefeat();
        talker.SetupStory(isBGM: false, isShowSkip: false, onEndTalk: () => isEndStory = true);
        yield return new WaitForEndOfFrame();
        talker.StartStory();

        // Polls each frame until the talker's end callback sets the flag. Only then is the talker
        // destroyed.
        while (!isEndStory)
            yield return null;

        Destroy(talker.gameObject);
        yield return new WaitForSeconds(0.5f);

        if (isStoryOver)
        {
            storyOverPanel.SetActive(true);
        }
        else
        {
            // A defeat that is not story over refills hp and saves here, because the save above
            // ran only on the story-over path.
            storyBundle.value.hp = storyBundle.value.maxHp;
            storyBundle.SaveStory();
            menuWindow.SetActive(true);
            StartCoroutine(IESubmit());
        }
    }

    private IEnumerator IESubmit()
    {
        // Return is checked once per frame. The confirm sound plays before the fade, and the scene
        // loads in the fade's completion callback.
        while (true)
        {
            if (Input.GetKeyDown(KeyCode.Return))
                break;

            yield return null;
        }
        confirm.Play();
        Fader.Instance.FadeOut(() =>
        {
            SceneManager.LoadScene("StoryMain");
        });
    }
}
