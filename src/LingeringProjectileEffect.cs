/*
 * Projectile variant drawn as one full-length line from start to end that fades out. Its pooled
 * hit effect is spawned at the end point as soon as the points are set, not on arrival.
 */
using UnityEngine;

public class LingeringProjectileEffect : ProjectileEffect {

	Effect m_hit;
	public override void Spawned ()
	{
		base.Spawned ();
		m_lineRenderer.SetPosition(1,m_startPosition);
		m_lineRenderer.SetPosition(0,m_endPosition);
	}
	protected override void SetEndPoint (Vector3 end)
	{
		base.SetEndPoint (end);
		m_hit = EffectManager.Instance.Spawn(m_hitEffectPrefab,end);
	}
	/// <summary>
	/// Does not call base.Update, so ProjectileEffect's travelling segment and arrival hit are
	/// skipped. Alpha follows the remaining share of lifetime: lifetime 1 with 0.25 left gives
	/// 0.25.
	/// </summary>
	protected override void Update ()
	{
		if(follow!=null)
		{
			transform.position = follow.transform.position;
		}
		m_currentLifetime-=Time.deltaTime;
		if(m_currentLifetime<=0)
		{
			gameObject.SetActive(false);
		}
		if(m_currentLifetime<m_lifetime-m_muzzleFlashStayDelay)
		{
			m_muzzleFlash.gameObject.SetActive(false);
		}
		float lifeRatio = m_currentLifetime/m_lifetime;
		Color color = new Color(1f,1f,1f,lifeRatio);
		m_lineRenderer.SetColors(color,color);
		if(m_hit != null){
			m_hit.transform.position = m_endPosition;
		}
		m_lineRenderer.enabled = m_currentLifetime>0;
	}

}
