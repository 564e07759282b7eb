/*
 * Sets a random Z rotation of 0 to 359 whole degrees at start.
 */
using UnityEngine;

public class RandomRotator:MonoBehaviour
{
	void Start()
	{
		gameObject.transform.eulerAngles = new Vector3(0,0,Random.Range(0,360));
	}
}
