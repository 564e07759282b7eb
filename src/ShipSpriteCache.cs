/*
 * Loads ship sprites and normal maps from Resources once per path and counts how often each asset
 * has been handed out, so a shared asset is unloaded only when its last holder releases it. Load
 * and LoadNormal go through Acquire, which looks the path up in s_assets and raises the count in
 * s_users. UnloadSprite and UnloadTexture go through Release, which lowers the count and, at the
 * last user, drops both entries and calls Resources.UnloadAsset. Each successful Load or
 * LoadNormal needs one matching Unload, or the asset stays loaded.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Ship and ship-mod art from Resources/Ships: the sprite "Ships/&lt;name&gt;" and its normal map
/// "Ships/&lt;name&gt;_normal". Assets are shared and counted per user; the last Unload frees them.
/// A missing asset gives null, and callers keep what they had.
/// </summary>
public static class ShipSpriteCache
{
    private const string PATH = "Ships/";
    private const string NORMAL_SUFFIX = "_normal";

    /// <summary>
    /// Maps a full path to its loaded asset; an entry whose asset Unity reports as destroyed is
    /// reloaded by Acquire.
    /// </summary>
    private static readonly Dictionary<string, Object> s_assets = new Dictionary<string, Object>();
    /// <summary>
    /// Number of handed-out references per asset; the 0 written on first load is raised straight
    /// away, so a stored count is at least 1.
    /// </summary>
    private static readonly Dictionary<Object, int> s_users = new Dictionary<Object, int>();

    public static Sprite Load(string name, SpriteRenderer renderer, Image image = null)
    {
        Sprite sprite = Acquire<Sprite>(PATH + name);
        if (sprite != null)
        {
            if (renderer != null)
            {
                renderer.sprite = sprite;
            }
            if (image != null)
            {
                image.sprite = sprite;
            }
        }
        return sprite;
    }

    public static Texture2D LoadNormal(string name, SpriteRenderer renderer)
    {
        Texture2D normal = Acquire<Texture2D>(PATH + name + NORMAL_SUFFIX);
        if (normal != null && renderer != null)
        {
            // Reading renderer.material gives this renderer its own material instance, so the
            // normal map does not reach other renderers.
            renderer.material.SetTexture("_BumpMap", normal);
        }
        return normal;
    }

    public static void UnloadSprite(Sprite sprite)
    {
        Release(sprite);
    }

    public static void UnloadTexture(Texture2D texture)
    {
        Release(texture);
    }

    private static T Acquire<T>(string path) where T : Object
    {
        if (string.IsNullOrEmpty(path))
        {
            return null;
        }

        Object asset;
        if (!s_assets.TryGetValue(path, out asset) || asset == null)
        {
            asset = Resources.Load<T>(path);
            if (asset == null)
            {
                return null;
            }
            s_assets[path] = asset;
            s_users[asset] = 0;
        }

        s_users[asset]++;
        return asset as T;
    }

    private static void Release(Object asset)
    {
        int users;
        if (asset == null || !s_users.TryGetValue(asset, out users))
        {
            return;
        }

        // With a count of 2, the first Release leaves 1 and keeps the asset; the second removes
        // the entries and unloads it.
        if (users > 1)
        {
            s_users[asset] = users - 1;
            return;
        }

        s_users.Remove(asset);
        foreach (KeyValuePair<string, Object> pair in s_assets)
        {
            if (pair.Value == asset)
            {
                s_assets.Remove(pair.Key);
                break;
            }
        }
        Resources.UnloadAsset(asset);
    }
}
