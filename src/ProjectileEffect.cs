/*
 * Draws a fixed-length segment that travels from start to end over the effect's lifetime. A muzzle
 * flash shows briefly at the start, and a pooled hit effect spawns at the segment's head on
 * arrival. EffectManager spawns it and then calls SetPoints; Update derives the segment from the
 * remaining lifetime.
 */
using UnityEngine;
using System.Collections.Generic;

public class ProjectileEffect : Effect {
	[SerializeField] protected GameObject m_muzzleFlashPrefab;
	[SerializeField] protected Effect m_hitEffectPrefab;
	[SerializeField] protected float m_projectileLength = 6;
	[SerializeField] protected float m_muzzleFlashStayDelay = 0.1f;
	protected GameObject m_muzzleFlash;
	protected GameObject m_hitEffect;
	[SerializeField] protected LineRenderer m_lineRenderer;
	protected Vector3 m_startPosition;
	protected Vector3 m_endPosition;
	protected Vector3 m_projectileVector;
	protected float m_totalLength;
	bool m_hitSomething = true;

    [SerializeField]
    float m_pitchChange;

    [SerializeField]
    List<AudioClip> m_whizSounds;
    [SerializeField]
    bool m_playWhizAlways;

    public bool hitSomething
    {
        get { return m_hitSomething; }
        set { m_hitSomething = value; }
    }

	public override void Spawned()
	{
		// Plays a whiz sound on about one spawn in ten, or every time when m_playWhizAlways is
		// set, with a random pitch offset within ±m_pitchChange.
		if(Random.value<0.1f || m_playWhizAlways)
		{
            BehaviourSingleton<Audio.AudioManager>.Instance.Play(Audio.AudioManager.Channel.SoundEffectsImpact, m_whizSounds, Random.Range(-m_pitchChange, m_pitchChange));
		}
	}

	protected virtual void SetEndPoint(Vector3 end){
		m_endPosition = end;
	}

	protected virtual void SetStartPoint(Vector3 start)
	{
        m_startPosition = start;
		transform.position = start;
		if(!m_muzzleFlash)
		{
			m_muzzleFlash = Instantiate(m_muzzleFlashPrefab);
			m_muzzleFlash.transform.parent = transform;
		}
		m_muzzleFlash.transform.position = start;
		m_muzzleFlash.gameObject.SetActive(true);
	}
	public void SetPoints(Vector3 start, Vector3 end)
	{
		start.z-=Z_DEPTH;
		end.z-=Z_DEPTH;
		SetStartPoint(start);
		SetEndPoint(end);

		Vector3 dir = (end-start).normalized;
		float angle = Mathf.Atan2(dir.y,dir.x)*Mathf.Rad2Deg;
		m_muzzleFlash.transform.rotation = Quaternion.Euler(0,0,angle - 90);

		m_projectileVector = (end-start).normalized;
		// The tail travels the distance minus the length, so the head ends exactly at the end
		// point. Distance 26 and length 6 give 20; at half life the tail is at 10 and the head at
		// 16.
		m_totalLength = (end-start).magnitude-m_projectileLength;
		m_startPosition = start;
		m_endPosition = end;
	}
	protected override void Update () {
		base.Update();

		// Hides the flash once m_muzzleFlashStayDelay has passed; lifetime 0.5 with delay 0.1
		// hides it below 0.4 remaining.
		if(m_currentLifetime<m_lifetime-m_muzzleFlashStayDelay)
		{
			m_muzzleFlash.gameObject.SetActive(false);
		}
		float lifeRatio = 1-m_currentLifetime/m_lifetime;
		Vector3 p1 = m_startPosition+m_projectileVector*(lifeRatio)*(m_totalLength);
		Vector3 p0 = m_startPosition+m_projectileVector*(lifeRatio)*(m_totalLength)+m_projectileLength*m_projectileVector;
		m_lineRenderer.SetPosition(1,p1);
		m_lineRenderer.SetPosition(0,p0);
		// Shows the line only when the distance is at least twice the segment length.
		m_lineRenderer.enabled = m_projectileLength <= m_totalLength;
		// base.Update has already deactivated the object this frame, so this runs at most once per
		// flight. Setting hitSomething to false skips the impact.
		if(m_currentLifetime<=0 && m_hitSomething)
		{
			Effect hitEffect = EffectManager.Instance.Spawn(m_hitEffectPrefab,p0);
			if(hitEffect!=null){
				Vector3 dir = (m_endPosition - m_startPosition).normalized;
				float angle = Mathf.Atan2(dir.y,dir.x)*Mathf.Rad2Deg;
				hitEffect.transform.rotation = Quaternion.Euler(0,0,angle - 90);
			}
		}

	}
}
