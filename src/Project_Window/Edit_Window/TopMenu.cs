/*
 * Routes top-menu commands from two sources into the FileMenu and EditMenu index switches, which
 * act on EditGenerator and its bundle. One source is the dropdown contents' onSelectedMenu events;
 * the other is Left Ctrl keyboard shortcuts. A blind object covers the menu while music plays and
 * is hidden again on pause or stop.
 */
using UnityEngine;

public class TopMenu : Singleton<TopMenu>
{
    [SerializeField]
    private GameObject topBlind;
    [SerializeField]
    private TopMenuContent[] menuContents;

    private void Start()
    {
        Music.Instance.onPlayMusic += () => topBlind.SetActive(true);
        Music.Instance.onPauseMusic += () => topBlind.SetActive(false);
        Music.Instance.onStopMusic += () => topBlind.SetActive(false);

        foreach (var menu in menuContents)
        {
            menu.onSelectedMenu += OnSelectMenu;
        }
    }
    private void Update()
    {
        // Shortcuts work only while Left Ctrl is held, music is loaded and not playing, and no
        // window is showing. The else-if chain handles at most one key per frame, and the first
        // match wins.
        if(Input.GetKey(KeyCode.LeftControl)
            && Music.Instance.isSetMusic
            && !Music.Instance.isPlaying
            && !Windows.isShowing)
        {
            // Keys use the same indexes as the menu entries. W is 0 (select music), N is 1 (new
            // sheet), O is 2 (load), S is 3 (save), and Q and E are Edit entries 0 and 1.
            if(Input.GetKeyDown(KeyCode.W))
            {
                FileMenu(0);
            }
            else if (Input.GetKeyDown(KeyCode.N))
            {
                FileMenu(1);
            }
            else if (Input.GetKeyDown(KeyCode.O))
            {
                FileMenu(2);
            }
            else if (Input.GetKeyDown(KeyCode.S))
            {
                // Holding Left Shift as well picks index 4, AnotherSaveSheet, instead of a plain
                // save.
                FileMenu(Input.GetKey(KeyCode.LeftShift) ? 4 : 3);
            }
            else if (Input.GetKeyDown(KeyCode.Q))
            {
                EditMenu(0);
            }
            else if (Input.GetKeyDown(KeyCode.E))
            {
                EditMenu(1);
            }
        }
    }
    /// <summary>
    /// The index is the element position passed from TopMenuContent.OnSelectedElement. Any other
    /// TOP_MENU value is ignored.
    /// </summary>
    private void OnSelectMenu(TOP_MENU menu, int index)
    {
        switch (menu)
        {
            case TOP_MENU.File:
                FileMenu(index);
                break;
            case TOP_MENU.Edit:
                EditMenu(index);
                break;
        }
    }

    /// <summary>
    /// An index outside 0 to 4 matches no case and does nothing.
    /// </summary>
    private void FileMenu(int index)
    {
        switch(index)
        {
            case 0:
                EditGenerator.Instance.OnSelectMusic(true);
                break;
            case 1:
                EditGenerator.Instance.bundle.CreateNewSheet();
                break;
            case 2:
                EditGenerator.Instance.bundle.LoadSheet(null);
                break;
            case 3:
                EditGenerator.Instance.bundle.SaveSheet(null);
                break;
            case 4:
                EditGenerator.Instance.bundle.AnotherSaveSheet(null);
                break;
        }
    }
    private void EditMenu(int index)
    {
        switch (index)
        {
            case 0:
                EditGenerator.Instance.bundle.ChangeMusicInfo(false, null);
                break;
            case 1:
                EditGenerator.Instance.ClearAllNote();
                break;
        }
    }
}
