/*
 * Scrolls the credits on its own and then closes: each frame the vertical position drops by
 * deltaTime over m_scrollTime until it passes -1. Starting from StartRolling's 2 with a 2 s scroll
 * time, this takes 6 s. StopScrolling freezes the scroll and prevents the automatic close.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI.Popup {
	public class Credits : Popup {

		[SerializeField]
		private ScrollRect m_scrollRect;
		[SerializeField]
		private Text m_text;

		private bool m_scrolling = true;
		private float m_scrollPos = 1.5f;

		[SerializeField]
		private float m_scrollTime = 2;

		void Update() {
			if (m_scrolling) {
				if (m_scrollPos > -1) {
					m_scrollPos -= Time.deltaTime / m_scrollTime;
					m_scrollRect.normalizedPosition = new Vector2 (0, m_scrollPos);
				} else {
					Close ();
				}
			}
		}

		public void StopScrolling() {
			m_scrolling = false;
		}

		internal void StartRolling ()
		{
			m_text.text = Resources.Load<TextAsset>("credits").text;
			m_scrollPos = 2;
			m_scrolling = true;
		}
	}
}
