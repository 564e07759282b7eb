/*
 * Sets the Animator's playback speed to a random 0.8–1.2 factor at start.
 */
using UnityEngine;

public class SparkleAnimationRandomizer : MonoBehaviour {
	private void Start () {
	    GetComponent<Animator>().speed = Random.Range(0.8f, 1.2f);
	}
}
