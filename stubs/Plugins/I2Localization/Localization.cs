// Stand-in for the I2 Localization package: terms looked up in the current language of the language
// source shipped with the game (Resources/I2Languages.json: {"Language": {"Term": "Text", ...}, ...}).
using System.Collections.Generic;
using System.Text.Json;
using UnityEngine;

namespace I2.Loc
{
	public static class LocalizationManager
	{
		static Dictionary<string, Dictionary<string, string>> s_sources;

		internal static Dictionary<string, Dictionary<string, string>> Sources
		{
			get
			{
				if (s_sources == null)
				{
					TextAsset asset = Resources.Load("I2Languages") as TextAsset;
					s_sources = asset != null
						? JsonSerializer.Deserialize<Dictionary<string, Dictionary<string, string>>>(asset.text)
						: new Dictionary<string, Dictionary<string, string>>();
				}
				return s_sources;
			}
		}

		// The first language of the source; null when no source shipped.
		public static string CurrentLanguage
		{
			get { foreach (string language in Sources.Keys) return language; return null; }
		}
	}

	public static class ScriptLocalization
	{
		// An unknown term reads as empty.
		public static string Get(string term)
		{
			string language = LocalizationManager.CurrentLanguage;
			string text;
			if (term != null && language != null && LocalizationManager.Sources[language].TryGetValue(term, out text))
				return text;
			return string.Empty;
		}
	}
}
