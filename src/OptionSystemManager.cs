/*
 * After confirmation on the first popup button, reinitialises the story bundle with the story save
 * key and file name.
 */
using UnityEngine;

public class OptionSystemManager : MenuWindow
{
    [SerializeField] private Popup popup;

    public void OnSystemRemoved()
    {
        popup.Show("<경고>\n데이터 파일을 삭제할까요?", "예", "아니오", (index) =>
        {
            if (index == 0)
                BundlePackage.storyBundle.Init(Paths.KEY_SAVE_STORY, "Story.lordetra");
        });
    }
}
