/*
 * Copies the version string from Settings into the assigned Text once at start.
 */
using UnityEngine;
using UnityEngine.UI;

public class VersionNumberText : MonoBehaviour {
    [SerializeField]
    private Text m_text;
	
	private void Start () {
        m_text.text = Settings.Instance.applicationVersionHACK;
	}
}
