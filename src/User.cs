/*
 * Holds player settings in a lazily created singleton whose setters clamp each value, persist it
 * to PlayerPrefs and recompute derived static values. Instance loads the stored values through
 * those setters, so SyncMilliSec and NoteSyncHeight are set only once Instance has been read.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "User", menuName = "LORDETRA/User", order = 1)]
public class User : ScriptableObject
{
	private static readonly string KEY_USER_SPEED = "USER_SPEED";
	private static readonly string KEY_BEAT_SNAP = "BEAT_SNAP";
	private static readonly string KEY_SYNC_OFFSET = "SYNC_OFFSET_VALUE";
	private static readonly string KEY_NOTE_OFFSET = "NOTE_OFFSET_VALUE";

	public static readonly float MIN_USER_SPEED = 1f;
	public static readonly float MAX_USER_SPEED = 8f;

	public static readonly int MIN_SYNC_OFFSET = -90;
	public static readonly int MAX_SYNC_OFFSET = 90;

	public static readonly int MIN_NOTE_OFFSET = -90;
	public static readonly int MAX_NOTE_OFFSET = 90;

	private readonly double OFFSET_MILLISEC = 3.3340000000000005;

	private static User instance;
	public static User Instance
    {
        get
        {
            if (instance == null)
            {
                instance = CreateInstance<User>();
				// Assigning through the properties also writes each loaded value back to
				// PlayerPrefs.
				instance.UserSpeed = PlayerPrefs.GetFloat(KEY_USER_SPEED, 3f);
				instance.BeatSnap = PlayerPrefs.GetInt(KEY_BEAT_SNAP, 1);

				instance.SyncOffset = PlayerPrefs.GetInt(KEY_SYNC_OFFSET, 0);
				instance.NoteOffset = PlayerPrefs.GetInt(KEY_NOTE_OFFSET, 0);
			}

            return instance;
        }
    }

	private float userSpeed;
	public float UserSpeed
    {
		get { return userSpeed; }
		set
        {
			// Clamps to 1–8, then rounds to one decimal: 3.46 becomes 3.5 and 9 becomes 8.
			userSpeed = Mathf.Clamp(value, MIN_USER_SPEED, MAX_USER_SPEED); userSpeed = (int)Mathf.Round(userSpeed * 10) * 0.1f;
			PlayerPrefs.SetFloat(KEY_USER_SPEED, userSpeed);
        }
    }

	private int beatSnap;
	public int BeatSnap
    {
        get { return beatSnap; }
        // No range check, unlike the other settings.
        set { beatSnap = value; PlayerPrefs.SetInt(KEY_BEAT_SNAP, value); }
    }

	private int syncOffset;
	public int SyncOffset
    {
		get { return syncOffset; }
		set
        {
			syncOffset = Mathf.Clamp(value, MIN_SYNC_OFFSET, MAX_SYNC_OFFSET);
			// Offset steps scale by OFFSET_MILLISEC: an offset of 30 gives about 100.02.
			SyncMilliSec = syncOffset * OFFSET_MILLISEC;
			PlayerPrefs.SetInt(KEY_SYNC_OFFSET, syncOffset);
        }
    }
	/// <summary>
	/// Static, so every reader sees the value from the last SyncOffset assignment.
	/// </summary>
	public static double SyncMilliSec { get; private set; } 

	private int noteOffset;
	public int NoteOffset
    {
		get { return noteOffset; }
		set
        {
			noteOffset = Mathf.Clamp(value, MIN_NOTE_OFFSET, MAX_NOTE_OFFSET);
			// Same scaling, then divided by 1000 and multiplied by the negated FIXED_BEAT_HEIGHT,
			// so the height has the opposite sign to the offset times FIXED_BEAT_HEIGHT.
			NoteSyncHeight = (float)(noteOffset * OFFSET_MILLISEC / 1000d * -Music.FIXED_BEAT_HEIGHT);
			PlayerPrefs.SetInt(KEY_NOTE_OFFSET, noteOffset);
        }
    }
	public static float NoteSyncHeight { get; private set; }

	/** 선택한 노래 번들 */
	public MusicBundle selectedBundle;

	public bool isStoryMode;

	public void Check()
    {
    }
}
