/*
 * Brightens a sprite whenever an explosion is announced on the event bus, then fades it each frame
 * back toward a floor value.
 */
using UnityEngine;


public class ExplosionSpriteLuminator : MonoBehaviour {
	[SerializeField] SpriteRenderer m_spriteRenderer;
	float m_alpha;
	[SerializeField] float m_baseAlpha;
	[SerializeField] float m_explosionRadiusMultiplier;
	[SerializeField] float m_vanishSpeed;
	[SerializeField] float m_maxAlpha;
	void Start () {
		EventManager.Attach<ExplosionOccuredEvent>(OnExplosionOccurred);
	}

    void OnDestroy()
    {
        EventManager.Detach<ExplosionOccuredEvent>(OnExplosionOccurred);
    }

	void OnExplosionOccurred(ExplosionOccuredEvent e)
	{
		// Adds radius times multiplier, capped at m_maxAlpha. For example, radius 10 with
		// multiplier 0.02 adds 0.2.
		m_alpha+=e.explosionRadius*m_explosionRadiusMultiplier;
		m_alpha = Mathf.Min(m_alpha,m_maxAlpha);
	}
	
	// Update is called once per frame
	void Update () {
		// Fades at m_vanishSpeed per second, never below m_baseAlpha.
		m_alpha-=Time.deltaTime*m_vanishSpeed;
		m_alpha = Mathf.Max(m_alpha,m_baseAlpha);
		Color color = m_spriteRenderer.color;
		color.a = m_alpha;
		m_spriteRenderer.color = color;
	}
}
