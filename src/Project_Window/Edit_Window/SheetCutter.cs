/*
 * Loads an edit bundle by folder name and sets it up in Music. It then tries, for each MODE from
 * Messi up to Count, the sheet named "fileName mode". For every sheet that loads, notes inside the
 * cut window are removed, later notes are moved earlier by the window's length, and the sheet is
 * saved back to the folder.
 */
using System.Collections.Generic;
using UnityEngine;

public class SheetCutter : MonoBehaviour
{
    [SerializeField]
    private string folderName;
    [SerializeField]
    private string fileName;
    [SerializeField]
    private double startMiliSec;
    [SerializeField]
    private double endMiliSec;
    private EditMusicBundle bundle;
    private void Start()
    {
        MusicDB.LoadEditBundle(folderName, OnLoadBundle);
    }
    private void OnLoadBundle(EditMusicBundle bundle)
    {
        this.bundle = bundle;
        Music.Instance.SetupMusic(bundle);
        for(var mode = MODE.Messi; mode < MODE.Count; mode++)
        {
            if(bundle.sheet.Load(folderName, $"{fileName} {mode}"))
            {
                Debug.Log("로드 완료 : " + Music.Instance.isSetMusic);
                NoteCutting();
            }
        }
    }
    private void NoteCutting()
    {
        // Original count, kept for the final log of how many notes were dropped.
        var prev = bundle.sheet.notes.Length;
        double notePerMiliSec = Music.Instance.notePerMilliSec;
        List<NoteData> front = new List<NoteData>();
        List<NoteData> back = new List<NoteData>();
        for(var i = 0; i < bundle.sheet.notes.Length; i++)
        {
            var note = bundle.sheet.notes[i];
            // Notes before the start are kept as they are. Notes at or after the end minus one
            // note length are shifted. Notes in between are dropped. For example, with start
            // 10000, end 20000 and notePerMilliSec 500, a head at 19600 is kept and moved to 9600,
            // while a head at 15000 is dropped.
            if(note.headMilliSec < startMiliSec)
            {
                front.Add(note);
            }
            else if(note.headMilliSec >= endMiliSec - notePerMiliSec)
            {
                back.Add(note);
            }
        }
        var delta = endMiliSec - startMiliSec;
        for (var i = 0; i < back.Count; i++)
        {
            var note = back[i];
            note.headMilliSec -= delta;
            note.tailMilliSec -= delta;
            back[i] = note;
        }
        var list = new List<NoteData>();
        list.AddRange(front);
        list.AddRange(back);
        // Front then back preserves each part's original order from the sheet array.
        bundle.sheet.notes = list.ToArray();
        bundle.sheet.Save(folderName);
        Debug.Log("노트 커팅 완료! : " + (prev - bundle.sheet.notes.Length));
    }
}
