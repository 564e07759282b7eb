using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Hands out the sprites kept outside the scenes (league logos and the like), loaded once by name
/// from Resources and cached.
/// </summary>
public class BundleLoadTest : BehaviourSingleton<BundleLoadTest>
{
    [SerializeField]
    private string m_folder = "Sprites";

    private readonly Dictionary<string, Sprite> m_sprites = new Dictionary<string, Sprite>();

    /// <summary>
    /// The sprite of that name, or null (with a warning) when there is none.
    /// </summary>
    public Sprite GetSprite(string name)
    {
        Sprite sprite;
        if (!m_sprites.TryGetValue(name, out sprite) || sprite == null)
        {
            sprite = Resources.Load<Sprite>(m_folder + "/" + name);
            if (sprite == null)
            {
                Debug.LogWarning("BundleLoadTest: no sprite " + name);
                return null;
            }
            m_sprites[name] = sprite;
        }
        return sprite;
    }
}
