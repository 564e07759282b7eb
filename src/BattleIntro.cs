/*
 * Sets up the pre-battle intro with both ships' sprites, normal maps and names, then removes the
 * intro and its world animator after four seconds. Init does all the work and needs the serialized
 * renderers and texts to be assigned.
 */
using UnityEngine;

public class BattleIntro : NonPersistentSingleton<BattleIntro>
{
	[SerializeField]
	private Animator m_worldAnimator;
	[SerializeField]
	private SpriteRenderer m_enemySprite;
	[SerializeField]
	private SpriteRenderer m_playerSprite;
	[SerializeField]
    private UnityEngine.UI.Text m_enemyNameText;
    [SerializeField]
    private UnityEngine.UI.Text m_playerNameText;

    public void Init(string enemySprite, string enemyNormal, string playerSprite, string playerNormal, string enemyName, string playerName)
    {
        Sprite enemyShipSprite = ShipSpriteCache.Load(enemySprite, m_enemySprite, null);
        Texture2D enemyNormalMap = ShipSpriteCache.LoadNormal(enemyNormal, m_enemySprite);

        Sprite playerShipSprite = ShipSpriteCache.Load(playerSprite, m_playerSprite, null);
        Texture2D playerNormalMap = ShipSpriteCache.LoadNormal(playerNormal, m_playerSprite);

        m_playerSprite.sprite = playerShipSprite;
        // The normal map is set as _BumpMap on the renderer's material, which Unity copies per
        // renderer, so the two ships keep separate maps.
        m_playerSprite.material.SetTexture("_BumpMap", playerNormalMap);
        m_enemySprite.sprite = enemyShipSprite;
        m_enemySprite.material.SetTexture("_BumpMap", enemyNormalMap);

        m_enemyNameText.text = enemyName;
        m_playerNameText.text = playerName;

        Destroy(gameObject, 4f);
        Destroy(m_worldAnimator.gameObject, 4f);
    }
}
