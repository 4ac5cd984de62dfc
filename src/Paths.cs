/*
 * Builds paths under the Music folder inside the data directory and holds the key and folder names
 * of older save data.
 */
using UnityEngine;

public static class Paths
{
    public static string rootMusicPath = Application.dataPath + "/Music";
    public static string GetMusicFolderPath(string directory)
    {
        return rootMusicPath + '/' + directory;
    }
    public static string GetMusicFilePath(string directory, string fileName, string extention)
    {
        // Joins parts with '/', so GetMusicFilePath("A", "b", "ogg") yields rootMusicPath +
        // "/A/b.ogg"; the arguments are not checked.
        return rootMusicPath + '/' + directory + '/' + fileName + "." + extention;
    }

    // 구버전에서 사용하던 유저 데이터 폴더들.
    public static string KEY_SAVE_CLOSET        = "USER_CLOSET";
    public static string KEY_SAVE_STORY         = "USER_STORY";
    public static string KEY_SAVE_RECORD        = "USER_RECORD";
    public static string KEY_SAVE_ARCHIVEMENT   = "USER_ARCHIVEMENT";
    public static string FOLDER_SAVE_DATA       = "SaveData";
}
