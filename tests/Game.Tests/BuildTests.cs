// Build a room and draw walls in the Build view, with the Build scene and the UI Build view objects.
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

public class BuildTests : GameWorld
{
    /// <summary>
    /// Set by EnterBuild: the Sleeping Quarters button, the room specs window and the crystal
    /// prompt shown when gold is short.
    /// </summary>
    UIRoomButton button;
    UIRoomSpecsWindow specs;
    UIPromptyCrystalUse prompt;

    internal static UIRoomButton Button(BuildingPiece.BuildingType type)
    {
        // Single throws if no button, or more than one button, has this building type.
        return UnityEngine.Object.FindObjectsOfType<UIRoomButton>().Single(b => b.buildingType == type);
    }

    /// <summary>A player past the tutorial enters the Build view from Main.</summary>
    void EnterBuild()
    {
        StartPastTutorial("Builder");
        // The castle must sit at its home position before Build is entered.
        Assert.Equal(new Vector3(0, 0.5f, 0), ConstructionSingleton.GetSingleton().transform.position);
        button = Button(BuildingPiece.BuildingType.SLEEPING_QUARTERS);
        specs = Find<UIRoomSpecsWindow>();
        prompt = Find<UIPromptyCrystalUse>();
        Click(UI, "Build button");
        // Waits until the Build view is active, the button counts are filled in, the Build GUI is
        // current and the castle's rooms are spawned. Dragging earlier could hit a button with no
        // data or an empty castle.
        Assert.True(RunUntil(() => View == GameViewController.GameView.Build && button.available.text != ""
            && GUIViewController.GetSingleton() is BuildGUIView && ConstructionSingleton.GetSingleton().GetComponentsInChildren<BuildingPiece>().Length > 0));
        // Two more frames let the view settle before the test acts.
        Host.RunFrames(2);
    }

    static void SelectStone() { Click(GameObject.Find("Materials").transform, "Stone"); }

    static BuildingPiece[] Rooms(BuildingPiece.BuildingType type)
    {
        return ConstructionSingleton.GetSingleton().GetComponentsInChildren<BuildingPiece>().Where(b => b.type == type).ToArray();
    }

    static Vector3 ToScreen(Camera camera, Vector3 world) { return camera.WorldToScreenPoint(world); }

    // Drags the room button out into the castle and lets go over a world spot, as the event system and the pointer do.
    void DragRoom(Vector3 target) { DragRoom(button, target); }

    /// <summary>
    /// whileHeld runs during the drag, which lets a test check state while the room is still held.
    /// </summary>
    internal static void DragRoom(UIRoomButton button, Vector3 target, Action whileHeld = null)
    {
        Assert.True(button.GetComponent<Image>().enabled);   // the event system hits only a shown button
        Camera ui = UnityEngine.Object.FindObjectOfType<UICameraController>().cam;
        // The button's screen point comes from the UI camera, while the drop target comes from the
        // main camera that shows the castle.
        Vector3 start = ToScreen(ui, button.transform.position);
        Vector3 over = ToScreen(Camera.main, target);
        // The pointer first moves 60 and then 150 pixels down from the button, so the drag clearly
        // leaves the button bar before heading to the target. The last position is repeated so the
        // final move and the release both happen over the target.
        DragOn(button.gameObject, whileHeld, start, start + new Vector3(0, -60, 0), start + new Vector3(0, -150, 0), over, over);
        // Three frames let the drop be placed and paid for.
        Host.RunFrames(3);
    }

