// Stand-in for I2 Localization's LocalizationManager, ScriptLocalization and Localize (I2.Loc), written for this build: see README.
// The language source is the data file Resources/I2Languages.json: {"languages":[{"name","code"}...],"terms":{term:{code:text}}}.
// A term with no translation in the current language comes back empty.
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

namespace I2.Loc
{
	public delegate void OnLocalizeCallback();

	public static class LocalizationManager
	{
		class Language { public string name; public string code; }
		class Source { public List<Language> languages = new List<Language>(); public Dictionary<string, Dictionary<string, string>> terms = new Dictionary<string, Dictionary<string, string>>(); }

		static Source source;
		static Language current;

		public static event OnLocalizeCallback OnLocalizeEvent;

		static Source Data
		{
			get
			{
				if (source != null) return source;
				TextAsset asset = Resources.Load<TextAsset>("I2Languages");
				source = asset == null ? new Source() : JsonConvert.DeserializeObject<Source>(asset.text) ?? new Source();
				if (asset == null) Debug.LogError("I2 Localization: language source Resources/I2Languages not found");
				current = source.languages.Count > 0 ? source.languages[0] : null;
				return source;
			}
		}

		public static string CurrentLanguage
		{
			get { return Data != null && current != null ? current.name : string.Empty; }
			set
			{
				Language l = Data.languages.Find(x => x.name == value) ?? Data.languages.Find(x => x.code == value);
				if (l == null) { Debug.LogWarning("I2 Localization: no language " + value); return; }
				bool changed = l != current;
				current = l;
				if (changed && OnLocalizeEvent != null) OnLocalizeEvent();
			}
		}

		public static string CurrentLanguageCode { get { return Data != null && current != null ? current.code : string.Empty; } }

		public static List<string> GetAllLanguages() { return Data.languages.ConvertAll(l => l.name); }

		/// <summary>
		/// fixForRTL is ignored in this stub, unlike I2 Localization, which fixes right-to-left
		/// text for display when it is true.
		/// </summary>
		public static string GetTermTranslation(string term, bool fixForRTL = false)
		{
			Dictionary<string, string> row;
			string text;
			if (term != null && Data.terms.TryGetValue(term, out row) && current != null && row.TryGetValue(current.code, out text) && !string.IsNullOrEmpty(text))
				return text;
			return string.Empty;
		}
	}

	public static class ScriptLocalization
	{
		public static string Get(string term, bool fixForRTL = false) { return LocalizationManager.GetTermTranslation(term, fixForRTL); }
	}

	public class Localize : MonoBehaviour
	{
		public static string MainTranslation;
	}
}
