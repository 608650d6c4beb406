/*
 * Declares the message interfaces that game objects implement to receive game events. Each one
 * extends Unity's IEventSystemHandler so that it can be delivered through the event system, as
 * UIValidate does with BroadcastToAllGameObjectsWithInterface. A sender calls one method with the
 * event data, and every receiver reacts on its own. Only query methods such as AmIInterestedIn,
 * IsValid and the ITargetHandler getters return anything. Many events come in show/hide or
 * start/end pairs, so receivers that keep state between the two depend on both calls arriving.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using System;

/// <summary>
/// The hide call names the view that is leaving and the next one. The display call names the view
/// that is arriving and the old one. Both carry the showTransitionUI flag.
/// </summary>
public interface IViewTransitionHandler : IEventSystemHandler
{
    /// <summary>
    /// Path of UI going out of view.
    /// </summary>
    void OnHideViewUI(GameViewController.GameView view, GameViewController.GameView nextView, bool showTransitionUI);

    /// <summary>
    /// Path of UI going into view.
    /// </summary>
    void OnDisplayNewUI(GameViewController.GameView view, GameViewController.GameView oldView, bool showTransitionUI);
}

/// <summary>
/// Passes both the old and new language so that receivers can compare them.
/// </summary>
public interface ILanguageSetHandler : IEventSystemHandler
{
    void OnLanguageSet(LanguageController.Language oldLanguage, LanguageController.Language newLanguage);
}

/// <summary>
/// Passes the previous and the new build material together.
/// </summary>
public interface IBuildMaterialChangedHandler : IEventSystemHandler
{
    void OnBuildMaterialChanged(GameViewData.BuildMaterial oldBuildMaterial, GameViewData.BuildMaterial newBuildMaterial);
}

/// <summary>
/// Used for the action of selecting a defense A-K when there is no ammo.
/// </summary>
public interface INoAmmoSelectedHandler : IEventSystemHandler
{
    /// <summary>
    /// Carries no data. Receivers only learn that a defense without ammo was picked.
    /// </summary>
    void OnNoAmmoSelected();
}

/// <summary>
/// Sent when something is started to be built.
/// </summary>
public interface IBuildHandler : IEventSystemHandler
{
    void OnBuildStarted(BuildingPiece room);
    void OnBuildFinished(BuildingPiece room);
}

/// <summary>
/// Handles the reaction on when the player wants to take more resources than he/she can afford.
/// </summary>
public interface IInsufficientResourceHandler : IEventSystemHandler
{
    /// <summary>
    /// Reports the current amount next to the required one, so the shortfall is requiredValue minus
    /// currentValue.
    /// </summary>
    void OnInsufficientResource(GameViewData.Resource resourceType, float currentValue, float requiredValue);
    /// <summary>
    /// Answers whether this receiver handles the given resource type, which allows filtering per
    /// resource.
    /// </summary>
    bool AmIInterestedIn(GameViewData.Resource resourceType);
}

/// <summary>
/// Handles the visibility of the hover over a room in sketch mode.
/// </summary>
public interface IShowUIElementHandler : IEventSystemHandler
{
    void OnUIElementShown();
}

/// <summary>
/// Handles when to pan the camera to a specific target.
/// </summary>
public interface IPanCameraToTargetHandler : IEventSystemHandler
{
    void OnPanCameraToTarget(Transform target, Vector3 offset);
    void OnMoveCameraToTarget(Vector3 worldPosition);
    void OnResetCameraPan();
}

/// <summary>
/// Used for resource changes, that way the GameResources can tell UI and other listeners that the amount has changed.
/// </summary>
public interface IResourceChangedHandler : IEventSystemHandler
{
    /// <summary>
    /// When a resource gives no limits, the range defaults to zero at the bottom and positive
    /// infinity at the top.
    /// </summary>
    void OnResourceChanged(GameViewData.Resource resourceType, float oldValue, float newValue, float minimumValue = 0, float maximumValue = float.PositiveInfinity);
    bool AmIInterestedIn(GameViewData.Resource resourceType);
}

public interface IPlayerInfoChangedHandler : IEventSystemHandler
{
    /// <summary>
    /// Player info values travel as strings, with the same per-type interest check as the resource
    /// handlers.
    /// </summary>
    void OnPlayerInfoChanged(GameViewData.PlayerInfo infoType, string oldValue, string newValue);
    bool AmIInterestedIn(GameViewData.PlayerInfo infoType);
}

/// <summary>
/// Used to handle when the game view changes.
/// </summary>
public interface IGameViewChangedHandler : IEventSystemHandler
{
    void OnGameViewChanged(GameViewController.GameView oldView, GameViewController.GameView newView, GameViewController.GameViewChangeSource source);
}

/// <summary>
/// Used for the action of pressing the button buy in the buy UI.
/// </summary>
public interface IDisplayBuyRoomHandler : IEventSystemHandler
{
    /// <summary>
    /// The display call carries the room info to show. The hide call carries nothing.
    /// </summary>
    void OnDisplayBuyRoom(GameViewData.RoomInfo roomInfo);
    void OnHideBuyRoom();
}

/// <summary>
/// Used for the action of pressing the buildings in the game.
/// </summary>
public interface IInspectRoomHandler : IEventSystemHandler
{
    void OnDisplayInspectRoom(BuildingPiece buildingPiece);
    void OnHideInspectRoom();
}

public interface ISelectAmmoHandler : IEventSystemHandler
{
    /// <summary>
    /// Selecting passes the chosen ammo type, and clearing carries no data.
    /// </summary>
    void OnAmmoSelected(AerialLauncher.AmmoType ammoType);
    void OnClearAmmoSelection();
}

public interface ITrainUnitHandler : IEventSystemHandler
{
    /// <summary>
    /// Fired with the ammo type of each unit that is queued.
    /// </summary>
    void OnUnitQueued(AerialLauncher.AmmoType ammoType);
}

public interface IBuildRoomHandler : IEventSystemHandler
{
    /// <summary>
    /// Carries the building type and the world position of the room that was built.
    /// </summary>
    void OnRoomBuilt(BuildingPiece.BuildingType buildingType, Vector3 position);
}

/// <summary>
/// Use for displaying a dialog that needs a OK!
/// Calback is called both on positive selection and cancellation.
/// </summary>
public interface IDialogWindowHandler : IEventSystemHandler
{
    /// <summary>
    /// windowID ties a shown dialog to its later hide call. inputCallback is optional, defaults to
    /// null and receives a string.
    /// </summary>
    void OnDialogWindowShown(int windowID, string text, List<GameViewBehaviour.DialogButton> buttons, bool cancellable, Action<string> inputCallback = null);
    void OnDialogWindowHidden(int windowID);
}

/// <summary>
/// Used for the action of pressing an crystal in the game.
/// </summary>
public interface ICrystalBunchPickHandler : IEventSystemHandler
{
    /// <summary>
    /// The effect call gives an amount and a transform. Pick-up hands over the crystal bunch
    /// itself.
    /// </summary>
    void OnCrystalBunchEffect(int amount, Transform transform);
    void OnCrystalBunchPickUp(CrystalBunch bunch);
}

/// <summary>
/// Handles the event of a piece being placed during the build state.
/// </summary>
public interface IPiecePlacedHandler : IEventSystemHandler
{
    void OnPiecePlaced(ConstructionPiece piece);
}

public interface IShowWeakPointHandler : IEventSystemHandler
{
    /// <summary>
    /// Passes the stressed piece together with its stress level.
    /// </summary>
    void OnShowWeakPoint(ConstructionPiece piece, float stressLevel);
}

/// <summary>
/// Handles the server connection.
/// </summary>
public interface IGameLoginHandler : IEventSystemHandler
{
    /// <summary>
    /// The login flow has three outcomes: show registration, a failure with its message, or login
    /// done.
    /// </summary>
    void OnRegisterShow();
    void OnRegisterFailed(string message);
    void OnLoginDone();
}

/// <summary>
/// Called when register has been pressed.
/// </summary>
public interface IGameRegisterHandler : IEventSystemHandler
{
    void OnRegister(string username);
}

public interface ICastleLoadedHandler : IEventSystemHandler
{
    void OnCastleLoaded();
}

public interface IFindOpponentHandler : IEventSystemHandler
{
    void OnOpponentFound();
    void OnOpponentNotFound();
}

public interface IServerBlocksHandler : IEventSystemHandler
{
    /// <summary>
    /// Passes the reason the server reported for the block.
    /// </summary>
    void OnServerBlocks(MessageQueue.ServerBlocksReason reason);
}

/// <summary>
/// Handles the health of structures in the build view.
/// </summary>
public interface IRoomCreatedHandler : IEventSystemHandler
{
    void OnRoomCreated(BuildingPiece buildingPiece);
    void OnRoomDestroyed(BuildingPiece buildingPiece);
}

/// <summary>
/// Handles rooms in the battle.
/// </summary>
public interface IRoomDamagedHandler : IEventSystemHandler
{
    /// <summary>
    /// Passes the damaged room and the amount of damage taken.
    /// </summary>
    void RoomDamaged(BuildingPiece piece, float damage);
}

/// <summary>
/// Handles the change of availability of some crystals.
/// </summary>
public interface ICrystalUseHandler : IEventSystemHandler
{
    /// <summary>
    /// Gives the crystal count and the shortage of the resource type. The player's choice comes
    /// back through the Action&lt;bool&gt; callback rather than a return value.
    /// </summary>
    void OnPromptCrystalUsage(int crystalCount, int amountOfResourcesLacking, ResourceManager.ResourceType type, Action<bool> callback);
}

/// <summary>
/// Handles what happens when a soldier is created.
/// </summary>
public interface IUnitCreatedHandler : IEventSystemHandler
{
    void OnUnitCreated(SoldierBaseController soldier);
    void OnUnitDestroyed(SoldierBaseController soldier);
}

public interface IPlaySoundHandler : IEventSystemHandler
{
    /// <summary>
    /// World sounds take a position and UI sounds do not. Both default to a volume of 1.
    /// </summary>
    void OnPlayWorldSoundEvent(string eventKey, Vector3 worldPosition, float volume = 1f);
    void OnPlayUISoundEvent(string eventKey, float volume = 1f);
}

public interface IDisplayBattleLog : IEventSystemHandler
{
    void OnBattleLogShow();
}

public interface ISetOnlyBuildableRoomHandler : IEventSystemHandler
{
    /// <summary>
    /// Limits building to one room type until the clear call.
    /// </summary>
    void OnSetOnlyBuildableRoom(BuildingPiece.BuildingType buildingType);
    void OnClearOnlyBuildableRoom();
}

/// <summary>
/// Used for handling when a defense has been selected, passes along the scripts that contains the methods for launching and more.
/// </summary>
public interface IDefenseSelectHandler : IEventSystemHandler
{
    /// <summary>
    /// Selecting passes the defense so that receivers can call its methods. Deselecting carries
    /// nothing.
    /// </summary>
    void OnDefenseSelected(ShootingDefense defense);
    void OnDefenseDeselected();
}

/// <summary>
/// Handles the tutorial highlights.
/// </summary>
public interface ITutorialHighlightHandler : IEventSystemHandler
{
    void OnTutorialHighlight(Transform t, bool world);
    void OnTutorialHighlightTarget(string highlightID);
    void OnClearTutorialHighlight(Transform t);
}

/// <summary>
/// Handles the show trainwindow events.
/// </summary>
public interface IShowTrainWindowHandler : IEventSystemHandler
{
    void OnShowTrainWindow(BuildingPiece buildingPiece);
    void OnHideTrainWindow();
}

/// <summary>
/// Makes sure that the draw cannot start outside a certain range.
/// </summary>
public interface ITutorialSetAllowedConnectionHandler : IEventSystemHandler
{
    /// <summary>
    /// Takes two points, from and to, which stay in force until the clear call.
    /// </summary>
    void OnTutorialSetAllowedConnection(Vector2 from, Vector2 to);
    void OnClearAllowedConnection();
}


/// <summary>
/// Used to check that the forces are computed before attacking.
/// </summary>
public interface IPreValidatedObject : IEventSystemHandler
{
    /// <summary>
    /// The only query in its group: a receiver answers whether it is valid.
    /// </summary>
    bool IsValid();
}

/// <summary>
/// Communicates with validation.
/// </summary>
public interface IValidationHandler : IEventSystemHandler
{
    void OnValidationStarted(ConstructionValidator validator);
    void OnValidationEnded(ConstructionValidator validator, bool successful);
}

/// <summary>
/// Communicates with attack.
/// </summary>
public interface IAttackHandler : IEventSystemHandler
{
    void OnAttackStarted(AttackManager attackManager);
    void OnAttackEnded(AttackManager attackManager, bool victory);
    /// <summary>
    /// Reports the number of stars reached during an attack, separately from the start and end
    /// calls.
    /// </summary>
    void OnStarAchieved(int stars);
}

/// <summary>
/// Communicates when a wall gets drawn in the tutorial state.
/// </summary>
public interface ITutorialWallDrawnHandler : IEventSystemHandler
{
    void OnTutorialWallDrawn();
}

/// <summary>
/// Handles the event of tutorial updating the build UI.
/// </summary>
public interface ITutorialRefreshAttackInventoryHandler : IEventSystemHandler
{
    void OnTutorialRefreshAttackInventory();
}

/// <summary>
/// Shows and hides the tutorial dialog lines.
/// </summary>
public interface IDisplayTutorialDialogHandler : IEventSystemHandler
{
    /// <summary>
    /// Along with the character and dialog key, seven flags control blocking, whether the task must
    /// be finished to continue and the on-screen placement.
    /// </summary>
    void OnDisplayTutorialDialog(TutorialDialogController.TutorialCharacter character, string dialogKey, bool blockInteraction, bool requireTaskCompletionToContinue, bool keepBlockingAfterLine, bool displayOnTopLeft, bool displayOnBottomRight);
    void OnHideTutorialDialog();
}

public interface IBuildShowRoomsHandler : IEventSystemHandler
{
    void OnTemporarilyHideRooms();
    void OnReturnRooms();
}

public interface ICompleteTutorialObjectiveHandler : IEventSystemHandler
{
    void OnTutorialObjectiveCompleted();
}

public interface IEnterTutorialStateHandler : IEventSystemHandler
{
    void OnEnterTutorialState(TutorialManager tutorialManager, TutorialManager.TutorialState newState);
}

public interface ISpawnEffectHandler : IEventSystemHandler
{
    /// <summary>
    /// Size defaults to 1 and delay to 0, so a bare call spawns the effect at once at normal size.
    /// </summary>
    void SpawnEffect(EffectManager.EffectType effectType, Vector3 worldPosition, float size = 1f, float delay = 0f);
}

public interface ITakeBlurSnapshotHandler : IEventSystemHandler
{
    void OnTakeBlurSnapshot();
}

public interface ITargetHandler : IEventSystemHandler
{
    /// <summary>
    /// A combat target answers queries about itself. The tag checks take any number of tags and ask
    /// whether at least one, or all, are present.
    /// </summary>
    bool IsTargetable();
    bool HasAnyTargetingTag(params Target.TargetTag[] tags);
    bool HasAllTargetingTags(params Target.TargetTag[] tags);
    Target.Team GetTeam();
    GameObject GetGameObject();
    /// <summary>
    /// The rectangle in which the target can be attacked.
    /// </summary>
    Rect GetAttackableRect();
    /// <summary>
    /// Receives the damage amount to apply.
    /// </summary>
    void ApplyDamage(float amount);
}

/// <summary>
/// Notifies a UI game view when it is shown or hidden.
/// </summary>
public interface IUIGameViewHandler : IEventSystemHandler
{
    /// <summary>
    /// Sent to a UI game view when it is shown and when it is hidden.
    /// </summary>
    void OnGameViewShown();
    void OnGameViewHidden();
}

public interface IWallRangeHandler : IEventSystemHandler
{
    /// <summary>
    /// The show call carries the marker's world point, the target point and the wall material.
    /// WallRangeIndicator implements it.
    /// </summary>
    void OnShowWallRange(Vector2 world, Vector2 targetPosition, ConstructionPiece.PieceType pieceType);
    void OnHideWallRange();
}
