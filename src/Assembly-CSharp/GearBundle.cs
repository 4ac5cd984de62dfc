/*
 * Serializable data record grouping the base graphics, preview line, judge bar, note sprites and
 * sound clips for one gear skin, picked out by its gearID.
 */
using UnityEngine;

[System.Serializable]
public class GearBundle
{
    [Header("Gear")]
    public SKIN_MEMBER gearID;
    public GearBack gearBasement;
    public GearBase gearBase;

    [Header("Preview")]
    public Sprite previewLine;

    [Header("JudgeBar")]
    public Sprite judgeBarNormal;
    public Sprite judgeBarCircle;

    [Header("Note")]
    public Sprite[] singleNote;
    public Sprite[] longNote;
    public Sprite[] singleNoteC;
    public Sprite[] longNoteC;

    [Header("Audio")]
    public GearAudio audio;

    [System.Serializable]
    public class GearAudio
    {
        public AudioClip equip;
        public AudioClip fullCombo;
        public AudioClip gameOver;
    }
}
