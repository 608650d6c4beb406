// The prefab templates the scenes hand to the game's scripts, as the host would load them; blank placeholder parts
// stand where the art would be.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Builds the template objects the scripts take from the scenes: rooms, wall pieces and connection
/// points for a ConstructionSingleton, troops and ammo, and UI huds. Each root comes from
/// Host.Prefab with its components. Its fields are then pointed at child placeholders made by Part,
/// which parents them in local space. Fill is the entry point for the construction templates, and
/// it must assign the four tower rooms before its last call, Towers, which reads them back from the
/// ConstructionSingleton to give them ammo and launch points. The troop, ammo and hud builders
/// share no state and do not depend on one another.
/// </summary>
public static class Templates
{
    // Every castle point sits on a room corner: room colliders a little smaller than the 4 by 4 room keep a wall
    // drawn from a corner from running through the room.
    static GameObject Room(BuildingPiece.BuildingType type, params Type[] features)
    {
        // Every room gets the same base components; the type-specific behaviour comes only from
        // the features, which are added after the shared fields are set.
        GameObject room = Host.Prefab(type.ToString(), typeof(Rigidbody2D), typeof(BoxCollider2D), typeof(BuildingPiece), typeof(SnappingMovableObject), typeof(BuildingMoveObserver));
        // With a 3.4 collider in a 4 unit room, each side stops (4 - 3.4) / 2 = 0.3 short of the
        // room's edge and its corner points.
        room.GetComponent<BoxCollider2D>().size = new Vector2(3.4f, 3.4f);
        room.GetComponent<Rigidbody2D>().isKinematic = true;   // until TogglePhysics lets it fall, as the game restores it
        room.layer = LayerMask.NameToLayer("Rooms");
        BuildingPiece piece = room.GetComponent<BuildingPiece>();
        piece.type = type;
        // Each room gets its own list, so adding Room_HQ to the throne room later leaves every
        // other room with only Room.
        piece.targetTags = new List<Target.TargetTag> { Target.TargetTag.Room };
        // The attack collider is the root's 3.4 box. The larger build mode box sits on its own
        // child, so the two sizes do not share one component.
        piece.attackCollider = room.GetComponent<BoxCollider2D>();
        piece.buildModeCollider = Part(room, "Build mode collider", typeof(BoxCollider2D)).GetComponent<BoxCollider2D>();
        // At 3.8 the build mode box stops 0.1 short of each edge of the 4 unit room, closer than
        // the 0.3 margin of the attack collider.
        piece.buildModeCollider.size = new Vector2(3.8f, 3.8f);
        foreach (Type feature in features)
            room.AddComponent(feature);
        return room;
    }

    /// <summary>
    /// AddComponent makes a new ResourceStorage on every call, so calling this twice on one room
    /// gives two storages, each with its own resource type.
    /// </summary>
    static GameObject Storage(GameObject room, ResourceManager.ResourceType type)
    {
        room.AddComponent<ResourceStorage>().resourceType = type;
        return room;
    }

    /// <summary>
    /// Unlike Storage, this only looks up the ResourceGenerator, so the room must have been built
    /// with ResourceGenerator among its features; otherwise GetComponent gives null and the
    /// assignment throws.
    /// </summary>
    static GameObject Generator(GameObject room, ResourceManager.ResourceType type)
    {
        room.GetComponent<ResourceGenerator>().resourceType = type;
        return room;
    }

    /// <summary>A tower's shot leaves from a point above the room's middle.</summary>
    static Transform LaunchPoint(GameObject tower)
    {
        // The point is a child in local space, so y = 2 is half the 4 unit room above its pivot
        // and moves with the tower.
        GameObject point = Part(tower, "Launch point");
        point.transform.localPosition = new Vector3(0, 2, 0);
        return point.transform;
    }

