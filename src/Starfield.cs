/*
 * Fills a particle system with randomly placed stars and scrolls them against the camera's motion
 * each frame, making a parallax backdrop that follows the camera. Start builds the stars once.
 * Update re-centres the object on the camera, shifts every star by the camera's movement, and
 * wraps stars that leave the square back to its border.
 */
using UnityEngine;
using System.Collections.Generic;

public class Starfield : MonoBehaviour
{
	[SerializeField]
	private int m_starCount = 250;
	[SerializeField]
	private float m_movementMultiplier = 4;
	[SerializeField]
	private float m_starMinSize;
	[SerializeField]
	private float m_starMaxSize;
	[SerializeField]
	private List<Color> m_starColors = new List<Color>();
	[SerializeField]
	private bool m_rotate;

	private ParticleSystem.Particle[] m_points;
	private Rect m_rect;

	private Vector3 m_oldCamPos;
	private float m_oldCamSize;

	private const float STAR_DEPTH = 20f;

	private void Start()
	{
		// Stars live in an 80-unit square running from -40 to 40 on x and y.
		m_rect = new Rect(-40,-40,80,80);
		// The first frame's parallax starts from where the camera is, not from the origin.
		m_oldCamPos = Camera.main.transform.position;

		CreateStars();
	}

	private void CreateStars()
	{
		m_points = new ParticleSystem.Particle[m_starCount];

		for (int i = 0; i < m_starCount; i++)
		{
			m_points[i].position = new Vector3(
				m_rect.x + m_rect.width * Random.value,
				m_rect.y + m_rect.height * Random.value,
				STAR_DEPTH);
			m_points[i].size = Random.Range(m_starMinSize, m_starMaxSize);
			m_points[i].color = m_starColors[Random.Range(0,m_starColors.Count)];
			if(m_rotate)
			{
				m_points[i].rotation = Random.Range(-180f,180f);
			}
		}

		GetComponent<ParticleSystem>().SetParticles(m_points, m_points.Length);
	}

	private void Update()
	{
		Vector3 cameraPos = Camera.main.transform.position;
		cameraPos.z = 0;
		transform.position = cameraPos;

		Vector3 camDelta = (cameraPos - m_oldCamPos) * m_movementMultiplier;
		m_oldCamPos = cameraPos;
		camDelta.z = 0;

		for (int i = 0; i < m_starCount; i++)
		{
			Vector3 pos = m_points[i].position;

			// A star that has left the square gets a random spot, then one randomly chosen axis is
			// snapped to an edge, so the star reappears at the border.
			if(!m_rect.Contains(pos))
			{
				pos.x = Random.Range(m_rect.x, m_rect.x+m_rect.width);
				pos.y = Random.Range(m_rect.y, m_rect.y + m_rect.height);

				if(Random.value > 0.5f)
				{
					pos.x = (Random.value>0.5f)? m_rect.x : m_rect.x + m_rect.width;
				}
				else
				{
					pos.y = (Random.value>0.5f)? m_rect.y : m_rect.y + m_rect.height;
				}

				m_points[i].position = pos;
			}

			// Larger stars move more: with a multiplier of 4, a one-unit camera step shifts a star
			// of half the maximum size by 2 units the other way.
			m_points[i].position -= camDelta*(m_points[i].size/m_starMaxSize);
		}

		GetComponent<ParticleSystem>().SetParticles(m_points, m_points.Length);
	}
}
