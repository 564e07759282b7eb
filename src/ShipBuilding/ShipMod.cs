/*
 * Shows a ship part's sprite and normal map, loaded by the name in `sprite` through
 * ShipSpriteCache. Load keeps the assets it already had whenever the cache returns null. Unload
 * clears the renderer and hands the assets it was showing back to the cache.
 */
using ShipBuilding.Modules;
using UnityEngine;

namespace ShipBuilding
{
    public class ShipMod : MonoBehaviour
    {
        public string sprite;

        [SerializeField]
        private SpriteRenderer m_spriteRenderer;
        private Sprite m_sprite;
        private Texture2D m_normalMap;

        public void Load()
        {
            Sprite loadSprite = ShipSpriteCache.Load( sprite, m_spriteRenderer );
            Texture2D loadNormal = ShipSpriteCache.LoadNormal( sprite, m_spriteRenderer );

            // A null result leaves the previously loaded asset in place, so a failed load keeps
            // the last good sprite or normal map.
            if( loadSprite != null )
            {
                m_sprite = loadSprite;
            }

            if( loadNormal != null )
            {
                m_normalMap = loadNormal;
            }

            m_spriteRenderer.sprite = m_sprite;
            // "_BumpMap" is the normal-map texture property of Unity's standard shaders.
            m_spriteRenderer.material.SetTexture( "_BumpMap", m_normalMap );
        }

        public void Unload()
        {
            // The assets are read from the renderer before it is cleared, so what is actually
            // shown is what gets released.
            Sprite spr = m_spriteRenderer.sprite;
            Texture2D tex = (Texture2D)m_spriteRenderer.material.GetTexture( "_BumpMap" );
            m_spriteRenderer.sprite = null;
            m_spriteRenderer.material.SetTexture( "_BumpMap", null );
            m_sprite = null;
            m_normalMap = null;
            ShipSpriteCache.UnloadSprite( spr );
            ShipSpriteCache.UnloadTexture( tex );
        }

        internal Sprite GetSprite()
        {
            // This returns null after Unload or before any successful Load.
            return m_sprite;
        }
    }
}