    static void Towers(ConstructionSingleton construction)
    {
        // This reads the tower templates back from construction, so Fill must have assigned
        // fireDefTemplate, iceDefTemplate, lightningDefTemplate and archersTowerTemplate before
        // calling here.
        FireDef fire = construction.fireDefTemplate.GetComponent<FireDef>();
        // The ammo is its own top-level prefab, not a Part of the tower, so it is not parented to
        // the tower.
        fire.ammo = Host.Prefab("Fire ball", typeof(Rigidbody2D), typeof(FireBall));
        fire.ammo.GetComponent<FireBall>().hitEffectTemplate = Host.Prefab("Fire hit");
        fire.launchTransform = LaunchPoint(fire.gameObject);
        IceDef ice = construction.iceDefTemplate.GetComponent<IceDef>();
        ice.ammo = Host.Prefab("Ice ball", typeof(Rigidbody2D), typeof(IceBall));
        ice.ammo.GetComponent<IceBall>().hitEffectTemplate = Host.Prefab("Ice hit");
        ice.launchTransform = LaunchPoint(ice.gameObject);
        LightningDef lightning = construction.lightningDefTemplate.GetComponent<LightningDef>();
        // Lightning gets no ammo object, only a LineRenderer effect prefab for its bolt.
        lightning.effectPrefab = Host.Prefab("Bolt", typeof(LineRenderer));
        lightning.launchTransform = LaunchPoint(lightning.gameObject);
        ArchersTower archers = construction.archersTowerTemplate.GetComponent<ArchersTower>();
        archers.ammo = Host.Prefab("Arrow", typeof(Rigidbody2D), typeof(BoxCollider2D), typeof(Arrow));
        archers.launchTransform = LaunchPoint(archers.gameObject);
        // The bow is placed at the same local point as the launch point, so the part that aims and
        // the place a shot leaves from coincide.
        archers.launcherToAim = Part(archers.gameObject, "Bow");
        archers.launcherToAim.transform.localPosition = new Vector3(0, 2, 0);
    }

    static GameObject Piece(ConstructionPiece.PieceType type)
    {
        GameObject go = Host.Prefab(type.ToString(), typeof(Rigidbody2D), typeof(BoxCollider2D), typeof(ScalableCollider), typeof(ConstructionPiece));
        go.layer = LayerMask.NameToLayer("Pieces");
        // Kinematic, like the rooms, so a piece does not fall under physics while it is a
        // template.
        go.GetComponent<Rigidbody2D>().isKinematic = true;
        ConstructionPiece piece = go.GetComponent<ConstructionPiece>();
        piece.type = type;
        piece.pieceCollider = go.GetComponent<BoxCollider2D>();
        // A wall 0.4 thick; its length scales the collider to 0.9 of the piece, clear of the pieces meeting it at its points.
        piece.pieceCollider.size = new Vector2(0.4f, 0.9f);
        // The ScalableCollider is handed the same BoxCollider2D that the ConstructionPiece uses as
        // its pieceCollider, so scaling changes that one collider.
        go.GetComponent<ScalableCollider>().collider2D = piece.pieceCollider;
        piece.placer = Part(go, "Model", typeof(PieceModelPlacer)).GetComponent<PieceModelPlacer>();
        piece.placer.piece = piece;
        // Two levels, each with four damage configs of three parts, puts 2 × 4 × 3 = 24
        // placeholders under one piece's Model child.
        piece.placer.levelConfigs = new PieceModelPlacer.PieceLevelConfig[2];
        for (int level = 0; level < 2; level++)
            piece.placer.levelConfigs[level] = new PieceModelPlacer.PieceLevelConfig {
                piece1 = Model(piece.placer.gameObject), piece2 = Model(piece.placer.gameObject),
                piece3 = Model(piece.placer.gameObject), piece4 = Model(piece.placer.gameObject) };
        // Only WOOD pieces get a Burnable with a fire effect; STONE pieces have no Burnable
        // component.
        if (type == ConstructionPiece.PieceType.WOOD)
            go.AddComponent<Burnable>().burningEffectPrefab = Host.Prefab("Fire");
        return go;
    }

