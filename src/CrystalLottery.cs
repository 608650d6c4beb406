/*
 * Spawns crystal bunches as collectible objects on a timer, keeps their amounts and positions as
 * XML text in PlayerPrefs, and credits crystals when one is picked up. While the main view is
 * active, Update adds a bunch each time the interval has passed, up to five at a time. Every new
 * bunch and every pickup rewrites the saved record. Loading in Awake rebuilds one scene object per
 * saved bunch and links each record to its object through the object's instance id, which is how a
 * pickup finds its amount.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using UnityEngine;
using UnityEngine.EventSystems;

public class CrystalLottery : GameViewBehaviour, ICrystalBunchPickHandler {
	/// <summary>
	/// 21600, which is six hours when the timestamp counts seconds.
	/// </summary>
	private const float TIME_BETWEEN_NEW_BUNCH = 60f * 60f * 6f;
	private const int MAX_BUNCH_COUNT = 5;
	private const string INFO_SAVE_PATH = "CRYSTAL_LOTTERY_INFO";

	public class CrystalBunchInfo {
		public int amount;
		public Vector3 position;
		[NonSerialized]
		public int gameObjectInstanceId;
	}

	public class CrystalLotteryInfo {
		/// <summary>
		/// A value of 0 makes the interval count as already passed on a first run, so the first
		/// main-view frame creates a bunch.
		/// </summary>
		public double lastGenerated = 0;
		public List<CrystalBunchInfo> bunches = new List<CrystalBunchInfo>();
	}

	private XmlSerializer serializer = new XmlSerializer(typeof(CrystalLotteryInfo));
	public GameObject crystalPrefab;

	private CrystalLotteryInfo info;

	private static CrystalLottery singleton;

	public static CrystalLottery GetSingleton() {
		if (singleton == null) {
			singleton = FindObjectOfType<CrystalLottery>();
		}
		return singleton;
	}

	protected override void Awake() {
		base.Awake();
		LoadCrystalLotteryInfo();
	}

	void Update () {
		// When five bunches already exist, the timer is still reset, so the next bunch comes a
		// full interval after this check, not straight after a pickup.
		if (GUIViewController.GetSingleton().currentViewMode == GUIViewController.ViewMode.MAIN && info.lastGenerated + TIME_BETWEEN_NEW_BUNCH < Helper.GetDebuggedTimestamp()) {
			if (info.bunches.Count < MAX_BUNCH_COUNT) {
				GenerateCrystalBunch();
			} else {
				info.lastGenerated = Helper.GetDebuggedTimestamp();
			}
		}
	}

	private void LoadCrystalLotteryInfo() {
		var serializedInfo = PlayerPrefs.GetString(INFO_SAVE_PATH, string.Empty);
		// With nothing saved, a fresh empty record is used and nothing is written until the first
		// bunch is created.
		if (serializedInfo.Length > 0) {
			using (var stream = new MemoryStream()) {
				// The StreamWriter is flushed and the stream rewound to 0 so the deserializer
				// reads the text from its start.
				var writer = new StreamWriter(stream);
				writer.Write(serializedInfo);
				writer.Flush();
				stream.Position = 0;

				info = serializer.Deserialize(stream) as CrystalLotteryInfo;

				foreach (var bunch in info.bunches) {
					bunch.gameObjectInstanceId = CreateGameObjectForBunch(bunch.position);
				}
			}
		} else {
			info = new CrystalLotteryInfo();
		}
	}

	private void SaveCrystalLotteryInfo() {
		using (var stream = new MemoryStream()) {
			serializer.Serialize(stream, info);
			stream.Flush();
			stream.Position = 0;

			var reader = new StreamReader(stream);
			var serializedInfo = reader.ReadToEnd();
			PlayerPrefs.SetString(INFO_SAVE_PATH, serializedInfo);
		}
	}

	private void GenerateCrystalBunch() {
		info.lastGenerated = Helper.GetDebuggedTimestamp();

		var bunch = new CrystalBunchInfo();
		// The int overload of Random.Range excludes its upper bound, so the amount is 1 to 4.
		bunch.amount = UnityEngine.Random.Range(1, MAX_BUNCH_COUNT);

		var x = UnityEngine.Random.Range(-32f, 34f);
		var y = UnityEngine.Random.Range(-6.6f, -15f);
		var z = -2f;
		bunch.position = new Vector3(x, y, z);
		bunch.gameObjectInstanceId = CreateGameObjectForBunch(bunch.position);

		info.bunches.Add(bunch);

		SaveCrystalLotteryInfo();
	}

	private int CreateGameObjectForBunch(Vector3 pos) {
		var crystalObject = Instantiate(crystalPrefab);
		crystalObject.transform.position = pos;

		return crystalObject.GetInstanceID();
	}

	public void OnCrystalBunchPickUp(CrystalBunch bunch) {
		// Matches the picked object's instance id against those recorded when the objects were
		// created.
		var bunchInfo = info.bunches.Find(x => x.gameObjectInstanceId == bunch.gameObject.GetInstanceID());
		// Passing true skips the cap clamp in AddToResource.
		ResourceManager.GetSingleton().AddToResource(ResourceManager.ResourceType.CRYSTAL, bunchInfo.amount, true);

		SaveGameStateManager.GetSingleton().OnEconomyChanged(false);

		info.bunches.Remove(bunchInfo);

		// Every ICrystalBunchPickHandler receives the effect, this class included, whose handler
		// does nothing.
		BroadcastToAllGameObjectsWithInterface<ICrystalBunchPickHandler>((x, y) => {
			x.OnCrystalBunchEffect(bunchInfo.amount, bunch.transform);
		});

		SaveCrystalLotteryInfo();
	}

	public void OnCrystalBunchEffect(int amount, Transform transform) {
	}
}
