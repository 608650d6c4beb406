/*
 * Keeps two counts for each ammo type, a capacity and the number spent, and works out availability
 * from their difference. Capacity grows through SetTroopHousings, which adds one for each housing
 * model of a type, and through AddToInventory. Spend raises the spent count and drops one matching
 * housing model. In the editor CanSpawn always succeeds. GetSingleton finds the instance lazily
 * and caches it in a static field.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AttackInventory : GameViewBehaviour {

	public GameObject barbarianTemplate;
    private static AttackInventory singleton;
    public List<AmmoConfig> ammoConfigs;

    private Dictionary<AerialLauncher.AmmoType, int> soldierLevels = new Dictionary<AerialLauncher.AmmoType, int>();
    /// <summary>
    /// Remaining units of a type are caps minus spent; AssureDictionarys fills a missing key in
    /// either one with 0.
    /// </summary>
    private Dictionary<AerialLauncher.AmmoType, int> caps = new Dictionary<AerialLauncher.AmmoType, int>();
    private Dictionary<AerialLauncher.AmmoType, int> spent = new Dictionary<AerialLauncher.AmmoType, int>();

    public List<TroopHousingModel> troopHousings = new List<TroopHousingModel>();

    [Serializable]
    public class AmmoConfig {
        public GameObject ammoPrefab;
        public int capacity;
        public AerialLauncher.AmmoType type;
        public bool useLauncher;
    }

    public static AttackInventory GetSingleton() {
        if (singleton == null)
            singleton = FindObjectOfType<AttackInventory>();
        return singleton;
    }

    public AmmoConfig GetAmmoConfig(AerialLauncher.AmmoType ammoType) {
        foreach (var cfg in ammoConfigs) {
            if (cfg.type == ammoType)
                return cfg;
        }
        Debug.LogError("No ammo config! " + ammoType);
        return null;
    }

    /// <summary>
    /// Sums the remaining units over every type in caps, looking up spent by the same key. Example:
    /// stone with a capacity of 5 and 2 spent, plus whelp with 3 and 3 spent, gives 3.
    /// </summary>
    public int GetTotalAmmoCount() {
        int ammoSum = 0;
        foreach (var val in caps) {
            ammoSum += val.Value - spent[val.Key];
        }
        return ammoSum;
    }

    public List<AerialLauncher.AmmoType> GetAllAvailableAmmoTypes() {
        var types = new List<AerialLauncher.AmmoType>();

        // Only these three types are offered; in the editor each one is listed even with no
        // capacity.
        var ammoTypes = new List<AerialLauncher.AmmoType> {
            AerialLauncher.AmmoType.WHELP,  
            AerialLauncher.AmmoType.AMMO_STONE, 
            AerialLauncher.AmmoType.AMMO_FIRE_BALL  
        };

        foreach (var type in ammoTypes) {
            if (ConstructionSingleton.IS_EDITOR || (caps.ContainsKey(type) && caps[type] > 0))
            {
                types.Add(type);
            }
        }
        return types;
    }

    public int GetCurrentCount(AerialLauncher.AmmoType ammoType) {
        AssureDictionarys(ammoType);
        return caps[ammoType] - spent[ammoType];
    }

    public void SetTroopHousings(List<TroopHousingModel> loadedHousings) {
        troopHousings = loadedHousings;
        // Counts the housing models of each enum value; three WARRIOR housings raise the WARRIOR
        // capacity by 3, and a type with none starts no coroutine.
        foreach (AerialLauncher.AmmoType type in Enum.GetValues(typeof(AerialLauncher.AmmoType))) {
            int count = 0;
            foreach(var troopHousing in troopHousings) {
                if (troopHousing.type == type)
                    count++;
            }
            if(count > 0){
                StartCoroutine(EnableSpawnSoldier(type, count));
            }

        }
    }

    /// <summary>
    /// StartCoroutine runs the body up to the first yield straight away, so the capacity is raised
    /// during the SetTroopHousings call itself; the end-of-frame wait only finishes the coroutine.
    /// </summary>
    private IEnumerator EnableSpawnSoldier(AerialLauncher.AmmoType type, int count) {
        AssureDictionarys(type);
        caps[type] += count;
        yield return new WaitForEndOfFrame();
    }

    public bool Spend(AerialLauncher.AmmoType type) {

        Debug.Log("Spent!" + type);

        // CanSpawn has already created any missing keys, so spent[type] exists here.
        if (CanSpawn(type)) {
            spent[type]++;

            // Only the first housing of this type is removed, and the loop exits right after
            // Remove, so the changed list is not iterated further.
            foreach (var troopHousing in troopHousings) {
                if (troopHousing.type == type)
                {
                    troopHousings.Remove(troopHousing);
                    break;
                }
            }

            return true;
        }
        return false;
    }

    private void AssureDictionarys(AerialLauncher.AmmoType type) {
        if (!spent.ContainsKey(type))
            spent[type] = 0;
        if (!caps.ContainsKey(type))
            caps[type] = 0;
    }

    public bool CanSpawn(AerialLauncher.AmmoType type) {
        AssureDictionarys(type);
        if (ConstructionSingleton.IS_EDITOR)
            return true;
        return spent[type] < caps[type];
    }

    /// <summary>
    /// True when every recorded type has spent equal to its capacity, and also when no type is
    /// recorded.
    /// </summary>
    public bool IsDepleted() {
        foreach (var type in caps.Keys) {
            if (caps[type] != spent[type])
                return false;
        }
        return true;
    }

    public void AddToInventory(AerialLauncher.AmmoType ammo, int count) {
        // Both dictionaries get the key together, so the lookups of spent in GetTotalAmmoCount and
        // IsDepleted find it.
        if (!caps.ContainsKey(ammo)) {
            caps.Add(ammo, 0);
            spent.Add(ammo, 0);
        }
        caps[ammo] += count;
        Debug.Log("ADDING STUFF " + ammo);
        BroadcastToAllGameObjectsWithInterface<ITutorialRefreshAttackInventoryHandler>((x, y) => {
            x.OnTutorialRefreshAttackInventory();
        });
    }
}