    /// <summary>A part of a template: a blank placeholder where the art would be.</summary>
    static GameObject Part(GameObject template, string name, params Type[] components)
    {
        GameObject part = Host.Prefab(name, components);
        // Passing false keeps the part's local transform, so positions set after this call are
        // measured from the template, as LaunchPoint relies on.
        part.transform.SetParent(template.transform, false);
        return part;
    }

    static T Part<T>(GameObject template, string name, params Type[] more) where T : Component
    {
        GameObject part = Part(template, name, more);
        // Returns the T that Host.Prefab may already have added, otherwise adds one. Text and
        // Image require a RectTransform, which Unity adds with them.
        return part.GetComponent<T>() ?? part.AddComponent<T>();
    }

    static PieceModelPlacer.PieceDamageConfig Model(GameObject placer)
    {
        // Every call makes three new children, so no two damage configs share a placeholder.
        return new PieceModelPlacer.PieceDamageConfig { mintCondition = Part(placer, "Mint"), damaged = Part(placer, "Damaged"), roof = Part(placer, "Roof") };
    }

    static GameObject Point()
    {
        GameObject go = Host.Prefab("Point", typeof(Rigidbody2D), typeof(BoxCollider2D), typeof(MeshRenderer), typeof(ConnectionPoint));
        // A 0.5 square, small beside the 4 unit rooms whose corners it marks.
        go.GetComponent<BoxCollider2D>().size = new Vector2(0.5f, 0.5f);
        go.GetComponent<BoxCollider2D>().isTrigger = true;   // taps find it; the pieces and rooms it joins pass through it
        go.GetComponent<Rigidbody2D>().isKinematic = true;   // a drawn end point is made dynamic by the game
        ConnectionPoint point = go.GetComponent<ConnectionPoint>();
        // Three separate placeholder children, one for each of the point's foundation, original
        // and roof top parts.
        point.foundation = Part(go, "Foundation");
        point.original = Part(go, "Original");
        point.roofTop = Part(go, "Roof top");
        return go;
    }

    public static void Fill(ConstructionSingleton construction)
    {
        // The point and the two piece templates come first. Their order does not matter, since
        // none of them reads another template.
        construction.connectionPointTemplate = Point();
        construction.woodPieceTemplate = Piece(ConstructionPiece.PieceType.WOOD);
        construction.stonePieceTemplate = Piece(ConstructionPiece.PieceType.STONE);
        // The inner Storage call adds a GOLD storage and the outer call a MANA one, so the throne
        // room ends up with two ResourceStorage components.
        construction.throneRoomTemplate = Storage(Storage(Room(BuildingPiece.BuildingType.THRONE_ROOM, typeof(BuildingConstructionEnabler), typeof(HQRoom)),
            ResourceManager.ResourceType.GOLD), ResourceManager.ResourceType.MANA);
        // The Room_HQ tag goes to the throne room's own list, which now holds both Room and
        // Room_HQ.
        construction.throneRoomTemplate.GetComponent<BuildingPiece>().targetTags.Add(Target.TargetTag.Room_HQ);
        construction.builderTemplate = Room(BuildingPiece.BuildingType.BUILDER, typeof(Builder));
        // ResourceGenerator is passed as a feature so that Generator finds it on the room.
        construction.goldGeneratorTemplate = Generator(Room(BuildingPiece.BuildingType.GOLD_GENERATOR, typeof(ResourceGenerator)), ResourceManager.ResourceType.GOLD);
        construction.manaGeneratorTemplate = Generator(Room(BuildingPiece.BuildingType.MANA_GENERATOR, typeof(ResourceGenerator)), ResourceManager.ResourceType.MANA);
        construction.goldStorageTemplate = Storage(Room(BuildingPiece.BuildingType.GOLD_STORAGE), ResourceManager.ResourceType.GOLD);
        construction.manaStorageTemplate = Storage(Room(BuildingPiece.BuildingType.MANA_STORAGE), ResourceManager.ResourceType.MANA);
        construction.sleepingQuartersTemplate = Room(BuildingPiece.BuildingType.SLEEPING_QUARTERS, typeof(TroopHousing));
        // The nest is the only room that both houses and trains troops.
        construction.nestTemplate = Room(BuildingPiece.BuildingType.NEST, typeof(TroopHousing), typeof(TroopTrainer));
        construction.armoryTemplate = Room(BuildingPiece.BuildingType.ARMORY, typeof(TroopTrainer));
        construction.mageRoomTemplate = Room(BuildingPiece.BuildingType.MAGE_ROOM, typeof(TroopTrainer));
        construction.workshopTemplate = Room(BuildingPiece.BuildingType.WORKSHOP, typeof(TroopTrainer));
        construction.alchemistTemplate = Room(BuildingPiece.BuildingType.ALCHEMIST, typeof(TroopTrainer));
        construction.archersTowerTemplate = Room(BuildingPiece.BuildingType.ARCHERS_TOWER, typeof(ArchersTower));
        construction.fireDefTemplate = Room(BuildingPiece.BuildingType.FIRE_DEF, typeof(FireDef));
        construction.iceDefTemplate = Room(BuildingPiece.BuildingType.ICE_DEF, typeof(IceDef));
        construction.lightningDefTemplate = Room(BuildingPiece.BuildingType.LIGHTNING_DEF, typeof(LightningDef));
        // Must stay after the four tower templates above, since Towers reads them.
        Towers(construction);
    }