    [Fact]
    public void DraggingARoomButtonBuildsTheRoomAndPaysItsCost()
    {
        EnterBuild();
        Assert.True(StaticGameUtility.useSketch);
        Assert.Equal(StaticGameUtility.castleData.buildings.Count, StaticGameUtility.sketchData.buildings.Count);
        Assert.Equal(StaticGameUtility.castleData.buildings.Count, ConstructionSingleton.GetSingleton().GetComponentsInChildren<BuildingPiece>().Length);
        // "0/1" means none of this type is built and one is allowed.
        Assert.Equal("0/1", button.available.text);
        Assert.Equal("200", button.price.text);
        Assert.True(button.goldIcon.enabled);
        Assert.True(button.GetComponent<Animator>().GetBool("buildable"));
        Click(button.GetComponent<Button>());
        Assert.True(specs.GetComponent<Animator>().GetBool("showing"));
        Assert.True(specs.buyButton.interactable);

        UIRoomButton nest = Button(BuildingPiece.BuildingType.NEST);
        Assert.True(nest.GetComponent<Animator>().GetBool("buildable"));
        CanvasGroup roomButtons = button.transform.parent.GetComponent<CanvasGroup>();
        // Dropped at (-10, -2), an empty spot.
        DragRoom(button, new Vector3(-10, -2, 0), () => Assert.Equal(0, roomButtons.alpha));   // hidden while the room is dragged
        BuildingPiece room = Rooms(BuildingPiece.BuildingType.SLEEPING_QUARTERS).Single();
        Assert.True(Vector3.Distance(new Vector3(-10, -2, 0), room.transform.position) < 0.01f);
        // 600 starting gold minus the 200 price gives 400.
        Assert.Equal(400, Gold);
        Assert.Equal(1, roomButtons.alpha);
        Assert.Equal("1/1", button.available.text);
        Assert.False(button.GetComponent<Animator>().GetBool("buildable"));
        // The Nest is refused because the builder is now busy, not because it costs too much.
        Assert.False(nest.GetComponent<Animator>().GetBool("buildable"));   // the one builder is busy
    }

    [Fact]
    public void ShortOfGoldTheCrystalPromptPaysOrCancellingRemovesTheRoom()
    {
        EnterBuild();
        // This leaves 100 gold against a 200 price, so 100 is missing, and the prompt offers 10
        // crystals for it.
        ResourceManager.GetSingleton().AddToResource(ResourceManager.ResourceType.GOLD, -500);
        DragRoom(new Vector3(-10, -2, 0));
        Assert.True(prompt.GetComponent<Animator>().GetBool("showing"));
        Assert.Equal("100", prompt.coinCount.text);
        Assert.Equal("10", prompt.crystalCountText.text);
        // Cancelling removes the dropped room, charges nothing and frees the builder again.
        Click(prompt, "Cancel");
        Assert.Empty(Rooms(BuildingPiece.BuildingType.SLEEPING_QUARTERS));
        Assert.Equal(100, Gold);
        Assert.True(Builder.HasBuilderFree());

        // A second drop of the same room must not log an exception.
        Assert.DoesNotContain("Exception", ErrorsDuring(() => DragRoom(new Vector3(-10, -2, 0))));
        Click(prompt, "Use");
        Host.Frame();
        BuildingPiece room = Rooms(BuildingPiece.BuildingType.SLEEPING_QUARTERS).Single();
        UIRoomOutlineHud outline = room.GetComponentInChildren<UIRoomOutlineHud>();   // the removed room's hud went with it
        Assert.True(outline != null && outline.gameObject.activeInHierarchy);
        // Using crystals spends the remaining 100 gold and takes 10 crystals, so crystals go from
        // 100 to 90.
        Assert.Equal(0, Gold);
        Assert.Equal(90, ResourceManager.GetSingleton().GetAmount(ResourceManager.ResourceType.CRYSTAL));
    }

    [Fact]
    public void TooManyOfATypeOrNoFreeBuilderRefusesTheRoom()
    {
        EnterBuild();
        UIRoomButton generator = Button(BuildingPiece.BuildingType.GOLD_GENERATOR);
        // Gold generators: one of two allowed is built, and the price is in mana.
        Assert.Equal("1/2", generator.available.text);
        Assert.True(generator.manaIcon.enabled);
        Assert.False(generator.goldIcon.enabled);
        UIRoomButton fire = Button(BuildingPiece.BuildingType.FIRE_DEF);
        Assert.Equal("1/1", fire.available.text);
        Assert.False(fire.GetComponent<Animator>().GetBool("buildable"));
        // The Fire defence is at its limit of 1/1, so dropping another leaves only the existing
        // one.
        DragRoom(fire, new Vector3(-10, -2, 0));
        Assert.Single(Rooms(BuildingPiece.BuildingType.FIRE_DEF));

        DragRoom(Button(BuildingPiece.BuildingType.SLEEPING_QUARTERS), new Vector3(-10, -2, 0));
        Assert.Single(Rooms(BuildingPiece.BuildingType.SLEEPING_QUARTERS));
        // The Quarters took the only builder, so the Nest is not placed.
        DragRoom(Button(BuildingPiece.BuildingType.NEST), new Vector3(-18, -2, 0));
        Assert.Empty(Rooms(BuildingPiece.BuildingType.NEST));
        Assert.Equal(ConstructionSingleton.BuildAttemptResult.NoBuilders, ConstructionSingleton.GetSingleton().CanIBuild(BuildingPiece.BuildingType.NEST));
        // Only the Quarters was paid: 600 minus 200.
        Assert.Equal(400, Gold);
    }

