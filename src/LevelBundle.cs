/*
 * XML-serializable record of a named bundle of levels, each level pairing a name with its
 * CustomBattleData. XmlSerializer needs the parameterless constructors.
 */
using UnityEngine;



[System.Serializable]
public class LevelBundle
{
	/// <summary>
	/// XmlSerializer runs the default constructor first, so these initial values remain when the
	/// XML lacks an element.
	/// </summary>
	public string bundleName = "Bundle";

	public string bundleAuthor = "Alex Example";

	public string bundleVersion = "1.0";

	public string bundleDescription;

	public Level[] levels;

	[System.Serializable]
	public class Level
	{
		public string levelName;

		public CustomBattleData levelData;

		public Level(string levelName, CustomBattleData levelData)
		{
			this.levelName = levelName;
			this.levelData = levelData;
		}

		/// <summary>
		/// Required by XmlSerializer when it builds Level entries.
		/// </summary>
		public Level(){}
	}

	public LevelBundle(string bundleName, string bundleAuthor, string bundleVersion, string bundleDescription, Level[] levels)
	{
		this.bundleName = bundleName;
		this.bundleAuthor = bundleAuthor;
		this.bundleVersion = bundleVersion;
		this.bundleDescription = bundleDescription;
		this.levels = levels;
	}

	public LevelBundle(){}
}