    // ---- Troops and ammo ----

    public static GameObject Whelp()
    {
        GameObject whelp = Host.Prefab("Whelp", typeof(Rigidbody2D), typeof(FlyingSoldierController));
        whelp.GetComponent<Rigidbody2D>().gravityScale = 0;   // it flies
        FlyingSoldierController flier = whelp.GetComponent<FlyingSoldierController>();
        flier.type = SoldierBaseController.SoldierType.WHELP;
        // A whelp carries Troop and Flying, where a room carries Room. Its preferredTarget list
        // names what it goes for first.
        flier.targetTags = new List<Target.TargetTag> { Target.TargetTag.Troop, Target.TargetTag.Flying };
        flier.preferredTarget = new List<Target.TargetTag> { Target.TargetTag.Room };
        flier.attackRange = 15;   // it keeps 10 or more above the ground and spits down on the castle
        flier.visionRange = 30;
        flier.attackDelay = 0.2f;
        // The collider sits on a child in the Soldier layer. In Unity it attaches to the whelp's
        // Rigidbody2D on the parent.
        Part(whelp, "Body", typeof(BoxCollider2D)).layer = LayerMask.NameToLayer("Soldier");
        flier.modelAnimator = Part<Animator>(whelp, "Model");
        // The model transform is the animator's own child, so moving or turning the model leaves
        // the root and its body collider in place.
        flier.modelTransform = flier.modelAnimator.transform;
        flier.projectile = Part<ParticleSystem>(whelp, "Spit");
        return whelp;
    }

    public static GameObject Stone()
    {
        GameObject stone = Host.Prefab("Stone", typeof(Rigidbody2D), typeof(BoxCollider2D), typeof(Projectile));
        // The stone's own tag is Projectile, so things that target projectiles can hit it.
        stone.GetComponent<Projectile>().targetTags = new List<Target.TargetTag> { Target.TargetTag.Projectile };
        return stone;
    }

    public static GameObject FireBallAmmo()
    {
        GameObject ball = Host.Prefab("Fire ball ammo", typeof(Rigidbody2D), typeof(BoxCollider2D), typeof(IgnitingAmmo));
        // The hit effect is a separate top-level prefab, referenced by the ammo rather than
        // parented to it.
        ball.GetComponent<IgnitingAmmo>().hitEffect = Host.Prefab("Fire ball ammo hit");
        return ball;
    }

