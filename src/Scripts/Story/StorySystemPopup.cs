/*
 * Registers itself in Instance2 as well as the base instance, and freezes or resumes its
 * "SystemPopup" animation state when NoteGenerator reports a pause or unpause.
 */
using UnityEngine;

public class StorySystemPopup : SystemPopup
{
    public static StorySystemPopup Instance2 { get; private set; }

    /// <summary>
    /// Declared with new, so it hides the base method; it still calls base.Awake before registering
    /// itself.
    /// </summary>
    protected new void Awake()
    {
        base.Awake();
        Instance2 = this;
    }

    protected new void Start()
    {
        base.Start();
        // Needs NoteGenerator.Instance to exist by the time this Start runs.
        NoteGenerator.Instance.onPauseGame += OnPuaseGame;
        NoteGenerator.Instance.onUnpauseGame += OnUnpauseGame;
    }

    private void OnPuaseGame()
    {
        anim["SystemPopup"].speed = 0;
    }

    private void OnUnpauseGame()
    {
        anim["SystemPopup"].speed = 1;
    }
}
