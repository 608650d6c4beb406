/*
 * Keeps construction, economy and troop state as XML strings in PlayerPrefs, loads it once into
 * StaticGameUtility, and writes it back from the live scene. Change calls set a pending flag and
 * start a coroutine that, after a delay unless forced, saves locally and sends the same XML
 * through NetworkManager. Export writes numbered level files that updateDictionary indexes and
 * Import reads back.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Xml.Serialization;
using System.IO;
using networkConfig;

public class SaveGameStateManager : MonoBehaviour {

	public const string constructionFilename = "construction_data";
	private const string sketchFilename = "sketch_";
	public const string economyFilename = "economy_data";
	public const string troopFilename = "troop_data";
	public const string opponentConstructionFilename = "opponent_data";
	/// <summary>
	/// When set, LoadState does not fall back to the bundled initial data even if nothing is saved.
	/// </summary>
	public bool useOpponents;

	public class TroopData {
		public List<TroopHousingModel > troopHousings = new List<TroopHousingModel>();
	}

	public class UpgradeData {
		public List<TroopUpgradeModel> troopUpgrades = new List<TroopUpgradeModel>();
	}
	
	/// <summary>
	/// MemberwiseClone is shallow: the clone shares the same list objects with the original.
	/// </summary>
	public class ConstructionData : ICloneable {
		
		public List<ConnectionPointModel> connectionPoints = new List<ConnectionPointModel>();
		public List<PieceModel> pieces = new List<PieceModel>();
		public List<BuildingModel> buildings = new List<BuildingModel>();

		public object Clone() {
			return MemberwiseClone();
		}
	}

	public class EconomyData : ICloneable {
		public List<GeneratorModel> generators = new List<GeneratorModel>();
		public List<StorageModel> storages = new List<StorageModel>();
		public List<TroopTrainingModel> troopTrainings = new List<TroopTrainingModel>();
		[NonSerialized]
		public List<TroopHousingModel > troopHousings = new List<TroopHousingModel>();
		
		public ResourcesMaterialModel resourceMaterialModel = new ResourcesMaterialModel();
		
		public object Clone() {
			return MemberwiseClone();
		}
	}
	
	private static SaveGameStateManager singleton = null;
	/// <summary>
	/// Returns the instance set in Awake or finds one in the scene; Unity's null check also treats
	/// a destroyed instance as missing.
	/// </summary>
	public static SaveGameStateManager GetSingleton()
	{
		if (!singleton)
		{
			singleton = FindObjectOfType<SaveGameStateManager>();
		}
		return singleton;
	}

	void Awake()
	{
		updateDictionary();
		singleton = this;
		LoadState ();
	}
	
	public void LoadState() 
	{
		// dataLoaded is static, so this runs once per process; later scenes, including the one
		// Import loads, keep what StaticGameUtility already holds.
		if (!StaticGameUtility.dataLoaded)
		{
			string pathToUse = StaticGameUtility.useSketch?sketchFilename:constructionFilename;
		 	ConstructionData cd = LoadData<ConstructionData>(pathToUse); 
			EconomyData eco = LoadData<EconomyData>(StaticGameUtility.useSketch?"sketch_economy_data":economyFilename);
			// Bundled initial data is used only when both keys are empty and useOpponents is
			// false, and it is stored under the normal keys even in sketch mode.
			if (cd == null && !useOpponents && eco == null)
			{
				cd = LoadConstructionDataFromResource("InitialConstructionData");
				
				eco = LoadEconomyDataFromResource("InitialEconomyData");
				
				StoreData(constructionFilename, cd);
				StoreData(economyFilename, eco);
			}
			if (eco != null)
			{
				if (GUIViewController.GetSingleton().currentViewMode != GUIViewController.ViewMode.ATTACK)
				{
					StaticGameUtility.SetResource(ResourceManager.ResourceType.GOLD, eco.resourceMaterialModel.goldAmount);
					StaticGameUtility.SetResource(ResourceManager.ResourceType.MANA, eco.resourceMaterialModel.manaAmount);
					StaticGameUtility.SetResource(ResourceManager.ResourceType.CRYSTAL, eco.resourceMaterialModel.crystalAmount);
				}
				
				// Troop housings have their own key and are copied onto the loaded economy; in
				// attack mode they also go to AttackInventory.
				TroopData td = LoadData<TroopData>(troopFilename);
				if (td != null)
				{
					eco.troopHousings = td.troopHousings;
					if (GUIViewController.GetSingleton().currentViewMode == GUIViewController.ViewMode.ATTACK)
					{
						AttackInventory.GetSingleton().SetTroopHousings(eco.troopHousings);
					}
				}
			}
			
			// Either value may still be null if its key was empty and no fallback ran.
			StaticGameUtility.economyData = eco;
			StaticGameUtility.castleData = cd; 

			StaticGameUtility.dataLoaded = true;
		}
	}

	/// <summary>
	/// Skips the delay, but each coroutine still checks its pending flag, so only changes already
	/// reported are sent.
	/// </summary>
	public void FlushChanges()
	{
		StartCoroutine(DoPostCastle(true));
		StartCoroutine(DoPostEconomy(true));
	}

	/// <summary>
	/// Several calls within the wait coalesce: the first coroutine to wake saves and clears the
	/// flag, and the rest find it false. Example: calls at 0 s and 1 s with a 3 s wait save once,
	/// at 3 s.
	/// </summary>
	public void OnCastleChanged(bool force = false)
	{
		postCastle = true;
		StartCoroutine(DoPostCastle(force));
	}

	public void OnEconomyChanged(bool force = false)
	{
		postEconomy = true;
		StartCoroutine(DoPostEconomy(force));
	}

	public bool postCastle = false, postEconomy = false;

	System.Collections.IEnumerator DoPostCastle(bool force) {
		// With force there is no yield before the save, so StartCoroutine runs the coroutine to
		// its end at once.
		if (!force) yield return new WaitForSeconds (NetworkConfig.saveWaitTime);
		
		if (postCastle)
		{
			SaveConstructionData(false);
			postCastle = false;
			NetworkManager.GetSingleton().DoSaveCastle(ParseData(StaticGameUtility.castleData));
		}
	}

	System.Collections.IEnumerator DoPostEconomy(bool force) {
		if (!force) yield return new WaitForSeconds (NetworkConfig.saveWaitTime);
		
		if (postEconomy)
		{
			SaveEconomyData(false);
			postEconomy = false;
			NetworkManager.GetSingleton().DoSaveEconomy(ParseData(StaticGameUtility.economyData));
		}
	}
	
	public void SaveConstructionData(bool sketch, bool export = false)
	{
		ConstructionData cd;
		// In VALIDATE mode the sketch stored in PlayerPrefs is saved instead of a fresh
		// serialization of the scene.
		if (GUIViewController.GetSingleton().currentViewMode == GUIViewController.ViewMode.VALIDATE)
		{
			cd = LoadData<ConstructionData >(sketchFilename);
		} else
		{
			cd = ConstructionSingleton.GetSingleton().SerializeConstruction();
		}
		
		StoreData(sketch?sketchFilename:constructionFilename, cd, export);

		if (!sketch) StaticGameUtility.castleData = cd; else StaticGameUtility.sketchData = cd;
	}
	
	public void SaveEconomyData(bool sketch, bool export = false)
	{
		// Resource totals and free wood and stone counts from the live managers overwrite what
		// SerializeEconomy returned.
		EconomyData ed = ConstructionSingleton.GetSingleton().SerializeEconomy();
		
		ed.resourceMaterialModel.goldAmount = ResourceManager.GetSingleton().GetAmount(ResourceManager.ResourceType.GOLD);
		ed.resourceMaterialModel.manaAmount = ResourceManager.GetSingleton().GetAmount(ResourceManager.ResourceType.MANA);
		ed.resourceMaterialModel.crystalAmount = ResourceManager.GetSingleton().GetAmount(ResourceManager.ResourceType.CRYSTAL);
		ed.resourceMaterialModel.woodCount = ConstructionInventory.GetSingleton().GetFreeMaterialCount(ConstructionPiece.PieceType.WOOD);
		ed.resourceMaterialModel.stoneCount = ConstructionInventory.GetSingleton().GetFreeMaterialCount(ConstructionPiece.PieceType.STONE);
		
		StoreData(sketch?"sketch_economy_data":economyFilename, ed, export);
		if (!sketch) StaticGameUtility.economyData = ed; else StaticGameUtility.sketchEconomyData = ed;

		// Troop housings go to PlayerPrefs under their own key every time, whatever sketch and
		// export are.
		TroopData td = new TroopData();
		td.troopHousings = ed.troopHousings;
		StoreData(troopFilename, td);
	}

	public void SaveTroopHousingDataAfterAttack()
	{
		TroopData td = new TroopData();
		td.troopHousings = AttackInventory.GetSingleton().troopHousings;
		StoreData(troopFilename, td);
		
		StaticGameUtility.economyData.troopHousings = AttackInventory.GetSingleton ().troopHousings;
		// StoreData returns the economy XML it wrote to PlayerPrefs, and that same text is sent to
		// the server.
		NetworkManager.GetSingleton ().DoSaveEconomy (StoreData<EconomyData>(economyFilename, StaticGameUtility.economyData));
	}

	public static ConstructionData ParseStringToConstructionData(string content)
	{
		return ParseXMLData<ConstructionData>(content);
	}
	
	/// <summary>
	/// A missing or empty asset gives null; malformed XML makes XmlSerializer throw
	/// InvalidOperationException.
	/// </summary>
	static EconomyData LoadEconomyDataFromResource(string resourceName) {
		TextAsset resource = Resources.Load ( resourceName ) as TextAsset;

		if ( resource == null )		
			return null; 
		
		string xmlText = resource.text;

		if ( xmlText.Length == 0 )
			return null; 
		
		XmlSerializer deserializer = new XmlSerializer ( typeof(EconomyData));

		using (MemoryStream memStream = new MemoryStream())
		{ 
			StreamWriter writer = new StreamWriter(memStream);

			writer.Write(xmlText);
			writer.Flush();
			// The writer leaves the stream at its end, so it is rewound before deserializing.
			memStream.Position = 0;
		
			EconomyData economyData  = deserializer.Deserialize(memStream) as EconomyData;
			return economyData;
		}
		
	}
	
	static ConstructionData LoadConstructionDataFromResource(string resourceName) {
		TextAsset resource = Resources.Load ( resourceName ) as TextAsset;
		
		if ( resource == null ) 
			return null; 

		string xmlText = resource.text;

		if ( xmlText.Length == 0 )
			return null; 
		
		XmlSerializer deserializer = new XmlSerializer ( typeof(ConstructionData));
		
		MemoryStream memStream = new MemoryStream ();
		StreamWriter writer = new StreamWriter(memStream);
		
		writer.Write(xmlText );
		writer.Flush();
		memStream.Position = 0;
		
		ConstructionData consData  = deserializer.Deserialize(memStream) as ConstructionData;
		return  consData ;
	}
	
	public static T ParseXMLData<T>(string content) where T:class
	{
		XmlSerializer deserializer = new XmlSerializer ( typeof(T));
		
		MemoryStream memStream = new MemoryStream ();
		StreamWriter writer = new StreamWriter(memStream);
		
		writer.Write(content);
		writer.Flush ();
		memStream.Position = 0;
		
		T data  = deserializer.Deserialize(memStream) as T;
		
		return data;
	}
	
	/// <summary>
	/// PlayerPrefs returns an empty string for a missing key, which maps to null, the value callers
	/// read as nothing saved.
	/// </summary>
	private T LoadData<T> (string pathToUse) where T:class {
		
		String contents = PlayerPrefs.GetString(pathToUse);
		if (contents.Length == 0) return(T)null;
		return ParseXMLData<T>(contents);
	}

	private string ParseData<T>(T data) where T:class
	{
		XmlSerializer serializer = new XmlSerializer ( typeof(T));
		MemoryStream memStream = new MemoryStream ();
		StreamWriter writer = new StreamWriter(memStream);
		serializer.Serialize(writer, data); 
		writer.Flush();
		memStream.Position = 0;
		
		StreamReader reader = new StreamReader(memStream);
		return reader.ReadToEnd();
	}
	
	private string StoreData<T> (string pathToUse, T data, bool export = false) where T:class {
		// Convert the data to an XML string
		
		string content = ParseData(data);
		
		// Save the data
		
		if (!export)
		{
			PlayerPrefs.SetString(pathToUse, content);
			
		}
		else
		{
			// Example: totalLevels 3 and key construction_data give
			// pve_level_3-construction_data.xml, the pattern updateDictionary scans for.
			File.WriteAllText(Application.persistentDataPath + "/pve_level_" + totalLevels + "-" + pathToUse + ".xml", content);
		}
		return content;
	}

	/// <summary>
	/// Clears every PlayerPrefs key, not only the save keys; File.Delete does not throw when a file
	/// is absent.
	/// </summary>
	public static void Reset()
	{
		PlayerPrefs.DeleteAll();
		File.Delete(Application.persistentDataPath + "/" + constructionFilename);
		File.Delete(Application.persistentDataPath + "/" + sketchFilename);
		File.Delete(Application.persistentDataPath + "/" + economyFilename);
	}
	
	
	public void Export()
	{
		// Incrementing first gives both files of this export the next number; the rescan then
		// resets totalLevels from disk.
		totalLevels++;
	  	SaveConstructionData(false, true);
		SaveEconomyData(false, true);
		updateDictionary();
	}


	public string importConstruction = ".xml";
	public string importEconomy = ".xml";
	private Dictionary<int, string[]> myDict = new Dictionary<int, string[]>();
	public static int importLvlNumber = 0;
	public static int totalLevels;
	
	public void updateDictionary()
	{
		myDict.Clear();
	
		DirectoryInfo dir = new DirectoryInfo(Application.persistentDataPath);
		FileSystemInfo[] info = dir.GetFileSystemInfos();	
		
		for(int i = 0; i < info.Length; i++)
		{
			// Each entry's ToString is used as its path; the economy path is derived by swapping
			// the file suffix.
			if(info.GetValue(i).ToString().Contains("-construction_data.xml"))
			{
				// Example: pve_level_2-construction_data.xml loses its prefix, and the text before
				// the first dash gives 2; a repeated number makes Dictionary.Add throw.
				int level = int.Parse(info[i].Name.Substring("pve_level_".Length).Split('-')[0]);
				myDict.Add(level, new string[] {info.GetValue(i).ToString(),
												info.GetValue(i).ToString().Replace("-construction_data.xml", "-economy_data.xml")});
			}
		}
		// totalLevels counts the construction files found, so the next export takes this count
		// plus one.
		totalLevels = myDict.Keys.Count;
	}
	
	public void Import()
	{
			updateDictionary();

			// A valid number replaces both static datasets and reloads Init, where LoadState skips
			// loading because dataLoaded stays true.
			if ((importLvlNumber > 0) && (importLvlNumber <= myDict.Keys.Count))
			{
				importConstruction = myDict[importLvlNumber].GetValue(0).ToString();
				importEconomy = myDict[importLvlNumber].GetValue(1).ToString();
			
				StaticGameUtility.castleData = ParseXMLData<ConstructionData>(File.ReadAllText(importConstruction));
				StaticGameUtility.economyData = ParseXMLData<EconomyData>(File.ReadAllText(importEconomy));

				GameViewBehaviour.currentGameView = GameViewController.GameView.None;
				Application.LoadLevel("Init");
				
			}
	}

}
