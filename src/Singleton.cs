using UnityEngine;

public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
    private static T instance;

    public static T Instance
    {
        get
        {
            // 아직 깨어나지 않았으면 씬에서 찾음
            if (instance == null)
            {
                instance = FindObjectOfType<T>();
            }

            return instance;
        }
    }

    protected virtual void Awake()
    {
        // 새로 만들어진 오브젝트가 인스턴스가 됨
        instance = this as T;
    }
}
