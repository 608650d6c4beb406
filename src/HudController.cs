/*
 * Keeps pools of HUD objects for rooms, units, room outlines, weak points and crystals, plus a
 * single defense HUD, all parented under this object. Awake prewarms the pools by instantiating
 * prefabs that start inactive in the free lists. Each GetFree method moves an instance from a free
 * list to the matching used list and activates it, instantiating a new one when the free list is
 * empty, so the pool grows with demand. Creation events bind a pooled HUD to a game object, and
 * destruction events find that HUD by its object and hide it again. A scene load sends every
 * handed-out HUD back to the free lists.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections.Generic;

public class HudController : GameViewBehaviour,
	IUnitCreatedHandler,
	IRoomCreatedHandler,
	IDefenseSelectHandler,
	ICrystalBunchPickHandler,
	IShowWeakPointHandler
{
	public GameObject roomHudPrefab;
	public GameObject unitHudPrefab;
	public GameObject defenseHudPrefab;
	public GameObject roomOutlinePrefab;
	public GameObject weakPointPrefab;
	public GameObject crystalHudPrefab;
	
	/// <summary>
	/// Each pool is a pair: the free list holds inactive instances ready for reuse, the used list
	/// holds instances currently handed out.
	/// </summary>
	private List<UIRoomHud> freeRoomHuds = new List<UIRoomHud>();
	private List<UIRoomHud> usedRoomHuds = new List<UIRoomHud>();
	private List<UIUnitHud> freeUnitHuds = new List<UIUnitHud>();
	private List<UIUnitHud> usedUnitHuds = new List<UIUnitHud>();
	
	private List<UIRoomOutlineHud> freeRoomOulineHuds = new List<UIRoomOutlineHud>();
	private List<UIRoomOutlineHud> usedRoomOulineHuds = new List<UIRoomOutlineHud>();

	private List<UIWeakPointHud> freeWeakPointHuds = new List<UIWeakPointHud>();
	private List<UIWeakPointHud> usedWeakPointHuds = new List<UIWeakPointHud>();
	
	private List<UICrystalHud> freeCrystalHuds = new List<UICrystalHud>();
	private List<UICrystalHud> usedCrystalHuds = new List<UICrystalHud>();
	
	private UIDefenseHud defenseHud;
	
	/// <summary>
	/// These counts set how many instances Awake creates; roomPrewarm sizes both the room HUD pool
	/// and the room outline pool, and weak point HUDs have no prewarm, so they are made on first
	/// use.
	/// </summary>
	public int roomPrewarm = 5;
	public int unitPrewarm = 10;
    public int crystalPrewarm = 1;
	
	
	void Awake () {
		// This Awake hides the base one, so the base setup runs only through this explicit call.
		base.Awake();
		//PREWARM ROOM HUDS
		for(int i = 0; i < roomPrewarm; i++)
		{
			GameObject hudObj = Instantiate(roomHudPrefab);
			UIRoomHud hud = hudObj.GetComponent<UIRoomHud>();
			// Setting transform.parent keeps the world scale, so the local scale is reset to one
			// afterwards; the outline and crystal instances below keep whatever local scale the
			// reparenting gives them.
			hudObj.transform.parent = transform;
			hudObj.transform.localScale = Vector3.one;
			freeRoomHuds.Add(hud);
			hud.gameObject.SetActive(false);
		}
		
		for(int i = 0; i < unitPrewarm; i++)
		{
			GameObject hudObj = Instantiate(unitHudPrefab);
			UIUnitHud hud = hudObj.GetComponent<UIUnitHud>();
			hudObj.transform.parent = transform;
			hudObj.transform.localScale = 	Vector3.one;
			freeUnitHuds.Add(hud);
			hud.gameObject.SetActive(false);
		}
		
		// Only one defense HUD is ever used; it waits inactive until a defense is selected.
		GameObject go = Instantiate(defenseHudPrefab);
		defenseHud = go.GetComponent<UIDefenseHud>();
		go.transform.parent = transform;
		defenseHud.gameObject.SetActive(false);
		
		for(int i = 0; i < roomPrewarm; i++)
		{
			GameObject hudObj = Instantiate(roomOutlinePrefab);
			UIRoomOutlineHud hud = hudObj.GetComponent<UIRoomOutlineHud>();
			hudObj.transform.parent = transform;
			freeRoomOulineHuds.Add(hud);
			hudObj.SetActive(false);
		}

        for(int i = 0; i < crystalPrewarm; i++)
        {
            GameObject hudObj = Instantiate(crystalHudPrefab);
            UICrystalHud hud = hudObj.GetComponent<UICrystalHud>();
            hudObj.transform.parent = transform;
            freeCrystalHuds.Add(hud);
            hudObj.SetActive(false);
        }
	}
	
	void OnLevelWasLoaded(int level)
	{
		// Unity calls this after a scene loads; every handed-out HUD is hidden and put back in its
		// free list, and only afterwards are the used lists replaced with empty ones, so no list
		// is changed while it is being iterated.
		for(int i = 0; i < usedRoomHuds.Count; i++)
		{
			usedRoomHuds[i].gameObject.SetActive(false);
			freeRoomHuds.Add(usedRoomHuds[i]);
		}
		
		for(int i = 0; i < usedUnitHuds.Count; i++)
		{
			usedUnitHuds[i].gameObject.SetActive(false);
			freeUnitHuds.Add(usedUnitHuds[i]);
		}

		for(int i = 0; i < usedWeakPointHuds.Count; i++)
		{
			usedWeakPointHuds[i].gameObject.SetActive(false);
			freeWeakPointHuds.Add(usedWeakPointHuds[i]);
		}
		
		foreach(UIRoomOutlineHud roomOutlineHud in usedRoomOulineHuds)
		{
			// Unity reports destroyed objects as null; such outline entries are skipped and then
			// dropped when the used list is replaced below.
			if(roomOutlineHud == null)
			{
				continue;
			}
			roomOutlineHud.gameObject.SetActive(false);
			freeRoomOulineHuds.Add(roomOutlineHud);
		}

		foreach(UICrystalHud crystalHud in usedCrystalHuds)
		{
			crystalHud.gameObject.SetActive(false);
			freeCrystalHuds.Add(crystalHud);
		}

		usedRoomHuds = new List<UIRoomHud>();
		usedUnitHuds = new List<UIUnitHud>();
		usedRoomOulineHuds = new List<UIRoomOutlineHud>();
		usedWeakPointHuds = new List<UIWeakPointHud>();
		usedCrystalHuds = new List<UICrystalHud>();
	}
	
	/// <summary>
	/// The room HUD and the outline HUD are bound to the same piece, which is how OnRoomDestroyed
	/// finds both of them later.
	/// </summary>
	public void OnRoomCreated(BuildingPiece buildingPiece)
	{
		UIRoomHud hud = GetFreeRoomHud();
		hud.SetBuilding(buildingPiece);
		
		UIRoomOutlineHud outlineHud = GetFreeRoomOutlineHud();
		outlineHud.SetBuilding(buildingPiece);
	}
	
	public void OnRoomDestroyed(BuildingPiece buildingPiece)
	{
		// This is a linear search by piece; only the first match is handled, and the break right
		// after RemoveAt keeps the index from skipping anything.
		for(int i = 0; i < usedRoomHuds.Count; i++)
		{
			if(usedRoomHuds[i].GetBuildingPiece() == buildingPiece)
			{
				usedRoomHuds[i].gameObject.SetActive(false);
				freeRoomHuds.Add(usedRoomHuds[i]);
				usedRoomHuds.RemoveAt(i);
				break;
			}
		}
		
		// A matching outline is hidden and removed from the used list, and the method returns
		// after the first match.
		for(int i = 0; i < usedRoomOulineHuds.Count; i++)
		{
			if(usedRoomOulineHuds[i].GetBuildingPiece() == buildingPiece)
			{
				usedRoomOulineHuds[i].gameObject.SetActive(false);
				usedRoomOulineHuds.RemoveAt(i);
				return;
			}
		}
	}
	
	/// <summary>
	/// Free instances are taken from index 0. Example: with roomPrewarm 5 and five rooms already
	/// bound, a sixth room instantiates a new HUD, which later joins the free list, so the pool
	/// stays at six.
	/// </summary>
	UIRoomHud GetFreeRoomHud()
	{
		if(freeRoomHuds.Count > 0)
		{
			UIRoomHud hud = freeRoomHuds[0];
			freeRoomHuds.RemoveAt(0);
			usedRoomHuds.Add(hud);
			hud.gameObject.SetActive(true);
			
			return hud;
		}
		else
		{
			GameObject hudObj = Instantiate(roomHudPrefab);
			hudObj.SetActive(true);
			UIRoomHud hud = hudObj.GetComponent<UIRoomHud>();
			// SetParent keeps the world transform, so the local scale is reset to one afterwards.
			hudObj.transform.SetParent(transform);
			hudObj.transform.localScale = Vector3.one;
			usedRoomHuds.Add(hud);
			return hud;
		}
	}
	
	/// <summary>
	/// Follows the same take-or-instantiate pattern as GetFreeRoomHud, for unit HUDs.
	/// </summary>
	UIUnitHud GetFreeUnitHud()
	{
		if(freeUnitHuds.Count > 0)
		{
			UIUnitHud hud = freeUnitHuds[0];
			freeUnitHuds.RemoveAt(0);
			usedUnitHuds.Add(hud);
			hud.gameObject.SetActive(true);
			
			return hud;
		}
		else
		{
			GameObject hudObj = Instantiate(unitHudPrefab);
			UIUnitHud hud = hudObj.GetComponent<UIUnitHud>();
			hudObj.transform.SetParent(transform);
			hudObj.transform.localScale = Vector3.one;
			hudObj.SetActive(true);
			usedUnitHuds.Add(hud);
			return hud;
		}
	}
	
	/// <summary>
	/// Same pattern for outlines; newly made outlines keep the local scale that SetParent gives
	/// them.
	/// </summary>
	UIRoomOutlineHud GetFreeRoomOutlineHud()
	{
		if(freeRoomOulineHuds.Count > 0)
		{
			UIRoomOutlineHud hud = freeRoomOulineHuds[0];
			freeRoomOulineHuds.RemoveAt(0);
			usedRoomOulineHuds.Add(hud);
			hud.gameObject.SetActive(true);
			
			return hud;
		}
		else
		{
			GameObject hudObj = Instantiate(roomOutlinePrefab);
			UIRoomOutlineHud hud = hudObj.GetComponent<UIRoomOutlineHud>();
			hudObj.transform.SetParent(transform);
			usedRoomOulineHuds.Add(hud);
			hudObj.SetActive(true);
			return hud;
		}
	}
	
	/// <summary>
	/// The weak point pool starts empty, so the first calls always instantiate from
	/// weakPointPrefab.
	/// </summary>
	UIWeakPointHud GetFreeWeakPointHud()
	{
		if(freeWeakPointHuds.Count > 0)
		{
			UIWeakPointHud hud = freeWeakPointHuds[0];
			freeWeakPointHuds.RemoveAt(0);
			usedWeakPointHuds.Add(hud);
			hud.gameObject.SetActive(true);
			
			return hud;
		}
		else
		{
			GameObject hudObj = Instantiate(weakPointPrefab);
			UIWeakPointHud hud = hudObj.GetComponent<UIWeakPointHud>();
			hudObj.transform.SetParent(transform);
			hudObj.transform.localScale = Vector3.one;
			hudObj.SetActive(true);
			usedWeakPointHuds.Add(hud);
			return hud;
		}
	}

	/// <summary>
	/// Same pattern for crystal HUDs, which the crystal prewarm seeds.
	/// </summary>
	UICrystalHud GetFreeCrystalHud()
	{
		if(freeCrystalHuds.Count > 0)
		{
			UICrystalHud hud = freeCrystalHuds[0];
			freeCrystalHuds.RemoveAt(0);
			usedCrystalHuds.Add(hud);
			hud.gameObject.SetActive(true);
			
			return hud;
		}
		else
		{
			GameObject hudObj = Instantiate(crystalHudPrefab);
			UICrystalHud hud = hudObj.GetComponent<UICrystalHud>();
			hudObj.transform.SetParent(transform);
			hudObj.transform.localScale = Vector3.one;
			hudObj.SetActive(true);
			usedCrystalHuds.Add(hud);
			return hud;
		}
	}

	public void OnUnitCreated(SoldierBaseController soldier)
	{
		UIUnitHud hud = GetFreeUnitHud();
		hud.SetUnit(soldier);
	}

	public void OnUnitDestroyed(SoldierBaseController soldier)
	{
		// A soldier with no bound HUD leaves both lists unchanged.
		for(int i = 0; i < usedUnitHuds.Count; i++)
		{
			if(usedUnitHuds[i].GetSoldier() == soldier)
			{
				usedUnitHuds[i].gameObject.SetActive(false);
				freeUnitHuds.Add(usedUnitHuds[i]);
				usedUnitHuds.RemoveAt(i);
				return;
			}
		}
	}
	
	public void OnDefenseSelected(ShootingDefense defense)
	{
		// If the instance made in Awake is gone, a replacement is built the same way before it is
		// shown.
		if(defenseHud == null)
		{
			GameObject go = Instantiate(defenseHudPrefab);
			defenseHud = go.GetComponent<UIDefenseHud>();
			go.transform.parent = transform;
			defenseHud.gameObject.SetActive(false);
		}
		defenseHud.SetDefense(defense);
		defenseHud.gameObject.SetActive(true);
	}
	
	public void OnDefenseDeselected()
	{
		if(defenseHud != null)
		{
			// The binding is cleared before hiding; when no HUD exists the call does nothing.
			defenseHud.SetDefense(null);
			defenseHud.gameObject.SetActive(false);
		}
	}

	public void OnShowWeakPoint(ConstructionPiece piece, float stressLevel) 
	{
		UIWeakPointHud hud = GetFreeWeakPointHud();
		// The lambda is handed to the HUD, and when the HUD invokes it with itself, the HUD is
		// hidden and moved from the used list back to the free list.
		hud.SetConstructionPiece(piece, stressLevel, (UIWeakPointHud weakPointHud) => 
		{
			weakPointHud.gameObject.SetActive(false);
			usedWeakPointHuds.Remove(weakPointHud);
			freeWeakPointHuds.Add(weakPointHud);
		});
	}
	
	/// <summary>
	/// Inside this method the transform parameter hides the component's own transform, so it refers
	/// to the object passed in, not to this controller.
	/// </summary>
	public void OnCrystalBunchEffect(int amount, Transform transform)
	{
		UICrystalHud hud = GetFreeCrystalHud();
		hud.OnCrystalPickUp(amount, transform);
		
		// After 0.8 seconds the HUD goes back to the free list, but only if it is still in the
		// used list; if a scene load already moved it there, Remove returns false and no second
		// entry is added.
		DelayThenDo(0.8f, () => {
			if (usedCrystalHuds.Remove(hud))
				freeCrystalHuds.Add(hud);
		});
	}

    public void OnCrystalBunchPickUp(CrystalBunch bunch)
    {
    }
}
