/*
 * Starts the serialized music track through the shared AudioManager at start.
 */
using UnityEngine;
using Audio;
using Utils;

namespace Unibill.Demo {
	public class MusicStarter : MonoBehaviour {

		[SerializeField]
		AudioManager.Music m_musicType;

		void Start() {
			BehaviourSingleton<AudioManager>.Instance.PlayMusic(m_musicType,false,true);
		}

	}

}
