/*
 * Wobbles this object's rotation over time, swinging its X and Y tilt between -45 and 45 degrees.
 */
using UnityEngine;

public class BuildLightRotator : MonoBehaviour {
	[SerializeField] private Vector2 m_rotation;
	[SerializeField] private float m_speed = 0.1f;
	
	void Update () {
		m_rotation.x+=m_speed*Time.deltaTime;
		m_rotation.y+=m_speed*Time.deltaTime;
		transform.rotation = Quaternion.Euler(Mathf.Sin(m_rotation.x)*45,Mathf.Cos(m_rotation.y)*45,0);
	}
}
