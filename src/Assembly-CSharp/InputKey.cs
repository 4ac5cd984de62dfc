/*
 * Holds two key bindings, main and sub, each pairing a Unity KeyCode with a prefsKey string.
 */
using UnityEngine;

public class InputKey
{
    public Group main;
    public Group sub;

    public class Group
    {
        public KeyCode key;
        public string prefsKey;
        public Group(KeyCode key, string prefsKey)
        {
            this.key = key;
            this.prefsKey = prefsKey;
        }
    }
}
