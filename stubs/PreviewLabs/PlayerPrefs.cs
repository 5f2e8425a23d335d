// Stand-in for PreviewLabs.PlayerPrefs: string preferences kept in PlayerPrefs.txt in
// Application.persistentDataPath, one "key=value" line each (both escaped). The file is read on
// first use and written after every change.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace PreviewLabs
{
	public static class PlayerPrefs
	{
		static Dictionary<string, string> sValues;

		static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt"); } }

		static Dictionary<string, string> Values
		{
			get
			{
				if (sValues == null)
				{
					sValues = new Dictionary<string, string>();
					if (File.Exists(FilePath))
					{
						foreach (string line in File.ReadAllLines(FilePath))
						{
							int split = line.IndexOf('=');
							if (split > 0)
								sValues[Uri.UnescapeDataString(line.Substring(0, split))] = Uri.UnescapeDataString(line.Substring(split + 1));
						}
					}
				}
				return sValues;
			}
		}

		static void Save()
		{
			List<string> lines = new List<string>();
			foreach (KeyValuePair<string, string> kv in Values)
				lines.Add(Uri.EscapeDataString(kv.Key) + "=" + Uri.EscapeDataString(kv.Value ?? ""));
			Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
			File.WriteAllLines(FilePath, lines);
		}

		public static void SetString(string key, string value)
		{
			Values[key] = value;
			// This stub writes the whole file again on every SetString, while
			// PreviewLabs.PlayerPrefs keeps changes in memory until Flush is called.
			Save();
		}

		public static string GetString(string key, string defaultValue)
		{
			string value;
			return Values.TryGetValue(key, out value) ? value : defaultValue;
		}

		public static void DeleteAll()
		{
			Values.Clear();
			Save();
		}
	}
}
