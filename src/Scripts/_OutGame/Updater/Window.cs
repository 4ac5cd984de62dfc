/*
 * Tracks open modal windows in a shared static list, so isShowing is true while any window is
 * registered. It also launches the updater executable from the update folder under the game root
 * and waits for it.
 */
using UnityEngine;

using System.Collections.Generic;

using DALTENIA.Version;
using System.Diagnostics;

using System.IO;

public static class Windows
{
    public static bool isShowing { get => openWindows.Count > 0; }

    public static List<GameObject> openWindows = new List<GameObject>();

    public static void OpenWindow(GameObject window)
    {
        openWindows.Add(window);
    }

    public static void CloseWindow(GameObject window)
    {
        // Remove drops only one entry, so a window opened twice stays registered after one close.
        openWindows.Remove(window);
    }

    public static void StartUpdater()
    {
        string folderPath = Path.Combine(VersionBundle.rootGamePath, "DALTENIA_Update");
        string fileName = "DALTENIA_Launcher.exe";

        var process = new Process();
        var startInfo = new ProcessStartInfo();

        startInfo.FileName = Path.Combine(folderPath, fileName);
        startInfo.WorkingDirectory = folderPath;
        startInfo.UseShellExecute = false;
        process.EnableRaisingEvents = false;
        process.StartInfo = startInfo;
        process.Start();

        // Blocks the calling thread until the launcher process ends.
        process.WaitForExit();
        process.Close();
    }
}