    [Fact]
    public void ARoomOnAnOccupiedSpotIsRemovedUnpaid()
    {
        EnterBuild();
        // (4, -2) is already taken, so the room is removed and no gold is charged.
        DragRoom(new Vector3(4, -2, 0));
        Assert.Empty(Rooms(BuildingPiece.BuildingType.SLEEPING_QUARTERS));
        Assert.Equal(600, Gold);
    }

    // Leaves Build through the Validate view and confirms the castle, back to Main.
    static void ConfirmToMain()
    {
        Click(UI, "Validate button");
        // Entering Validate also loads the Validate scene, and both must be true before Confirm
        // can be clicked.
        Assert.True(RunUntil(() => View == GameViewController.GameView.Validate && Application.loadedLevelName == "Validate"));
        Click(Find<UIValidate>(), "Confirm");
        // Confirm returns to the Main scene with the castle shown.
        Assert.True(RunUntil(() => CastleShown() && Application.loadedLevelName == "Main"));
    }

    [Fact]
    public void TheConfirmedRoomIsBuiltInMainAfterItsTimeAndSaved()
    {
        EnterBuild();
        DragRoom(new Vector3(-10, -2, 0));
        ConfirmToMain();
        BuildingPiece room = Rooms(BuildingPiece.BuildingType.SLEEPING_QUARTERS).Single();
        Assert.False(room.isBuilt);
        // One second of running is not enough to finish the room.
        Host.RunFor(1);
        Assert.False(room.isBuilt);
        // Moving the game clock 5 seconds ahead, plus another second run, finishes it.
        Helper.debugJumpedTime += 5;
        Host.RunFor(1);
        Assert.True(room.isBuilt);

        // After a restart the room is still built and the gold is still 400, so both were saved.
        Restart();
        Application.LoadLevel(Scenes.First);
        Assert.True(RunUntil(CastleShown));
        Assert.True(Rooms(BuildingPiece.BuildingType.SLEEPING_QUARTERS).Single().isBuilt);
        Assert.Equal(400, Gold);
    }

    [Fact]
    public void OnTheNextBuildVisitAFreeBuilderLetsAnotherRoomBeDraggedOut()
    {
        EnterBuild();
        DragRoom(Button(BuildingPiece.BuildingType.NEST), new Vector3(-12, -2, 0));
        ConfirmToMain();
        Helper.debugJumpedTime += 5;
        // The built Nest frees the builder for the next visit to Build.
        Assert.True(RunUntil(() => Rooms(BuildingPiece.BuildingType.NEST).Single().isBuilt, 5));

        UIRoomButton workshop = Button(BuildingPiece.BuildingType.WORKSHOP);
        Click(UI, "Build button");
        // The workshop button's Image is enabled only once the view is shown, and DragRoom needs a
        // shown button.
        Assert.True(RunUntil(() => View == GameViewController.GameView.Build && workshop.GetComponent<Image>().enabled));   // the view is shown
        Assert.True(workshop.GetComponent<Animator>().GetBool("buildable"));
        DragRoom(workshop, new Vector3(-20, -2, 0));
        Assert.Single(Rooms(BuildingPiece.BuildingType.WORKSHOP));
        // 250 is what is left from 600 after paying for both the Nest and the Workshop.
        Assert.Equal(250, Gold);
    }

    static ConnectionPoint PointAt(float x, float y)
    {
        // Only points whose primaryPoint is null qualify. First throws if no such point lies
        // within 0.1 units.
        return UnityEngine.Object.FindObjectsOfType<ConnectionPoint>().First(p => p.primaryPoint == null && Vector2.Distance(p.transform.position, new Vector2(x, y)) < 0.1f);
    }

