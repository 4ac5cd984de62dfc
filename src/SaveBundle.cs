/*
 * Base for save assets that keep a value of type T in PlayerPrefs as encrypted JSON under a key.
 * Init moves an older save file into PlayerPrefs, then Load creates or reads the value and passes
 * it Save and Load as callbacks, so the value can persist or reload itself.
 */
using UnityEngine;
using System.IO;

public abstract class SaveBundle<T> : ScriptableObject
   where T : class, IBundle, new()
{
    public T value;
    protected string key;

    /// <summary>
    /// Must run before Save or Load, since both use key. The old file's trimmed text is stored as
    /// read, and then the file is deleted.
    /// </summary>
    public virtual void Init(string key, string beforeFile)
    {
        this.key = key;

        // 이전 데이터를 읽고, 삭제함.
        string path = Path.Combine(Application.dataPath, Paths.FOLDER_SAVE_DATA, beforeFile);
        if (File.Exists(path))
        {
            using (StreamReader reader = new StreamReader(path))
            {
                string data = reader.ReadToEnd().Trim();
                PlayerPrefs.SetString(key, data);
            }

            File.Delete(path);
        }

        // 로드.
        Load();
    }
    protected void Save()
    {
        string json = JsonUtility.ToJson(value, true);
        json = CryptManager.Encrypt(json);

        PlayerPrefs.SetString(key, json);
    }
    protected virtual void Load()
    {
        // A missing key first saves a default T, so the read below always finds stored data.
        if (!PlayerPrefs.HasKey(key))
        {
            Debug.Log("Create new save file : " + typeof(T).FullName);
            value = new T();

            Save();
        }

        // 불러오고, 버튼 이벤트를 등록.
        value = LoadFromJson();

        // 버튼 이벤트 등록.
        value.RegestedEvent(Save, Load);
    }
    protected T LoadFromJson()
    {
        return LoadFromJson<T>(key);
    }
    /// <summary>
    /// Any failure in decryption or parsing returns a new default object instead of throwing.
    /// </summary>
    protected static TType LoadFromJson<TType>(string key) 
        where TType : class, new()
    {
        try
        {
            string text = CryptManager.Decrypt(PlayerPrefs.GetString(key));
            return JsonUtility.FromJson<TType>(text);
        }
        catch
        {
            return new TType();
        }
    }
}
