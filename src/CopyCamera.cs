using UnityEngine;

public class CopyCamera : MonoBehaviour {
    [SerializeField]
	private Camera m_cameraToCopy;
	
	// Update is called once per frame
	private void Update () {
		transform.position = m_cameraToCopy.transform.position;
		// Copies only position and orthographic size every frame, not rotation or other camera
		// settings.
		GetComponent<Camera>().orthographicSize = m_cameraToCopy.orthographicSize;
	}
}
