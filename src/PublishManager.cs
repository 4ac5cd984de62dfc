/*
 * On start, writes the Init process flag as an integer to VersionBundle's flag file, launches the
 * updater, then quits half a second later through an Invoke by name.
 */
using System.IO;
using UnityEngine;
using UnityEngine.UI;

using DALTENIA.Version;

public class PublishManager : MonoBehaviour
{
    private void Start()
    {
        using(StreamWriter writer = new StreamWriter(VersionBundle.flagPath))
            writer.Write((int)ProcessFlag.Init);
        
        Windows.StartUpdater();

        Invoke("Quit", 0.5f);
    }
    private void Quit()
    {
        Application.Quit();
    }
}
