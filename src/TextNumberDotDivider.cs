/*
 * Each frame, if the label's text differs from the last result, rewrites it with a comma after
 * every third character counted from the right, then remembers that result.
 */
using UnityEngine;
using UnityEngine.UI;

public class TextNumberDotDivider : MonoBehaviour {
	Text m_text;
	string m_lastText;

	private void Start () {
		m_text = GetComponent<Text>();
	}
	
	// Update is called once per frame
	private void Update () {
		if (!m_text.text.Equals(m_lastText)) {
			m_text.text = Convert(m_text.text);
			m_lastText = m_text.text;
		}
	}

	public static string Convert(string str)
	{
		string result = "";
		// iii counts characters from the right, so 1234567 becomes 1,234,567, and 1234 becomes
		// 1,234.
		int iii = 1;

		string subStr = "";
		for (int i = str.Length - 1; i >= 0; i--)
		{
			subStr = str.Substring(i, 1);
			result = subStr + (iii == 4 ?  "," : "") + result;
			if (iii == 4)
				iii = 1;
			iii++;
		}

		return result;
	}
}
