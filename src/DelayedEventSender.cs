/*
 * From Start, counts delay down by each frame's deltaTime; once it drops below zero it calls send
 * once and destroys its own GameObject.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// Send an event with delay
/// </summary>
public class DelayedEventSender : MonoBehaviour 
{
	public EventManager.IEvent evnt;
	public System.Action send;
	public float delay;
	
	void Start () {
		StartCoroutine(SendEventCoroutine());
	}
	
	IEnumerator SendEventCoroutine() {
		while(true) {
			delay -= Time.deltaTime;
			if(delay < 0) {
				send();
				Destroy(gameObject);
				break;
			}
			yield return new WaitForEndOfFrame();
		}
	}
}
