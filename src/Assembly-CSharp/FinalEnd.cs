/*
 * Loads the scene named Title in place of the current one when OnGoTitle is called.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using EpicToonFX;

public class FinalEnd : MonoBehaviour
{
    public void OnGoTitle()
    {
        SceneManager.LoadScene("Title");
    }
}
