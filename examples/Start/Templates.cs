// The prefab templates a scene hands to ConstructionSingleton, as the host would load them.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class Templates
{
    static GameObject Room(BuildingPiece.BuildingType type, params Type[] features)
    {
        GameObject room = Host.Prefab(type.ToString(), typeof(Rigidbody2D), typeof(BoxCollider2D), typeof(BuildingPiece), typeof(SnappingMovableObject));
        room.GetComponent<BoxCollider2D>().size = new Vector2(4, 4);
        room.layer = LayerMask.NameToLayer("Rooms");
        BuildingPiece piece = room.GetComponent<BuildingPiece>();
        piece.type = type;
        piece.targetTags = new List<Target.TargetTag> { Target.TargetTag.Room };
        piece.attackCollider = room.GetComponent<BoxCollider2D>();
        piece.buildModeCollider = Part(room, "Build mode collider", typeof(BoxCollider2D)).GetComponent<BoxCollider2D>();
        piece.buildModeCollider.size = new Vector2(4, 4);
        foreach (Type feature in features)
            room.AddComponent(feature);
        return room;
    }

    static GameObject Storage(GameObject room, ResourceManager.ResourceType type)
    {
        room.AddComponent<ResourceStorage>().resourceType = type;
        return room;
    }

    static GameObject Generator(GameObject room, ResourceManager.ResourceType type)
    {
        room.GetComponent<ResourceGenerator>().resourceType = type;
        return room;
    }

    static GameObject Piece(ConstructionPiece.PieceType type)
    {
        GameObject go = Host.Prefab(type.ToString(), typeof(Rigidbody2D), typeof(BoxCollider2D), typeof(ConstructionPiece));
        ConstructionPiece piece = go.GetComponent<ConstructionPiece>();
        piece.type = type;
        piece.pieceCollider = go.GetComponent<BoxCollider2D>();
        piece.placer = Part(go, "Model", typeof(PieceModelPlacer)).GetComponent<PieceModelPlacer>();
        piece.placer.piece = piece;
        piece.placer.levelConfigs = new PieceModelPlacer.PieceLevelConfig[2];
        for (int level = 0; level < 2; level++)
            piece.placer.levelConfigs[level] = new PieceModelPlacer.PieceLevelConfig {
                piece1 = Model(piece.placer.gameObject), piece2 = Model(piece.placer.gameObject),
                piece3 = Model(piece.placer.gameObject), piece4 = Model(piece.placer.gameObject) };
        return go;
    }

    /// <summary>A part of a template: a blank placeholder where the art would be.</summary>
    static GameObject Part(GameObject template, string name, params Type[] components)
    {
        GameObject part = Host.Prefab(name, components);
        part.transform.SetParent(template.transform, false);
        return part;
    }

    static PieceModelPlacer.PieceDamageConfig Model(GameObject placer)
    {
        return new PieceModelPlacer.PieceDamageConfig { mintCondition = Part(placer, "Mint"), damaged = Part(placer, "Damaged"), roof = Part(placer, "Roof") };
    }

    static GameObject Point()
    {
        GameObject go = Host.Prefab("Point", typeof(Rigidbody2D), typeof(BoxCollider2D), typeof(MeshRenderer), typeof(ConnectionPoint));
        go.GetComponent<BoxCollider2D>().size = new Vector2(0.5f, 0.5f);
        ConnectionPoint point = go.GetComponent<ConnectionPoint>();
        point.foundation = Part(go, "Foundation");
        point.original = Part(go, "Original");
        point.roofTop = Part(go, "Roof top");
        return go;
    }

    public static void Fill(ConstructionSingleton construction)
    {
        construction.connectionPointTemplate = Point();
        construction.woodPieceTemplate = Piece(ConstructionPiece.PieceType.WOOD);
        construction.stonePieceTemplate = Piece(ConstructionPiece.PieceType.STONE);
        construction.throneRoomTemplate = Storage(Storage(Room(BuildingPiece.BuildingType.THRONE_ROOM, typeof(BuildingConstructionEnabler), typeof(HQRoom)),
            ResourceManager.ResourceType.GOLD), ResourceManager.ResourceType.MANA);
        construction.throneRoomTemplate.GetComponent<BuildingPiece>().targetTags.Add(Target.TargetTag.Room_HQ);
        construction.builderTemplate = Room(BuildingPiece.BuildingType.BUILDER, typeof(Builder));
        construction.goldGeneratorTemplate = Generator(Room(BuildingPiece.BuildingType.GOLD_GENERATOR, typeof(ResourceGenerator)), ResourceManager.ResourceType.GOLD);
        construction.manaGeneratorTemplate = Generator(Room(BuildingPiece.BuildingType.MANA_GENERATOR, typeof(ResourceGenerator)), ResourceManager.ResourceType.MANA);
        construction.goldStorageTemplate = Storage(Room(BuildingPiece.BuildingType.GOLD_STORAGE), ResourceManager.ResourceType.GOLD);
        construction.manaStorageTemplate = Storage(Room(BuildingPiece.BuildingType.MANA_STORAGE), ResourceManager.ResourceType.MANA);
        construction.sleepingQuartersTemplate = Room(BuildingPiece.BuildingType.SLEEPING_QUARTERS, typeof(TroopHousing));
        construction.nestTemplate = Room(BuildingPiece.BuildingType.NEST, typeof(TroopHousing), typeof(TroopTrainer));
        construction.armoryTemplate = Room(BuildingPiece.BuildingType.ARMORY, typeof(TroopTrainer));
        construction.mageRoomTemplate = Room(BuildingPiece.BuildingType.MAGE_ROOM, typeof(TroopTrainer));
        construction.workshopTemplate = Room(BuildingPiece.BuildingType.WORKSHOP, typeof(TroopTrainer));
        construction.alchemistTemplate = Room(BuildingPiece.BuildingType.ALCHEMIST, typeof(TroopTrainer));
        construction.archersTowerTemplate = Room(BuildingPiece.BuildingType.ARCHERS_TOWER, typeof(ArchersTower));
        construction.fireDefTemplate = Room(BuildingPiece.BuildingType.FIRE_DEF, typeof(FireDef));
        construction.iceDefTemplate = Room(BuildingPiece.BuildingType.ICE_DEF, typeof(IceDef));
        construction.lightningDefTemplate = Room(BuildingPiece.BuildingType.LIGHTNING_DEF, typeof(LightningDef));
    }
}
