/*
 * Shows a newly unlocked blueprint's ship image and localized name, stores that name under the
 * "NewShip" PlayerPrefs key, and unloads the cached sprite on close. blueprint must be set before
 * Start.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI.Popup {
	public class BlueprintUnlockPopup : Popup {

		[SerializeField]
		private Text m_shipnameText;

		[SerializeField]
		private Image m_shipimage;

		public Data.Blueprint blueprint;

		void Start() {
			m_shipimage.sprite = ShipSpriteCache.Load(blueprint.name, null, m_shipimage);
			m_shipnameText.text = BehaviourSingleton<Utils.Localizer>.Instance.Convert(blueprint.bpName);
			PlayerPrefs.SetString ("NewShip", blueprint.bpName);
		}

		public override void Close()
		{
			ShipSpriteCache.UnloadSprite (m_shipimage.sprite);
			base.Close ();
		}
	}
}
