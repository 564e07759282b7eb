/*
 * Animates an engine's flare and streak sprites each frame. Each is rescaled from its stored
 * original scale by a random 0.8–1.2 jitter and a boost factor. UpdateBurn tweens both colours and
 * sets whether that factor ramps up or down, while Update forces alpha to 1 every frame.
 */
using UnityEngine;
using DG.Tweening;

public class EngineAnimator : MonoBehaviour {
	[SerializeField] private SpriteRenderer m_flareSpriteRenderer;
	[SerializeField] private SpriteRenderer m_streakSpriteRenderer;
	[SerializeField] private Vector3 m_originalFlareScale;
	[SerializeField] private Vector3 m_originalStreakScale;

	[SerializeField] private Color m_normalColor;
	[SerializeField] private Color m_burnColor;

	private bool m_rampScale;
	private float m_additionScale = 1;
	void Update(){
		float jitterX = Random.Range(0.8f,1.2f);
		float jitterY = jitterX;
		float alpha = 1f;
		// The boost factor moves by one per second and is clamped to 1–2. For example, one second
		// of burning from 1 reaches 2, so the flare's width can peak at 1.2 × 2 = 2.4 times the
		// original.
		m_additionScale+=m_rampScale?Time.deltaTime:-Time.deltaTime;
		m_additionScale = Mathf.Clamp(m_additionScale,1,2);

		Color color = m_flareSpriteRenderer.color;
		color.a = alpha;
		m_flareSpriteRenderer.color = color;
		// Resetting the world rotation keeps the flare upright whatever the parent's rotation.
		m_flareSpriteRenderer.transform.rotation = Quaternion.identity;
		Vector3 flareScale = m_flareSpriteRenderer.transform.localScale;
		flareScale.x = m_originalFlareScale.x*jitterX*m_additionScale;
		flareScale.y = m_originalFlareScale.y*jitterY*m_additionScale;
		m_flareSpriteRenderer.transform.localScale = flareScale;

		// The flare used one jitter for both axes, so it keeps its proportions; the streak draws x
		// and y separately and stretches unevenly.
		jitterX = Random.Range(0.8f,1.2f);
		jitterY = Random.Range(0.8f,1.2f);

		Vector3 streakScale = m_streakSpriteRenderer.transform.localScale;
		streakScale.x = m_originalStreakScale.x*jitterX*m_additionScale;
		streakScale.y = m_originalStreakScale.y*jitterY*m_additionScale;
		m_streakSpriteRenderer.transform.localScale = streakScale;

		color = m_streakSpriteRenderer.color;
		color.a = alpha;
		m_streakSpriteRenderer.color = color;
	}

	public void UpdateBurn(bool isBurning) {
		if(isBurning){
			m_streakSpriteRenderer.DOColor(m_burnColor,0.3f);
			m_flareSpriteRenderer.DOColor(m_burnColor,0.3f);
			m_rampScale = true;
		} else {
			m_streakSpriteRenderer.DOColor(m_normalColor,0.4f);
			m_flareSpriteRenderer.DOColor(m_normalColor,0.4f);
			m_rampScale = false;
		}

	}
}