    static ConstructionPiece[] Walls() { return ConstructionSingleton.GetSingleton().GetComponentsInChildren<ConstructionPiece>(); }

    internal static ConstructionPiece WallBetween(float x1, float y1, float x2, float y2)
    {
        Func<ConnectionPoint, float, float, bool> at = (p, x, y) => Vector2.Distance(p.transform.position, new Vector2(x, y)) < 0.01f;   // simulated points sit within float error
        // A wall matches in either direction. SingleOrDefault returns null when there is none and
        // throws if two walls join the same points.
        return Walls().SingleOrDefault(w => w.startPoint != null && w.endPoint != null
            && (at(w.startPoint, x1, y1) && at(w.endPoint, x2, y2) || at(w.startPoint, x2, y2) && at(w.endPoint, x1, y1)));
    }

    static void PointerEvent<T>(GameObject target, ExecuteEvents.EventFunction<T> f) where T : IEventSystemHandler
    {
        // Sends the event straight to the target, with the current mouse position, instead of
        // relying on a raycast.
        ExecuteEvents.Execute(target, new PointerEventData(EventSystem.current) { position = Input.mousePosition }, f);
    }

    // Presses on the point at from, moves the pointer to to and lets go there.
    internal static void Draw(float x1, float y1, float x2, float y2)
    {
        // The start point is looked up before the wall is drawn, and both pointer events go to
        // this object.
        GameObject point = PointAt(x1, y1).gameObject;
        Input.SetMouse(Camera.main.WorldToScreenPoint(new Vector3(x1, y1, 0)));
        // The pointer is pressed, then the point gets its down event, and one frame passes before
        // the pointer moves.
        PressPointer();
        PointerEvent<IPointerDownHandler>(point, (h, d) => h.OnPointerDown((PointerEventData)d));
        Host.Frame();
        Input.SetMouse(Camera.main.WorldToScreenPoint(new Vector3(x2, y2, 0)));
        // Two frames let the drag follow the pointer to the end position before the pointer is
        // released.
        Host.RunFrames(2);
        ReleasePointer();
        PointerEvent<IPointerUpHandler>(point, (h, d) => h.OnPointerUp((PointerEventData)d));
        // Half a second lets the new wall be checked, placed or cancelled.
        Host.RunFor(0.5f);
    }

    /// <summary>
    /// Wood the player can still use without paying gold.
    /// </summary>
    static int FreeWood { get { return ConstructionInventory.GetSingleton().GetFreeMaterialCount(ConstructionPiece.PieceType.WOOD); } }

    [Fact]
    public void DrawingFromAPointToAFreeSpotBuildsAWallFromFreeMaterial()
    {
        EnterBuild();
        // The material buttons are Wood then Stone, and Wood starts out selected.
        Assert.Equal(new[] { "Wood", "Stone" }, GameObject.Find("Materials").GetComponentsInChildren<Text>().Select(t => t.text));
        int walls = Walls().Length;
        Draw(0, 0, 0, 4);
        ConstructionPiece wall = WallBetween(0, 0, 0, 4);
        Assert.NotNull(wall);
        Assert.Equal(ConstructionPiece.PieceType.WOOD, wall.type);
        Assert.Equal(4, wall.pieceLength, 3);
        Assert.Equal(walls + 1, Walls().Length);
        // Free wood goes from 5 to 4, and gold stays at 600.
        Assert.Equal(4, FreeWood);
        Assert.Equal(10, ConstructionInventory.GetSingleton().GetCount(ConstructionPiece.PieceType.WOOD));
        Assert.Equal(600, Gold);
    }

