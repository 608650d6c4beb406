/*
 * Shows the buy panel for a room type. OnDisplayBuyRoom fills in the texts, the level-one cost
 * with its resource icon, the build time, the built count against the limit and the matching icon.
 * It then sets the buy button, raises the animator's showing flag and asks for a blur snapshot.
 * Hide closes the panel by broadcasting OnHideBuyRoom to every IDisplayBuyRoomHandler, this window
 * included.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

using RoomInfo = GameViewData.RoomInfo;
using Resource = GameViewData.Resource;

public class UIRoomSpecsWindow : GameViewBehaviour, IDisplayBuyRoomHandler {
    public Text roomName; 
    public Text roomDescription;
    public Text roomPrice;
	public Text roomTime;
    public Image roomSprite;
    public Button buyButton;
    public Text availableCount;

	RoomInfo currentRoomInfo;

	/// <summary>
	/// Pairs a building type with its icon in the inspector; roomIcons is searched linearly.
	/// </summary>
	[System.Serializable]
	public class RoomIcon {
		public BuildingPiece.BuildingType buildingType;
		public Sprite icon;
	}

	public List<RoomIcon> roomIcons;

	public Image goldIcon;
	public Image manaIcon;
	
	void Awake() {
        base.Awake();
		Hide();
	}
	
	//IDisplayBuyRoomHandler implementation

    public void OnDisplayBuyRoom(RoomInfo roomInfo) {
		currentRoomInfo = roomInfo;
        roomName.text = roomInfo.displayName;
        roomDescription.text = roomInfo.description;
		roomTime.text = "" + FormatTime(roomInfo.buildTime);
        animator.SetBool("showing", true);
		Configurations.BuildingConfiguration buildingConfiguration = 
			Configurations.GetSingleton().GetBuildingConfigurations(roomInfo.buildingType, 1);
        roomPrice.text = "" + buildingConfiguration.buildingCost;
		if(buildingConfiguration.costResource == ResourceManager.ResourceType.GOLD)
			DyeToGold(roomPrice);
		else if(buildingConfiguration.costResource == ResourceManager.ResourceType.MANA)
			DyeToMana(roomPrice);

		goldIcon.enabled = buildingConfiguration.costResource == ResourceManager.ResourceType.GOLD;
		manaIcon.enabled = buildingConfiguration.costResource == ResourceManager.ResourceType.MANA;

		KeyValuePair<int, int> countAndMax = ConstructionSingleton.GetSingleton().GetBuildingCountAndLimit(roomInfo.buildingType);
		availableCount.text = "" + countAndMax.Key + "/" + countAndMax.Value;
		
		// The last matching entry wins; with no match, the sprite from the previous display stays.
		for (int i = 0; i < roomIcons.Count; i++) {
			if (roomIcons [i].buildingType == roomInfo.buildingType) {
				roomSprite.sprite = roomIcons [i].icon;
				roomSprite.SetNativeSize();
			}
		}
		
		// Buying is allowed while the built count is below the limit, so 2/3 enables the button
		// and 3/3 disables it; IS_EDITOR always enables it.
		if (ConstructionSingleton.IS_EDITOR)
			buyButton.interactable = true;
		else
			buyButton.interactable = countAndMax.Key < countAndMax.Value;
        BroadcastToAllGameObjectsWithInterface<ITakeBlurSnapshotHandler>((x, y) => {
            x.OnTakeBlurSnapshot();
        });
	}
	
	public void OnHideBuyRoom() {
        animator.SetBool("showing", false);
	}
	
	public void Hide() {
        BroadcastToAllGameObjectsWithInterface<IDisplayBuyRoomHandler>((x, y) => {
            x.OnHideBuyRoom();
        });
	}

}
