/*
 * Validates a typed nickname and a chosen gender before sending the name to the server. Start
 * loads the name filters from the NickFilter resource. TryName checks gender, length, spaces and
 * then the filters, in that order. Every rejection goes through NameFailed, which shows an error
 * that Update fades out after two seconds.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Newtonsoft.Json;
using DG.Tweening;

public class NicknamePrompt : NonPersistentSingleton<NicknamePrompt> {

	[SerializeField]
	private GameObject m_promptWindow;
	[SerializeField]
	private GameObject m_question;
	[SerializeField]
	private GameObject m_confirmButton;

	private Button m_confirmScript;
	private InputField m_inputField;
	[SerializeField]
	private Text m_errorText;

	[SerializeField]
	private CanvasGroup m_errorGroup;

	private float m_errorTimer;

	private List<string> m_blackList = new List<string>();
	private List<string> m_brownList = new List<string>();

	private PlayerData.Genders m_chosenGender;

	void Start () {
		m_confirmScript = m_confirmButton.GetComponent<Button>();
		m_inputField = m_promptWindow.GetComponent<InputField>();

		var filterJSON = JsonConvert.DeserializeObject<Dictionary<string,List<string>>>(Resources.Load<TextAsset>("NickFilter").text);
		m_blackList = filterJSON["BlackList"];
		m_brownList = filterJSON["BrownList"];
		// These words join the exact-match list, so a name may contain them but may not be one of
		// them.
		m_brownList.Add("default");
		m_brownList.Add("null");
		m_brownList.Add("training drone");
		m_brownList.Add("nil");

		FirstTimeFlow.Instance.ShowDialog();
	}

	public void NameFailed(string error) {
		m_errorText.text = error;
		// Each failure restarts the two-second countdown, so repeated errors keep the message on
		// screen.
		m_errorTimer = 2;
		m_errorGroup.DOFade(1, 0.3f);
	}

	void Update() {
		if (m_errorTimer > 0) {
			m_errorTimer -= Time.deltaTime;
			if (m_errorTimer <= 0)
				m_errorGroup.DOFade(0, 0.3f);
		}
	}

	public void SetGender(PlayerData.Genders gender) {
		m_chosenGender = gender;
	}

	public void TryName() {
		if (m_chosenGender == PlayerData.Genders.None) {
			NameFailed ("Choose gender");
			return;
		}
		string nickname = m_inputField.text;
		// Accepted lengths are 3 to 16 characters.
		if(nickname.Length <= 2) {
			NameFailed ("Name too short!");
		}
		else if (nickname.Length > 16) {
			NameFailed ("Name too long!");
		} else if (nickname.Contains (" ")) {
			NameFailed ("Name cannot contain a space!");
		} else {
			// Lowercasing and digit swaps make look-alike spellings hit the filters: "D3f4ul7"
			// becomes "default" and matches the exact-match list. Because the result is lowercase,
			// a filter entry can only match if it is lowercase too.
			string normalized = nickname.ToLower ();
			normalized = normalized.Replace ("1", "i");
			normalized = normalized.Replace ("3", "e");
			normalized = normalized.Replace ("4", "a");
			normalized = normalized.Replace ("5", "s");
			normalized = normalized.Replace ("7", "t");

			// Black list entries reject any name that contains them, while brown list entries
			// reject only a name equal to them.
			for (int i = 0; i < m_blackList.Count; i++) {
				if (normalized.Contains (m_blackList[i])) {
					NameFailed ("Name must not contain " + m_blackList[i]);
					return;
				}
			}
			for (int i = 0; i < m_brownList.Count; i++) {
				if (normalized.Equals(m_brownList[i])) {
					NameFailed ("Name must not be " + m_brownList[i]);
					return;
				}
			}

			PlayerData.gender = m_chosenGender;
			Achievements.Instance.Set("gender", (int)m_chosenGender);

			UI.Popup.PopupManager.Instance.ShowLoadPopup ();

            // The name is sent as typed, not in its normalized form.
            ServerManager.Instance.SetNickname (nickname);
		}
	}
}