    [Fact]
    public void WithoutFreeStoneAStoneWallCostsGoldAndWhenShortCancellingTheCrystalsRemovesIt()
    {
        EnterBuild();
        SelectStone();
        Draw(-6, 0, -6, 4);
        Assert.Equal(ConstructionPiece.PieceType.STONE, WallBetween(-6, 0, -6, 4).type);
        // With no free stone, a stone wall costs 25 gold: 600 becomes 575, and free wood is
        // untouched.
        Assert.Equal(575, Gold);
        Assert.Equal(5, FreeWood);

        // 575 minus 565 leaves 10 gold, which is 15 short of 25, so the prompt asks for 15.
        ResourceManager.GetSingleton().AddToResource(ResourceManager.ResourceType.GOLD, -565);
        Draw(-2, 0, -2, 4);
        Assert.True(prompt.GetComponent<Animator>().GetBool("showing"));
        Assert.Equal("15", prompt.coinCount.text);
        Click(prompt, "Cancel");
        Host.RunFrames(2);
        Assert.Null(WallBetween(-2, 0, -2, 4));
        // Cancelling also removes the new end point that the wall created.
        Assert.DoesNotContain(UnityEngine.Object.FindObjectsOfType<ConnectionPoint>(), p => Vector2.Distance(p.transform.position, new Vector2(-2, 4)) < 0.1f);
        Assert.Equal(2, ConstructionInventory.GetSingleton().GetCount(ConstructionPiece.PieceType.STONE));
        Assert.Equal(10, Gold);
    }

    [Fact]
    public void StoneWallsStopAtTheCap()
    {
        EnterBuild();
        SelectStone();
        Assert.Equal(10, ConstructionInventory.GetSingleton().GetCapacity(ConstructionPiece.PieceType.STONE));
        // Draws ten stacked walls of length 4, from y = 0 up to y = 40.
        for (int y = 0; y < 40; y += 4)
            Draw(-6, y, -6, y + 4);
        // The count ends at the cap of 10 after nine paid walls, so one stone piece was already
        // counted.
        Assert.Equal(10, ConstructionInventory.GetSingleton().GetCount(ConstructionPiece.PieceType.STONE));
        Assert.NotNull(WallBetween(-6, 32, -6, 36));
        Assert.Null(WallBetween(-6, 36, -6, 40));
        // Nine walls at 25 gold each: 600 minus 225 leaves 375.
        Assert.Equal(600 - 9 * 25, Gold);
    }

    [Fact]
    public void ShortBelowGroundAlongGroundCrossingOrThroughARoomWallsAreCancelled()
    {
        EnterBuild();
        int walls = Walls().Length;
        Draw(0, 0, 0.4f, 0.4f);    // too short
        Draw(-6, 0, -8, -6);       // ends below the ground
        Draw(-2, -4, 2, -2);       // crosses the wall from (0, -4) to (0, 0)
        Draw(0, 0, 4, -4);         // through the throne room
        Draw(0, -4, -2, -4);       // along the ground
        Assert.Equal(walls, Walls().Length);
        // No point is left at y = -2 or below y = -4 by the cancelled walls.
        Assert.DoesNotContain(UnityEngine.Object.FindObjectsOfType<ConnectionPoint>(), p => p.transform.position.y == -2 || p.transform.position.y < -4);
        // Cancelled walls keep all 5 free wood and all 600 gold.
        Assert.Equal(5, FreeWood);
        Assert.Equal(600, Gold);
    }

    [Fact]
    public void AWallLongerThanTheLimitIsCutToIt()
    {
        EnterBuild();
        Draw(0, 0, 0, 14);
        // The 14 unit drag is cut to a wall of length 8, which ends at (0, 8).
        Assert.Equal(8, WallBetween(0, 0, 0, 8).pieceLength, 3);
    }

