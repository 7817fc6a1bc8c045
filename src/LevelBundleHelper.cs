/*
 * Packs separate level XML files into one bundle file, and reads bundles back. createBundle
 * deserializes each level, wraps them in a LevelBundle, and serializes it to savePath. loadBundle
 * reverses this. Both readers use settings that forbid DTDs and disable external resolution.
 */
using System.Collections.Generic;

using UnityEngine;

using System.IO;

using System.Xml;

using System.Xml.Serialization;



public static class LevelBundleHelper
{
	private static XmlReaderSettings createSafeReaderSettings()
	{
		XmlReaderSettings settings = new XmlReaderSettings ();
		// A document containing a DOCTYPE throws instead of having its entities expanded.
		settings.DtdProcessing = DtdProcessing.Prohibit;
		settings.XmlResolver = null;
		return settings;
	}

	public static bool createBundle(string bundleName, string bundleDescription, string[] levelPaths, string savePath)
	{
		List<LevelBundle.Level> levels = new List<LevelBundle.Level> ();

		for (int i = 0; i < levelPaths.Length; i ++) {
			// The extra types let the serializer handle the nested object and terrain entries.
			XmlSerializer xmlSerializer = new XmlSerializer (typeof(CustomBattleData), new System.Type[] { typeof(CustomBattleData.CustomBattleObject), typeof(CustomBattleData.CustomTerrainData) });

			using (StreamReader streamReader = new StreamReader(levelPaths[i]))
			using (XmlReader reader = XmlReader.Create (streamReader, createSafeReaderSettings ())) {
				CustomBattleData customBattleData = (CustomBattleData)xmlSerializer.Deserialize (reader);

				// Names are positional, not taken from the file: the third path becomes "Level-3".
				levels.Add (new LevelBundle.Level ("Level-" + (i + 1), customBattleData));
			}
		}

		// Author and version are fixed strings, not parameters.
		LevelBundle bundle = new LevelBundle (bundleName, "Alex Example", "1.0", bundleDescription, levels.ToArray());

		XmlSerializer bundleSerializer = new XmlSerializer (typeof(LevelBundle));

		using (StreamWriter streamWriter = new StreamWriter(savePath)) 
		{
			bundleSerializer.Serialize (streamWriter, bundle);
		}

		// Returns true on every path that completes; unreadable files or invalid XML throw
		// instead.
		return true;
	}

	public static LevelBundle loadBundle(string path)
	{
		XmlSerializer xmlSerializer = new XmlSerializer (typeof(LevelBundle), new System.Type[] { typeof(LevelBundle.Level), typeof(CustomBattleData), typeof(CustomBattleData.CustomBattleObject), typeof(CustomBattleData.CustomTerrainData) });

		using (StreamReader streamReader = new StreamReader(path)) 
		using (XmlReader reader = XmlReader.Create (streamReader, createSafeReaderSettings ()))
		{
			// Returning inside the using blocks still disposes both readers.
			return (LevelBundle)xmlSerializer.Deserialize (reader);
		}
	}
}
