using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

namespace Utils
{
    /// <summary>
    /// Class responsible for localizing users to their devices terms.
    /// </summary>
    public class Localizer : BehaviourSingleton<Localizer>
    {
        private const string FILENAME = "Languages/English/localization";

        [SerializeField]
        private List<LangData> m_languages = new List<LangData>();

		private LangData m_languageData;

		public class LocalizeTextsEvent : EventManager.IEvent
		{
		}

		public class LangData
		{
			public string lang;
			public Dictionary<string, string> strings;
		}

		protected override void Awake()
		{
			base.Awake();
			// Loading is skipped when the base Awake has marked this instance destroyed.
			if (!m_isDestroyed)
			{
				try
				{
					// Resources.Load returns null for a missing file, so reading text throws and
					// English is loaded instead; that second load has no fallback.
					LoadFile(Application.systemLanguage.ToString());
				}
				catch (Exception)
				{
					LoadFile("English");
				}

                // Set language to sysLang if found else first in list
                LangData dataToSet = null;

                string wantedLang = Application.systemLanguage.ToString();
                foreach (var langData in m_languages)
                {
                    // Case-insensitive match; if several entries match, the last one wins.
                    if (langData.lang.ToLowerInvariant().Equals(wantedLang.ToLowerInvariant()))
                    {
                        dataToSet = langData;
                    }
                }

                if (dataToSet == null)
                {
                    // This is the first entry in the list: one set in the inspector if any,
                    // otherwise the file just loaded.
                    dataToSet = m_languages[0];
                }

                m_languageData = dataToSet;
                EventManager.Send(new LocalizeTextsEvent());
			}
		}

		public void LoadFile(string language)
		{
			TextAsset targetFile = Resources.Load<TextAsset>("Languages/" + language + "/localization");

			XmlDocument xmldoc = new XmlDocument();
			// A null resolver stops external entities and DTDs from being fetched.
			xmldoc.XmlResolver = null;
			xmldoc.LoadXml(targetFile.text);

			Dictionary<string, string> tempDictionary = new Dictionary<string, string>();

			DebugWrapper.Log("xml node count " + xmldoc.DocumentElement.ChildNodes.Count);
			foreach (XmlNode node in xmldoc.DocumentElement.ChildNodes)
			{
				// if it isn't an element, continue to the next node.
				if (node.NodeType != XmlNodeType.Element)
				{
					continue;
				}

				// Only the first child's value is used; an element with no children throws here.
				XmlNode valueNode = node.ChildNodes[0];

				// save the name and value of the dictionary.
				tempDictionary[node.Attributes["name"].Value] = valueNode.Value;
			}

			// Add language data to langlist
			LangData langData = new LangData();
			langData.lang = language;
			langData.strings = tempDictionary;
			m_languages.Add(langData);
		}

		/// <summary>
		/// Replaces localized %VARIABLES% to their correct textual counterparts.
		/// </summary>
		/// <param name="str"></param>
		/// <returns></returns>
		public string Convert(string str)
		{
			string txt = str;
			foreach (var kvp in m_languageData.strings)
			{
				// Replacements run in dictionary order, so a value containing another key may be
				// replaced again.
				txt = txt.Replace(kvp.Key, kvp.Value);
			}

			// Applied after the table, so a table entry for %PLAYER% takes precedence.
			txt = txt.Replace("%PLAYER%", PlayerData.nickname);

			return txt;
		}
	}
}
