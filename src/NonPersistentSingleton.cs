using UnityEngine;

/// <summary>
/// A singleton that lives in one scene only: the instance is the one of the scene loaded last.
/// </summary>
public class NonPersistentSingleton<T> : MonoBehaviour where T : MonoBehaviour
{
    private static T s_instance;

    public static T Instance
    {
        get
        {
            if (s_instance == null)
            {
                s_instance = FindObjectOfType<T>();
            }
            return s_instance;
        }
    }

    protected virtual void Awake()
    {
        s_instance = this as T;
    }
}
