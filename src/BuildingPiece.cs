/*
 * A destroyable castle room that runs construction and upgrade timers, checks its placement while
 * being moved, applies tutorial damage limits and acts as an attack target. Build and upgrade
 * progress come from timestamps that Update compares with buildingTime and upgradeTime. Completion
 * notifies every BuildingFeature on the object and broadcasts to IBuildHandler listeners such as
 * Builder. Each move ends in a position check that either records the spot or sends the piece back
 * to its last valid one. When destroyed, the room hands shared connection points to its parent.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using System;

public class BuildingPiece : DestroyablePiece, ITargetHandler, IEnterTutorialStateHandler, IInspectRoomHandler
{

    public enum BuildingType
    {
        THRONE_ROOM = 0,
        SLEEPING_QUARTERS = 1,
        ALCHEMIST = 2,
        MAGE_ROOM = 3,
        ARMORY = 4,
        GOLD_GENERATOR = 5,
        GOLD_STORAGE = 6,
        MANA_GENERATOR = 7,
        MANA_STORAGE = 8,
        ARCHERS_TOWER = 9,
        FIRE_DEF = 10,
        LIGHTNING_DEF = 11,
        ICE_DEF = 12,
        BUILDER = 13,
        WORKSHOP = 14,
        NEST = 15
    }

    public BuildingType type;

    public GameObject buildingMenuPrefab;

    /// <summary>
    /// These time and cost fields are not serialized; BuildingConfigurations.SetConfigs fills them
    /// for the current level in Init and when an upgrade finishes.
    /// </summary>
    [NonSerialized]
    public int buildingTime;

    [NonSerialized]
    public int buildingCost;

    [NonSerialized]
    public int upgradeTime;

    [NonSerialized]
    public int upgradeCost;

    [NonSerialized]
    public ResourceManager.ResourceType costResource;

    public int buildingLevel = 1;
    
    public bool isBuilt;

    /// <summary>
    /// Zero means construction has not started; Init and HasBeenValidated rely on this.
    /// </summary>
    [HideInInspector]
    public double buildingStartedTimestamp;

    [HideInInspector]
    public bool isUpgrading;

    [HideInInspector]
    public double upgradeStartedTimestamp;

    [HideInInspector]
    public float roomContentHealth;
    private float contentDamage;

    /// <summary>
    /// Original layer names of bringTheseAboveUIOnInspect, in the same index order, so
    /// OnHideInspectRoom can put each object back.
    /// </summary>
    List<string> realLayers = new List<string>();
    public bool placedToAFloor = true;

    private Vector3 lastPos;
    /// <summary>
    /// Null until the piece has first been dropped on a valid spot; MoveBackToValidPos then deletes
    /// the piece instead of moving it.
    /// </summary>
    private Vector3? lastValidPos;

    public GameObject contentDestroyedPrefab;

    public List<GameObject> bringTheseAboveUIOnInspect;

    private Collider2D floorCollider;

    public List<Target.TargetTag> targetTags;
    /// <summary>
    /// Holds the attack collider's size and local offset; GetAttackableRect moves it to the current
    /// world position.
    /// </summary>
    private Rect attackableRect;

    public BoxCollider2D attackCollider;
    public BoxCollider2D buildModeCollider;

    /// <summary>
    /// Set by the tutorial; when present, the next finished move snaps the piece here.
    /// </summary>
    private Vector2? requiredTutorialPlacement;

    public List<ConnectionPoint> points = new List<ConnectionPoint>();
    public HashSet<ConnectionPoint> kinematicPoints = new HashSet<ConnectionPoint>();

    protected void Awake()
    {
        base.Awake();
        Target.TargetCreated(this);
        attackableRect = new Rect();
        attackableRect.width = attackCollider.size.x;
        attackableRect.height = attackCollider.size.y;
        attackableRect.center = attackCollider.offset;
        // Pieces that are already built set themselves up at once; others wait for a later Init
        // call.
        if (isBuilt)
        {
            Init();
        }
        for (int i = 0; i < bringTheseAboveUIOnInspect.Count; i++)
        {
            realLayers.Add(LayerMask.LayerToName(this.bringTheseAboveUIOnInspect[i].layer));
        }
        // Every new piece is announced as started to IBuildHandler listeners.
        GameViewBehaviour.BroadcastToAllGameObjectsWithInterface<IBuildHandler>(x => x.OnBuildStarted(this));
    }

    public bool HasBeenValidated()
    {
        // Counts as validated once built or once its construction timer has started.
        return isBuilt || buildingStartedTimestamp > 0;
    }

    protected override void Start()
    {
        base.Start();
        lastPos = transform.position;
        // z is dropped so later move checks compare only positions in the plane.
        lastPos.z = 0;
        FloorPiece floor = GetComponentInChildren<FloorPiece>();
        if (floor != null)
        {
            // The floor's collider is kept so that OnCollisionEnter2D can skip it.
            floorCollider = floor.GetComponent<Collider2D>();
        }
        GameViewBehaviour.BroadcastToAllGameObjectsWithInterface<IRoomCreatedHandler>(x => x.OnRoomCreated(this));
    }

    private bool isMoving;

    public void Init()
    {
        BuildingConfigurations.SetConfigs(this, buildingLevel);
        // Passing false applies built state to the features without saving or logging.
        SetBuilt(false);
        lastValidPos = transform.position;
        // Construction starts only for a fresh piece: not built and no timer yet.
        if (!isBuilt && buildingStartedTimestamp == 0)
        {
            StartConstruction();
        }
        foreach (BuildingFeature feature in GetComponents<BuildingFeature>())
        {
            feature.isUpgrading = isUpgrading;
        }
        // The build-mode collider is active only in the build view.
        if(GameViewBehaviour.currentGameView != GameViewController.GameView.Build)
        {
            buildModeCollider.gameObject.SetActive(false);
        }
    }

    protected override void Update ()
    {
        base.Update();
        if (GUIViewController.GetSingleton().currentViewMode == GUIViewController.ViewMode.MAIN)
        {
            if (!isBuilt || isUpgrading)
            {
                if (!isBuilt)
                {
                    // Checked only in the MAIN view. Example: started at 1000 with buildingTime
                    // 60, the room is built once the debugged timestamp reaches 1060. Editor mode
                    // finishes at once.
                    if (Helper.GetDebuggedTimestamp() >= buildingStartedTimestamp + buildingTime || ConstructionSingleton.IS_EDITOR)
                    {
                        isBuilt = true;
                        SetBuilt(true);
                    }
                }
                if (isUpgrading)
                {
                    if (Helper.GetDebuggedTimestamp() >= upgradeStartedTimestamp + upgradeTime || ConstructionSingleton.IS_EDITOR)
                    {
                        isUpgrading = false;
                        OnUpgradeFinished();
                    }
                }
            }
        }
    }

    public override void FixedUpdate() {
        base.FixedUpdate();
        if (GUIViewController.GetSingleton().currentViewMode == GUIViewController.ViewMode.ATTACK || GUIViewController.GetSingleton().currentViewMode == GUIViewController.ViewMode.VALIDATE)
        {
            // eulerAngles.z lies in 0 to 360, so both checks are needed. 20 fails the first test
            // and the room stays; 340 gives 20 on the second test and the room stays; 300 passes
            // both and the room is destroyed. This applies only in the attack and validate views.
            if (Mathf.Abs(transform.rotation.eulerAngles.z) > 35f)
            {
                if (Mathf.Abs(transform.rotation.eulerAngles.z - 360f) > 35f)
                {
                    DestroyPiece();
                }
            }
        }
    }

    protected override void OnDamageReceived(float damage)
    {
        GameViewBehaviour.BroadcastToAllGameObjectsWithInterface<IRoomDamagedHandler>(x => x.RoomDamaged(this, damage));
    }

    public override void HitDamage(float damage, bool isStructural)
    {
        isStructural = true; // all damage is structural in the new combat
        if (isStructural || contentDamage > roomContentHealth)
        {
            // cant go under 25%
            if (tutorialCantGoBelow25PercentHealth && damage + forceTaken > forceToEndure * 0.75f)
            {
                // Damage is cut so that the force taken stops at 75% of forceToEndure. Example:
                // with forceToEndure 100, forceTaken 70 and damage 10, the hit becomes 5.
                damage = forceToEndure * 0.75f - forceTaken;
            }
            base.HitDamage(damage, true);
        }
        else
        {
            contentDamage += damage;
            if (contentDamage >= roomContentHealth)
            {
                GameObject contentDestroyed = GameObject.Instantiate(contentDestroyedPrefab);
                contentDestroyed.transform.parent = transform;
                contentDestroyed.transform.position = transform.position;
            }
        }
    }

    protected override void OnCollisionEnter2D(Collision2D collision)
    {
        // hide ground collisions
        if (collision.contacts[0].otherCollider != floorCollider)
        {
            base.OnCollisionEnter2D(collision);
        }
    }

    public void SetBuilt(bool justBuilt = false)
    {
        if (isBuilt)
        {
            foreach (BuildingFeature feature in GetComponents<BuildingFeature>())
            {
                feature.isBuilt = true;
                feature.AfterConstructed();
            }
            // During an upgrade the builder stays claimed; OnUpgradeFinished releases it.
            if (!isUpgrading)
            {
                GameViewBehaviour.BroadcastToAllGameObjectsWithInterface<IBuildHandler>(x => x.OnBuildFinished(this));
            }
            // Only a fresh completion saves and logs; restoring a built piece through Init does
            // neither.
            if (justBuilt)
            {
                SaveGameStateManager.GetSingleton().OnCastleChanged(true);
                SaveGameStateManager.GetSingleton().OnEconomyChanged(true);
                LoggingHelper.Logger.Log("room_built", new Dictionary<string, object>() {
                    { "type", type}
                });
            }
        }
    }

    protected override void DoOnMouseDown()
    {
        base.DoOnMouseDown();
        if (GUIViewController.GetSingleton().currentViewMode != GUIViewController.ViewMode.BUILD)
        {
            // Outside the build view, tells PinchZoom that the press began on a building.
            PinchZoom.GetSingleton().BuildingPointerDown();
        }
    }

    protected override void DoOnMouseUp()
    {
        base.DoOnMouseUp();
        if (GUIViewController.GetSingleton().currentViewMode != GUIViewController.ViewMode.MAIN)
        {
            return;
        }
        // Taps that turned into a drag or pinch are ignored.
        if (!(PinchZoom.currentTouchIsDragOrPinch))
        {
            bool blockGenerating = false;
            // other building features
            foreach (BuildingFeature feature in GetComponents<BuildingFeature>())
            {
                // Every feature's OnClick runs, even after one has returned true.
                if (feature.OnClick())
                {
                    blockGenerating = true;
                }
            }
            if (!blockGenerating)
            {
                // resource generation (dont double dip)
                ResourceGenerator rg = GetComponent<ResourceGenerator>();
                // A generator that handles the tap ends it, so the inspect view does not open as
                // well.
                if (rg != null && rg.OnClick())
                {
                    return;
                }
                if (TutorialManager.buildingInspectEnabled)
                {
                    GameViewBehaviour.BroadcastToAllGameObjectsWithInterface<IInspectRoomHandler>(x => x.OnDisplayInspectRoom(this));
                }
            }
        }
    }

    public void StartConstruction()
    {
        // Outside the MAIN view nothing is recorded, and the timestamp stays zero.
        if (GUIViewController.GetSingleton().currentViewMode == GUIViewController.ViewMode.MAIN)
        {
            buildingStartedTimestamp = Helper.GetDebuggedTimestamp();
            foreach (BuildingFeature feature in GetComponents<BuildingFeature>())
            {
                feature.StartConstruction();
            }
            SaveGameStateManager.GetSingleton().OnCastleChanged(false);
            SaveGameStateManager.GetSingleton().OnEconomyChanged(false);
        }
    }

    public void OnMoved()
    {
        // Moves under 0.1 units are ignored.
        if (Vector2.Distance(lastPos, transform.position) < 0.1f)
        {
            return;
        }
        lastPos = transform.position;
        lastPos.z = 0;
        if (!isMoving)
        {
            isMoving = true;
        }
    }

    public void OnMoveCompleted()
    {
        // The tutorial snap replaces the drop spot and completes its objective before the position
        // is checked.
        if (requiredTutorialPlacement.HasValue)
        {
            transform.position = requiredTutorialPlacement.Value;
            requiredTutorialPlacement = null;
            GameViewBehaviour.BroadcastToAllGameObjectsWithInterface<ICompleteTutorialObjectiveHandler>(x => x.OnTutorialObjectiveCompleted());
        }
        if (IsValidPosition())
        {
            // The first valid placement of an unbuilt piece is reported once; after that,
            // lastValidPos is set.
            if (!lastValidPos.HasValue && !isBuilt)
            {
                ConstructionSingleton.GetSingleton().OnBuildingPlacedSuccessfully(this);
            }
            lastValidPos = transform.position;
        }
        else
        {
            // isMoving stays true until the coroutine brings the piece back to a spot that passes
            // the check.
            StartCoroutine(MoveBackToValidPos());
            return;
        }
        isMoving = false;
        return;
    }

    public bool IsValidPosition()
    {
        // Builds a bitmask of the three named layers.
        int layerMask = 1 << LayerMask.NameToLayer("ConstructionSmalleInner") |
            1 << LayerMask.NameToLayer("Rooms") | 1 << LayerMask.NameToLayer("Ground");
        Vector3 boundsMin = buildModeCollider.bounds.min;
        Vector3 boundsMax = buildModeCollider.bounds.max;
        
        Collider2D[] c2ds = Physics2D.OverlapAreaAll(boundsMin, boundsMax, layerMask);
        foreach (Collider2D c2d in c2ds)
        {
            // The piece's own child colliders are skipped; any other collider in the area makes
            // the position invalid.
            if (!base.gameObject.GetComponentsInChildren<Collider2D>().Contains(c2d))
            {
                return false;
            }
        }

        return true;
    }

    private IEnumerator MoveBackToValidPos()
    {
        if (lastValidPos == null)
        {
            // A piece that was never validly placed is removed, and the room list is restored.
            DestroyImmediate(gameObject);
            GameViewBehaviour.BroadcastToAllGameObjectsWithInterface<IBuildShowRoomsHandler>(x => x.OnReturnRooms());
        }
        else
        {
            transform.position = lastValidPos.Value;
            // After one frame end OnMoveCompleted checks again at the restored spot; if that spot
            // is also blocked, the cycle repeats.
            yield return new WaitForEndOfFrame();
            OnMoveCompleted();
        }
    }

    public void Upgrade()
    {
        if (CanUpgrade())
        {
            // Needs both an upgrade that is allowed and a free builder; the cost is then taken
            // asynchronously and DoUpgrade receives the result.
            if (Builder.HasBuilderFree())
            {
                ResourceManager.GetSingleton().AsyncTryConsumeResource(costResource, upgradeCost, DoUpgrade);
            }
        }
    }

    private void DoUpgrade(bool successful)
    {
        // A failed payment leaves the room unchanged.
        if (successful)
        {
            isUpgrading = true;
            upgradeStartedTimestamp = Helper.GetDebuggedTimestamp();
            foreach (BuildingFeature feature in GetComponents<BuildingFeature>())
            {
                feature.OnUpgradeStarted();
            }
            // Broadcast so that an idle builder claims the room for the upgrade.
            GameViewBehaviour.BroadcastToAllGameObjectsWithInterface<IBuildHandler>(x => x.OnBuildStarted(this));
            SaveGameStateManager.GetSingleton().OnCastleChanged(false);
            SaveGameStateManager.GetSingleton().OnEconomyChanged(false);
            LoggingHelper.Logger.Log("room_upgrade_started", new Dictionary<string, object>() {
                { "type", type },
                { "level", buildingLevel}
            });
        }
    }

    private void OnUpgradeFinished()
    {
        // The level goes up before the configs reload, so the times and costs belong to the new
        // level.
        buildingLevel++;
        BuildingConfigurations.SetConfigs(this, buildingLevel);
        foreach (BuildingFeature feature in GetComponents<BuildingFeature>())
        {
            feature.OnUpgradeFinished();
        }
        GameViewBehaviour.BroadcastToAllGameObjectsWithInterface<IBuildHandler>(x => x.OnBuildFinished(this));
        SaveGameStateManager.GetSingleton().OnCastleChanged(false);
        SaveGameStateManager.GetSingleton().OnEconomyChanged(false);
        LoggingHelper.Logger.Log("room_upgrade_finished", new Dictionary<string, object>() {
                { "type", type },
                { "level", buildingLevel}
            });
    }

    public override void DoDeletePiece()
    {
        // Deleting works only in editor mode; a deleted throne room is replaced by a new one at
        // (0, 20).
        if (ConstructionSingleton.IS_EDITOR)
        {
            DestroyPiece();
            if (type == BuildingType.THRONE_ROOM)
            {
                BuildingPiece piece;
                ConstructionSingleton.GetSingleton().BuildBuilding(BuildingType.THRONE_ROOM, new Vector3(0, 20), out piece);
            }
        }
    }

    protected override void DestroyPiece()
    {
        foreach (ConnectionPoint chp in points)
        {
            if (chp != null)
            {
                // Points still used by other pieces, or foundation points, are moved to this
                // piece's parent so they are not destroyed with it, then detached; unused points
                // are destroyed.
                if (chp.pieces.Count > 0 || chp.isFoundation)
                {
                    chp.transform.parent = transform.parent;
                    chp.RemovePieceConnection(this);
                }
                else
                {
                    chp.DestroyPoint();
                }
            }
        }
        base.DestroyPiece();
    }

    protected void OnDestroy()
    {
        base.OnDestroy();
        GameViewBehaviour.BroadcastToAllGameObjectsWithInterface<IRoomCreatedHandler>(x => x.OnRoomDestroyed(this));
        Target.TargetDestroyed(this);
    }

    public bool CanUpgrade()
    {
        // Example: at level 3 with a config maximum of 5 but a level limit of 3, the room cannot
        // upgrade.
        return isBuilt && !isUpgrading && buildingLevel < BuildingConfigurations.MaxLevel(this) && ConstructionSingleton.GetSingleton().GetBuildingLevelLimit(type) > buildingLevel;
    }

    public override List<ConnectionPoint> GetPoints()
    {
        return points;
    }

    #region BuildingFeature events

    public void OnSelect()
    {
        foreach (BuildingFeature feature in GetComponents<BuildingFeature>())
        {
            feature.OnSelect();
        }
    }

    public void OnDeselect()
    {
        foreach (BuildingFeature feature in GetComponents<BuildingFeature>())
        {
            feature.OnDeselect();
        }
    }

    #endregion
    #region targetable

    public bool IsTargetable()
    {
        // Unity's overloaded equality treats destroyed objects as null, so a destroyed room is not
        // targetable.
        if (this == null) { return false; }
        if (gameObject == null) { return false; }
        return true;
    }

    public bool HasAnyTargetingTag(params Target.TargetTag[] tags)
    {
        // An empty tag list returns false here, while HasAllTargetingTags returns true for one.
        foreach (Target.TargetTag tag in tags)
        {
            if (targetTags.Contains(tag))
            {
                return true;
            }
        }
        return false;
    }

    public bool HasAllTargetingTags(params Target.TargetTag[] tags)
    {
        foreach (Target.TargetTag tag in tags)
        {
            if (!targetTags.Contains(tag))
            {
                return false;
            }
        }
        return true;
    }

    public Target.Team GetTeam()
    {
        return Target.Team.Defender;
    }

    public GameObject GetGameObject()
    {
        if (this == null) { return null; }
        return gameObject;
    }

    public void ApplyDamage(float amount)
    {
        // Passed as non-structural, but HitDamage treats all damage as structural.
        HitDamage(amount, false);
    }

    public Rect GetAttackableRect()
    {
        Rect rect = new Rect();
        Debug.Log(attackableRect.center);
        rect.width = attackableRect.width;
        rect.height = attackableRect.height;
        // Only the centre moves; size stays the same and rotation is ignored. Position (10, 2)
        // with offset (0, 1.5) gives centre (10, 3.5).
        rect.center = (Vector2)transform.position + attackableRect.center;
        return rect;
    }
    #endregion


    #region IInspectRoomHandler
    public void OnDisplayInspectRoom(BuildingPiece buildingPiece)
    {
        // The broadcast reaches every room, but only the inspected one raises its objects.
        if (buildingPiece != this)
        {
            return;
        }
        for (int i = 0; i < bringTheseAboveUIOnInspect.Count; i++)
        {
            this.bringTheseAboveUIOnInspect[i].layer = LayerMask.NameToLayer("Above UI");
        }
    }

    public void OnHideInspectRoom()
    {
        for (int i = 0; i < bringTheseAboveUIOnInspect.Count; i++)
        {
            // Restores by index from realLayers, so the list must keep the length it had in Awake.
            this.bringTheseAboveUIOnInspect[i].layer = LayerMask.NameToLayer(this.realLayers[i]);
        }
    }
    #endregion

    #region tutorial

    public void SetTutorialRequiredPosition(Vector2 pos)
    {
        requiredTutorialPlacement = pos;
    }
    
    public void InstantComplete()
    {
        // Does nothing if already built; otherwise it completes with saving and logging, as a
        // timer would.
        if (isBuilt)
        {
            return;
        }
        isBuilt = true;
        SetBuilt(true);
    }

    public void OnEnterTutorialState(TutorialManager tutorialManager, TutorialManager.TutorialState newState)
    {
        // Fire and whelp steps keep rooms above 25% health, troop deployment blocks structural
        // damage, and every other state clears both limits.
        if (newState == TutorialManager.TutorialState.FireAtCastle || newState == TutorialManager.TutorialState.SelectWhelp)
        {
            tutorialCantTakeStructuralDamage = false;
            tutorialCantGoBelow25PercentHealth = true;
        }
        else if (newState == TutorialManager.TutorialState.DeployTroops)
        {
            tutorialCantTakeStructuralDamage = true;
            tutorialCantGoBelow25PercentHealth = false;
        }
        else
        {
            tutorialCantTakeStructuralDamage = false;
            tutorialCantGoBelow25PercentHealth = false;
        }
    }
    #endregion
}
