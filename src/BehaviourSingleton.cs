using UnityEngine;

/// <summary>
/// A persistent scene singleton: the first instance survives scene loads, a later duplicate is marked
/// destroyed and removed.
/// </summary>
public class BehaviourSingleton<T> : MonoBehaviour where T : MonoBehaviour
{
    private static T s_instance;

    protected bool m_isDestroyed;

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
        if (s_instance != null && s_instance != this)
        {
            m_isDestroyed = true;
            Destroy(gameObject);
            return;
        }
        s_instance = this as T;
        DontDestroyOnLoad(gameObject);
    }
}
