/*
 * Represents one building type in the build menu and turns a drag on it into a new building.
 * UpdateInfo refreshes the buildable state, count and price when the element is shown or the
 * tutorial restriction changes. A drag first moves the button itself. Past 100 units from its
 * start, the button asks ConstructionSingleton to build at the matching world point, snaps back
 * and hides rooms; the end of the drag restores the rooms and applies any tutorial position.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System;

public class UIRoomButton : GameViewBehaviour, ILanguageSetHandler, IDragHandler, IBeginDragHandler, IEndDragHandler, IEnterTutorialStateHandler, ISetOnlyBuildableRoomHandler, IShowUIElementHandler
{

    public BuildingPiece.BuildingType buildingType;

    public Text roomName;
    public Text price;
    public Text available;

    public Image goldIcon;
    public Image manaIcon;

    /// <summary>
    /// Building created by the current drag; cleared in OnEndDrag.
    /// </summary>
    private BuildingPiece nowDragging;

    /// <summary>
    /// Button position when the drag began; the button returns here.
    /// </summary>
    private Vector3 myRealPosition;

    /// <summary>
    /// draggingButton means the button follows the pointer; draggingRoom means the handover to a
    /// building has happened.
    /// </summary>
    bool draggingButton = false;
    bool draggingRoom = false;

    bool buildable = false;

    /// <summary>
    /// Set while a tutorial allows only another building type.
    /// </summary>
    bool disabledByTutorial = false;

    /// <summary>
    /// Target position given to the dragged building at drag end during the two build tutorial
    /// steps; null otherwise.
    /// </summary>
    Vector2? tutorialRequiredBuildingPosition;

    void Start()
    {
    }

    public void OnUIElementShown(){
        UpdateInfo ();
    }

    void Update()
    {
        // Resets local z to 0 every frame and keeps x and y.
        transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y, 0);
    }

    private void UpdateInfo()
    {
        // Both a Success result and no tutorial block are needed; OnBeginDrag checks this flag.
        buildable = ConstructionSingleton.GetSingleton().CanIBuild(buildingType) == ConstructionSingleton.BuildAttemptResult.Success && !disabledByTutorial;

        animator.SetBool("buildable", buildable);
        var countAndLimit = ConstructionSingleton.GetSingleton().GetBuildingCountAndLimit(buildingType);
        // Shows Key/Value, e.g. 2/5.
        available.text = string.Empty + countAndLimit.Key + "/" + countAndLimit.Value;

        var info = Configurations.GetSingleton().GetBuildingConfigurations(buildingType, 1);
        price.text = string.Empty + info.buildingCost;

        // change to match cost resource type
        if (info.costResource == ResourceManager.ResourceType.GOLD)
        {
            DyeToGold(price);
        }
        else
        {
            DyeToMana(price);
        }

        // A cost type other than GOLD or MANA hides both icons, while the price is still dyed as
        // mana.
        goldIcon.enabled = info.costResource == ResourceManager.ResourceType.GOLD;
        manaIcon.enabled = info.costResource == ResourceManager.ResourceType.MANA;
    }

    public void OnLanguageSet(LanguageController.Language oldLanguage, LanguageController.Language newLanguage)
    {
        var info = Configurations.GetSingleton().GetBuildingConfigurations(buildingType, 1);

        roomName.text = GetLocalizedText("building." + buildingType.ToString().ToLower() + ".name");
    }

    public void DisplayRoomInfo()
    {
        var roomInfo = gameViewData.GetRoomInfo(buildingType);
        BroadcastToAllGameObjectsWithInterface<IDisplayBuyRoomHandler>((x, y) => x.OnDisplayBuyRoom(roomInfo));
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (draggingButton)
        {
            // Distance is measured from the position before this event's move, so the threshold
            // check lags by one event.
            var distance = Vector3.Distance(myRealPosition, transform.position);
            var pos = uiCamera.cam.ScreenToWorldPoint(eventData.position);
            pos.z = 0;
            transform.position = pos;
            // Fades as the button is pulled away: opaque within 50 units, invisible at 110; for
            // example, 80 gives 0.5.
            GetComponent<CanvasGroup>().alpha = Mathf.InverseLerp(110, 50, distance);

            if (distance > 100)
            {
                // Maps the button's spot from the UI camera to the main camera's world through
                // viewport coordinates.
                var realPos = Camera.main.ViewportToWorldPoint(
                                uiCamera.cam.WorldToViewportPoint(transform.position)
                              );
                realPos.z = 0;
                BuildingPiece whatToDrag;
                // If building fails, nowDragging stays null and the draggingRoom branch below
                // switches itself off in the same call.
                if (ConstructionSingleton.GetSingleton().BuildBuilding(buildingType, realPos, out whatToDrag) == ConstructionSingleton.BuildAttemptResult.Success)
                {
                    nowDragging = whatToDrag;
                    Debug.Log(nowDragging.name);
                }
                draggingButton = false;
                draggingRoom = true;
                // back to starting point
                transform.position = myRealPosition;

                // Rooms stay hidden until OnEndDrag broadcasts OnReturnRooms.
                BroadcastToAllGameObjectsWithInterface<IBuildShowRoomsHandler>((x, y) => x.OnTemporarilyHideRooms());
            }
        }

        if (draggingRoom)
        {
            if (nowDragging == null)
            {
                draggingRoom = false;
                return;
            }
            var realPos = Camera.main.ScreenToWorldPoint(eventData.position);
            realPos.z = 0;

            // Notifies each MoveObserver on this object of every drag step.
            foreach (var observer in GetComponents<MoveObserver>())
            {
                observer.OnMoved();
            }
        }
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        // An unbuildable button does not start a drag, so OnDrag has no work to do.
        if (!buildable)
            return;

        myRealPosition = transform.position;

        draggingButton = true;
        draggingRoom = false;
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        // The tutorial target is applied only when this drag created a building.
        if (nowDragging != null && tutorialRequiredBuildingPosition.HasValue)
        {
            nowDragging.SetTutorialRequiredPosition(tutorialRequiredBuildingPosition.Value);
        }

        nowDragging = null;

        // Broadcast even when no building was created, which balances the hide in OnDrag.
        BroadcastToAllGameObjectsWithInterface<IBuildShowRoomsHandler>((x, y) => x.OnReturnRooms());

        GetComponent<CanvasGroup>().alpha = 1f;
        
        // A drag that never passed 100 units snaps the button back here.
        if (draggingButton)
        {
            transform.position = myRealPosition;
            draggingButton = false;
        }
    }

    public void OnEnterTutorialState(TutorialManager tutorialManager, TutorialManager.TutorialState newState)
    {
        // Only the two build tutorial states set a target; every other state clears it.
        switch (newState)
        {
            case TutorialManager.TutorialState.BuildFirstRoom:
                this.tutorialRequiredBuildingPosition = new Vector2(-4, 2);
                break;
            case TutorialManager.TutorialState.BuildNest:
                this.tutorialRequiredBuildingPosition = new Vector2(-4, 7);
                break;
            default:
                this.tutorialRequiredBuildingPosition = null;
                break;
        }
    }

    #region ISetOnlyBuildableRoomHandler
    public void OnSetOnlyBuildableRoom(BuildingPiece.BuildingType buildingType)
    {
        // Every other button becomes unbuildable, while the matching one keeps its normal check.
        this.disabledByTutorial = buildingType != this.buildingType;
        UpdateInfo();
    }

    public void OnClearOnlyBuildableRoom()
    {
        this.disabledByTutorial = false;
        UpdateInfo();
    }
    #endregion


}
