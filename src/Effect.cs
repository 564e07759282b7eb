/*
 * Base for pooled visual effects: each frame it moves onto an optional follow target, counts its
 * remaining lifetime down and deactivates itself at zero, which makes it free for reuse by the
 * pool.
 */
using UnityEngine;

public class Effect : MonoBehaviour {
	public const float Z_DEPTH = 5f;
	[SerializeField] protected float m_lifetime;
	protected float m_currentLifetime;
	public void SetLifetime(float time)
	{
		m_currentLifetime = time;
	}
	public void ResetLifetime()
	{
		m_currentLifetime = m_lifetime;
	}
	protected virtual void Update () {
		if(follow != null)
		{
			transform.position = follow.transform.position;
		}
		m_currentLifetime-=Time.deltaTime;
		if(m_currentLifetime<=0)
		{
			gameObject.SetActive(false);
		}
	}

    public Transform follow;

	public virtual void Spawned()
	{
	}

    
}
