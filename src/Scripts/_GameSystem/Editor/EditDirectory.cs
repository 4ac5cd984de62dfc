/*
 * Modal file picker for the editor. Open lists sheet names from a directory or folder names,
 * registers the window, and starts a coroutine that maps Enter to confirm and Escape to cancel. A
 * click on an entry copies its name into the input field, and a double click confirms. Confirm
 * checks the typed name against the listed names: saving over an existing name first asks in a
 * popup, and loading a missing name shows an error. Otherwise the callback gets the name, and
 * Close removes the entries, the window registration and the coroutine.
 */
using UnityEngine;
using UnityEngine.UI;

using TMPro;

using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class EditDirectory : Singleton<EditDirectory>
{
    public enum EXTENTION
    {
        File, Directory
    }

    public enum TYPE
    {
        Save, Load
    }

    [SerializeField] private GameObject panel;

    [Header("File Bar")]
    [SerializeField] private Transform fileParent = null;
    [SerializeField] private EditFile filePrefab;

    [Header("Context")]
    [SerializeField] private Text titleText = null;
    [SerializeField] private TMP_Text confirmText = null;
    [SerializeField] private TMP_InputField inputField = null;

    private System.Action<string> onSelectFile = null;

    private Coroutine update = null;

    private TYPE type;

    private string[] names;

    private List<EditFile> fileList;

    private bool isCancel;

    private void Awake()
    {
        base.Awake();

        // Hides the template entry, so only the copies made in Open show.
        filePrefab.gameObject.SetActive(false);
        fileList = new List<EditFile>();
    }

    public void Open(string titleName, string confirm, TYPE type, EXTENTION extention, bool isCancel, System.Action<string> onSelectFile)
    {
        Open(titleName, confirm, string.Empty, string.Empty, type, extention, isCancel, onSelectFile);
    }

    public void Open(string titleName, string confirm, string directory, TYPE type, EXTENTION extention, bool isCancel, System.Action<string> onSelectFile)
    {
        Open(titleName, confirm, directory, string.Empty, type, extention, isCancel, onSelectFile);
    }

    public void Open(string titleName, string confirm, string directory, string fieldName, TYPE type, EXTENTION extention, bool isCancel, System.Action<string> onSelectFile)
    {
        inputField.text = fieldName;
        titleText.text = titleName;
        confirmText.text = confirm;
        this.onSelectFile = onSelectFile;
        this.type = type;
        this.isCancel = isCancel;

        // The directory argument is only used for file listings; folder listings ignore it.
        switch(extention)
        {
            case EXTENTION.File:
                names = MusicDB.GetSheetNames(directory);
                break;
            case EXTENTION.Directory:
                names = MusicDB.GetFolderNames();
                break;
        }

        foreach(var fileName in names)
        {
            var file = Instantiate(filePrefab, fileParent);
            file.gameObject.SetActive(true);
            file.Setup(fileName, OnSelected);
            fileList.Add(file);
        }

        inputField.text = fieldName;

        Windows.OpenWindow(gameObject);

        panel.SetActive(true);

        update = StartCoroutine(IEUpdate());
    }

    private void Close()
    {
        foreach(var file in fileList)
            Destroy(file.gameObject);

        fileList.Clear();
        onSelectFile = null;

        Windows.CloseWindow(gameObject);

        StopCoroutine(update);

        panel.SetActive(false);
    }

    private IEnumerator IEUpdate()
    {
        while(true)
        {
            if(Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
                OnConfirm();
            else if(Input.GetKeyDown(KeyCode.Escape))
                OnCancel();

            yield return null;
        }
    }

    /// <summary>
    /// A single click only fills the field; a double click confirms at once.
    /// </summary>
    private void OnSelected(string fileName, bool isDoubleClick)
    {
        inputField.text = fileName;
        if(isDoubleClick)
            OnConfirm();
    }

    public void OnConfirm()
    {
        string fileName = inputField.text;
        // An empty field does nothing, so the picker stays open.
        if(string.IsNullOrEmpty(fileName))
            return;

        switch(type)
        {
            case TYPE.Save:
                Save(fileName);
                break;
            case TYPE.Load:
                Load(fileName);
                break;
        }
    }

    public void OnCancel()
    {
        // When cancelling is not allowed, Escape and the cancel button do nothing, and the user
        // must confirm a name.
        if(isCancel)
        {
            onSelectFile?.Invoke(string.Empty);
            Close();
        }
    }

    private void Save(string fileName)
    {
        // Compared with the names listed by the last Open, using exact, case-sensitive string
        // equality. Popup answer 0, the first button, confirms the overwrite; the other answer
        // leaves the picker open.
        if(names.Contains(fileName))
        {
            Popup.Instance.Show($"{fileName}이(가) 이미 있습니다.\n바꾸시겠습니까?", "예", "아니요", (index) =>
               {
                   if(index == 0)
                   {
                       onSelectFile?.Invoke(fileName);
                       Close();
                   }
               });
        }
        else
        {
            onSelectFile?.Invoke(fileName);
            Close();
        }
    }

    private void Load(string fileName)
    {
        if(names.Contains(fileName))
        {
            onSelectFile?.Invoke(fileName);
            Close();
        }
        else
            SystemPopup.Instance.Show($"{fileName}은(는) 존재하지 않습니다.");
    }
}