    public static GameObject CrystalBunch() { return Host.Prefab("Crystals", typeof(BoxCollider2D), typeof(CrystalBunch)); }

    public static GameObject Effect(string name) { return Host.Prefab(name, typeof(Animator), typeof(EffectInstance)); }

    // ---- UI templates ----

    public static GameObject BattleLogRow()
    {
        // The row root is given a RectTransform explicitly. Each Part<Text> or Part<Image> child
        // gets one with its Graphic.
        GameObject row = Host.Prefab("Row", typeof(RectTransform), typeof(UIBattleLogRow));
        UIBattleLogRow template = row.GetComponent<UIBattleLogRow>();
        template.attackerName = Part<Text>(row, "Name");
        template.stolenGold = Part<Text>(row, "Gold");
        template.stolenMana = Part<Text>(row, "Mana");
        template.attackHappenedAgo = Part<Text>(row, "Ago");
        template.signVictory = Part<Image>(row, "Won");
        template.signLost = Part<Image>(row, "Lost");
        // The notification field takes the GameObject rather than the Image, so Image is passed as
        // an extra component to the plain Part.
        template.notification = Part(row, "New", typeof(Image));
        return row;
    }

    public static GameObject RoomHud()
    {
        GameObject room = Host.Prefab("Room hud", typeof(Animator), typeof(UIRoomHud));
        UIRoomHud hud = room.GetComponent<UIRoomHud>();
        hud.buildingBar = Part<Image>(room, "Bar");
        hud.goldLabel = Part<Image>(room, "Gold");
        hud.manaLabel = Part<Image>(room, "Mana");
        hud.holdTimer = Part<Image>(room, "Hold");
        hud.buildingLabel = Part<Text>(room, "Building");
        hud.timeLabel = Part<Text>(room, "Time");
        hud.resourceAmountLabel = Part<Text>(room, "Amount");
        hud.goldParticleSystem = Part<ParticleSystem>(room, "Gold coins");
        hud.manaParticleSystem = Part<ParticleSystem>(room, "Mana drops");
        return room;
    }

    public static GameObject RoomOutlineHud()
    {
        GameObject outline = Host.Prefab("Outline", typeof(UIRoomOutlineHud));
        UIRoomOutlineHud hud = outline.GetComponent<UIRoomOutlineHud>();
        // The canvas is a child of the outline, and the four outline images are siblings of it.
        hud.canvas = Part<Canvas>(outline, "Canvas", typeof(RectTransform));
        hud.placed = Part<Image>(outline, "Placed");
        hud.misplaced = Part<Image>(outline, "Misplaced");
        hud.placedWip = Part<Image>(outline, "Placed wip");
        hud.misplacedWip = Part<Image>(outline, "Misplaced wip");
        return outline;
    }

    public static GameObject UnitHud()
    {
        GameObject unit = Host.Prefab("Unit hud", typeof(Animator), typeof(UIUnitHud));
        unit.GetComponent<UIUnitHud>().bar = Part<Image>(unit, "Bar");
        // A new Gradient is white along its whole range, so this template's bar colour does not
        // change with health.
        unit.GetComponent<UIUnitHud>().healthGradient = new Gradient();
        return unit;
    }

    public static GameObject WeakPointHud()
    {
        GameObject weak = Host.Prefab("Weak point", typeof(UIWeakPointHud));
        // The label and the exclamation mark are separate children, each with its own Graphic.
        weak.GetComponent<UIWeakPointHud>().label = Part<Text>(weak, "Label");
        weak.GetComponent<UIWeakPointHud>().exclamation = Part<Image>(weak, "Exclamation");
        return weak;
    }

    public static GameObject CrystalHud()
    {
        GameObject crystal = Host.Prefab("Crystal hud", typeof(Animator), typeof(UICrystalHud));
        // Only the amount label is wired. The Animator on the root has no controller set in this
        // template.
        crystal.GetComponent<UICrystalHud>().amountLabel = Part<Text>(crystal, "Amount");
        return crystal;
    }
}
