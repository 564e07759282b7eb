/*
 * Draws a beam between two points with a line renderer and keeps one muzzle-flash object and one
 * hit-effect object as children, each created on first use. SetPoints places them. Each Update
 * makes the beam's alpha flicker, can randomize its width, and redraws it from the stored points.
 */
using UnityEngine;

public class LaserEffect : Effect {
	[SerializeField] private GameObject m_muzzleFlashPrefab;
	[SerializeField] private GameObject m_hitEffectPrefab;
	[SerializeField] private float m_flickerMin;
	[SerializeField] private float m_flickerMax;
	[SerializeField] private bool m_randomWidth;
	[SerializeField] private float m_minWidth;
	[SerializeField] private float m_maxWidth;
	[SerializeField] private bool m_randomizeSide;
	private GameObject m_muzzleFlash;
	private GameObject m_hitEffect;
	[SerializeField] private LineRenderer m_lineRenderer;
	Vector3 m_startPosition;

	Vector3 m_endPosition;
	protected virtual void SetEndPoint(Vector3 end){
		if(!m_hitEffect)
		{
			m_hitEffect = Instantiate(m_hitEffectPrefab);
			m_hitEffect.transform.parent = transform;
		}
		m_hitEffect.transform.position = end;
		m_muzzleFlash.gameObject.SetActive(true);
		m_endPosition = end;
	}
	protected virtual void SetStartPoint(Vector3 start)
	{
        transform.position = start;
		if(!m_muzzleFlash)
		{
			m_muzzleFlash = Instantiate(m_muzzleFlashPrefab);
			m_muzzleFlash.transform.parent = transform;
		}
		m_muzzleFlash.transform.position = start;
		m_muzzleFlash.gameObject.SetActive(true);

		m_startPosition = start;
	}

	void OnEnable(){
		// Zeroes both line ends each time the object is enabled.
		m_lineRenderer.SetPosition(0,Vector3.zero);
		m_lineRenderer.SetPosition(1,Vector3.zero);
	}
	public void SetPoints(Vector3 start, Vector3 end)
	{
		start.z-=Z_DEPTH;
		end.z-=Z_DEPTH;
		// Start must be set before end, because SetEndPoint activates the muzzle flash that
		// SetStartPoint creates on first use.
		SetStartPoint(start);
		SetEndPoint(end);
		Vector3 dir = (end-start).normalized;
		float angle = Mathf.Atan2(dir.y,dir.x)*Mathf.Rad2Deg;
		// Subtracting 90 turns the flash's local up axis onto the beam. A beam along +x gives
		// angle 0 and a rotation of -90 degrees.
		m_muzzleFlash.transform.rotation = Quaternion.Euler(0,0,angle - 90);
		m_startPosition = start;
	}
	protected override void Update () {
		base.Update();
		Vector3 dir = (m_endPosition - m_startPosition).normalized;
		float angle = Mathf.Atan2(dir.y,dir.x)*Mathf.Rad2Deg;
		if(m_muzzleFlash != null)
		{
			m_muzzleFlash.transform.rotation = Quaternion.Euler(0,0,angle - 90);
		}
		float len = (m_endPosition-m_startPosition).magnitude;
		// Tiles the texture once per 40 units of length, so an 80-unit beam repeats it twice.
		m_lineRenderer.material.mainTextureScale = new Vector2(len/40,1);
		Color color = new Color(1,1,1,Random.Range(m_flickerMin,m_flickerMax));
		m_lineRenderer.SetColors(color,color);
		if(m_randomWidth)
		{
			float width = Random.Range(m_minWidth,m_maxWidth);
			if(m_randomizeSide && Random.value>0.5f)
			{
				width = -width;
			}
			m_lineRenderer.SetWidth(width,width);
		}
		if(m_hitEffect!=null){
			m_hitEffect.transform.position = m_endPosition;
		}
		// Index 0 holds the end and index 1 the start.
		m_lineRenderer.SetPosition(1,m_startPosition);
		m_lineRenderer.SetPosition(0,m_endPosition);
	}
}
