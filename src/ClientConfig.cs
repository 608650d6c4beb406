/*
 * Stores two long ids in an XML file under Unity's persistent data path and caches them in a
 * static field after the first load. Each property setter changes the cached object and then
 * rewrites the whole file at once.
 */
using UnityEngine;
using System.Xml.Serialization;
using System.IO;

public static class ClientConfig
{
	private const string fileName = "/clientConfig.xml";
	private static Configs configs;

	public static long uid {
		get { return GetConfigs().uid; }
		set {
			// Going through GetConfigs makes sure the cached field is filled before StoreConfigs
			// serializes it.
			Configs configs = GetConfigs();
			configs.uid = value;
			StoreConfigs();
		}
	}

	public static long cid {
		get { return GetConfigs().cid; }
		set {
			Configs configs = GetConfigs();
			configs.cid = value;
			StoreConfigs();
		}
	}

	public static Configs GetConfigs()
	{
		// Reads the disk only while nothing is cached. If there is no file, the result is an empty
		// Configs with both ids zero, and it is not written until a setter runs.
		if( configs == null )
			configs = LoadConfigs();
		if( configs == null )
			configs = new Configs();
		return configs;
	}

	private static Configs LoadConfigs()
	{
		string filePath = Application.persistentDataPath;
		Debug.Log( "Loading clientConfig from " + filePath );
		if (File.Exists (filePath + fileName)) {
			XmlSerializer ser = new XmlSerializer (typeof(Configs));
			Configs tempConfigs = new Configs ();
			using (FileStream file = File.OpenRead (filePath + fileName)) {
				// An existing but empty file keeps the default Configs and is never handed to the
				// deserializer.
				if (file.Length != 0) {
					tempConfigs = (ser.Deserialize (file) as Configs);
				}
			}
			Debug.Log( "clientConfig loaded" );
			return tempConfigs;
		}
		return null;
	}

	private static void StoreConfigs()
	{
		string filePath = Application.persistentDataPath;
		XmlSerializer ser = new XmlSerializer (typeof(Configs));
		// FileMode.Create creates the file or truncates it, so each store replaces the earlier
		// contents completely.
		using (Stream file = File.Open(filePath + fileName, FileMode.Create, FileAccess.ReadWrite)) {
			file.SetLength (0);
			ser.Serialize (file, configs);
			file.Dispose ();
		}
	}

	[System.Serializable]
	public class Configs
	{
		public long uid;
		public long cid;
	}

}
