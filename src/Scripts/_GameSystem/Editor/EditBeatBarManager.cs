using UnityEngine;

using BMSCore;
using BMSCore.Data;
using BMSCore.MusicGame;
using UnityEngine.UI;

using TMPro;

public class EditBeatBarManager : BeatBarManager
{
}