    [Fact]
    public void RedrawingOverAWallOfTheSameTypeUpgradesItUpToItsLimit()
    {
        EnterBuild();
        int walls = Walls().Length;
        // Drawing over the existing wall from (0, 0) to (2, 0) adds no wall. It raises the wall to
        // level 2 and uses one free wood.
        Draw(0, 0, 2, 0);
        ConstructionPiece wall = WallBetween(0, 0, 2, 0);
        Assert.Equal(2, wall.pieceLevel);
        Assert.Equal(4, FreeWood);
        Draw(0, 0, 2, 0);
        // A second redraw leaves it at level 2, its limit, and uses no more wood.
        Assert.Equal(2, wall.pieceLevel);
        SelectStone();
        Draw(-2, 0, 0, 0);
        // Drawing stone over the wall from (-2, 0) to (0, 0) leaves it at level 1.
        Assert.Equal(1, WallBetween(-2, 0, 0, 0).pieceLevel);
        Assert.Equal(walls, Walls().Length);
        Assert.Equal(4, FreeWood);
        Assert.Equal(600, Gold);

        Click(GameObject.Find("Materials").transform, "Wood");
        for (int y = 0; y < 16; y += 4)
            Draw(-6, y, -6, y + 4);   // the free wood is used up
        Assert.Equal(0, FreeWood);
        int wood = ConstructionInventory.GetSingleton().GetCount(ConstructionPiece.PieceType.WOOD);
        ResourceManager.GetSingleton().AddToResource(ResourceManager.ResourceType.GOLD, -Gold);
        // No free wood and no gold remain, so this upgrade opens the crystal prompt.
        Draw(-6, 0, -6, 4);   // an upgrade for gold, which is short
        Click(prompt, "Cancel");
        Host.RunFrames(2);
        Assert.Equal(1, WallBetween(-6, 0, -6, 4).pieceLevel);
        // Cancelling keeps the level at 1 and the wood count unchanged.
        Assert.Equal(wood, ConstructionInventory.GetSingleton().GetCount(ConstructionPiece.PieceType.WOOD));
    }

    [Fact]
    public void DoubleTapOnAPointDeletesItsWallAndGivesTheMaterialBack()
    {
        EnterBuild();
        Draw(0, 0, 0, 4);
        GameObject end = PointAt(0, 4).gameObject;
        // Two down and up pairs with one frame between them make a double tap.
        PointerEvent<IPointerDownHandler>(end, (h, d) => h.OnPointerDown((PointerEventData)d));
        PointerEvent<IPointerUpHandler>(end, (h, d) => h.OnPointerUp((PointerEventData)d));
        Host.Frame();
        PointerEvent<IPointerDownHandler>(end, (h, d) => h.OnPointerDown((PointerEventData)d));
        PointerEvent<IPointerUpHandler>(end, (h, d) => h.OnPointerUp((PointerEventData)d));
        Host.RunFrames(2);
        Assert.Null(WallBetween(0, 0, 0, 4));
        // A destroyed Unity object compares equal to null.
        Assert.True(end == null);
        Assert.Equal(5, FreeWood);
    }

    [Fact]
    public void ARoomHangingInTheAirFailsValidationShowsTheWeakPointsAndBackGoesToBuildWithIt()
    {
        EnterBuild();
        DragRoom(new Vector3(-10, 6, 0));   // held by nothing
        Click(UI, "Validate button");
        Assert.True(RunUntil(() => View == GameViewController.GameView.Validate && Application.loadedLevelName == "Validate"));
        Animator validate = Find<UIValidate>().GetComponent<Animator>();
        // Validation has up to 20 to report a failure, and it must not also report success.
        Assert.True(RunUntil(() => validate.GetBool("failure"), 20));
        Assert.False(validate.GetBool("success"));
        // Three weak points are marked.
        Assert.Equal(3, Find<HudController>().GetComponentsInChildren<UIWeakPointHud>().Length);

        Click(Find<UIValidate>(), "Back to build after failure");
        Assert.True(RunUntil(() => View == GameViewController.GameView.Build && Application.loadedLevelName == "Build"
            && ConstructionSingleton.GetSingleton().GetComponentsInChildren<BuildingPiece>().Length > 0));
        // Going back to Build brings the hanging room back at its old position.
        Assert.True(Vector3.Distance(new Vector3(-10, 6, 0), Rooms(BuildingPiece.BuildingType.SLEEPING_QUARTERS).Single().transform.position) < 0.01f);
    }

    [Fact]
    public void WallsClosingALoopBecomeARoomInMain()
    {
        EnterBuild();
        // Two uprights from existing floor points and a top wall close a loop.
        Draw(-6, 0, -6, 4);
        Draw(-2, 0, -2, 4);
        Draw(-6, 4, -2, 4);
        // No room is formed while still in Build.
        Assert.Empty(UnityEngine.Object.FindObjectsOfType<Room>().Where(r => r.points.Any(p => p.transform.position.y > 3)));
        ConfirmToMain();
        Room room = UnityEngine.Object.FindObjectsOfType<Room>().Single(r => r.points.Any(p => p.transform.position.y > 3));
        // After confirming, Main finds the loop as a room with its 4 corner points.
        Assert.Equal(4, room.points.Length);
    }
}
