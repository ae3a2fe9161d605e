// The small game world the example (and the tests) run the plugin in, built on the game stand-in: a canvas
// with the game's HUD, menu and build menu, a player with some materials, and a hammer of 13 pieces.
// It starts nothing: the host raises the scene load and runs the frames.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Example;

/// <summary>
/// Builds the whole world in its constructor and exposes its parts as fields for the host and the
/// tests.
/// </summary>
public sealed class World
{
    /// <summary>
    /// Key and text alternate, so the constructor reads them two at a time.
    /// </summary>
    static readonly string[] s_english =
    {
        "tag_all", "All", "tag_walls", "Walls", "tag_floors", "Floors", "tag_crafting", "Crafting",
        "item_wood", "Wood", "item_stone", "Stone", "item_finewood", "Fine wood", "item_iron", "Iron",
        "piece_wood_wall", "Wood wall", "piece_wood_wall_description", "A sturdy wall of logs.",
        "piece_stone_wall", "Stone wall", "piece_stone_wall_description", "Heavy and fire-proof.",
        "piece_wood_door", "Wood door", "piece_wood_door_description", "Opens and shuts.",
        "piece_iron_fence", "Iron fence", "piece_iron_fence_description", "Keeps the trolls out.",
        "piece_wood_floor", "Wood floor", "piece_wood_floor_description", "Two by two of planks.",
        "piece_wood_floor_large", "Large wood floor", "piece_wood_floor_large_description", "Four by four of planks.",
        "piece_stone_floor", "Stone floor", "piece_stone_floor_description", "Flat stone slabs.",
        "piece_wood_stair", "Wood stairs", "piece_wood_stair_description", "Up and down.",
        "piece_level_ground", "Level ground", "piece_level_ground_description", "Flattens the ground.",
        "piece_workbench", "Workbench", "piece_workbench_description", "Needed to build most things.",
        "piece_chest", "Chest", "piece_chest_description", "Holds your things.",
        "piece_forge", "Forge", "piece_forge_description", "Works metal.",
        "piece_repair", "Repair", "piece_repair_description", "Mends damaged pieces.",
    };

    /// <summary>
    /// Only some keys have Pirate text.
    /// </summary>
    static readonly string[] s_pirate =
    {
        "tag_all", "All booty", "tag_walls", "Bulwarks", "tag_floors", "Decks", "tag_crafting", "Shipwright",
        "item_wood", "Timber", "item_stone", "Ballast",
        "piece_wood_wall", "Timber bulwark", "piece_wood_floor", "Timber deck", "piece_chest", "Treasure chest",
        "piece_workbench", "Shipwright's bench",
    };

    public readonly Canvas Canvas;
    public readonly EventSystem EventSystem;
    public readonly Hud Hud;
    public readonly Menu Menu;
    public readonly ZoneSystem ZoneSystem;
    public readonly Player Player;
    /// <summary>
    /// Holds every piece prefab AddPiece makes, in the order they are added.
    /// </summary>
    public readonly PieceTable Hammer = new PieceTable();
    /// <summary>
    /// Keyed by short name without "$piece_", such as "wood_wall"; this is the name the select
    /// command takes.
    /// </summary>
    public readonly Dictionary<string, Piece> Pieces = new Dictionary<string, Piece>();
    /// <summary>
    /// Keyed by "wood", "stone", "finewood" and "iron"; AddPiece resolves costs here, so the items
    /// must exist before any piece.
    /// </summary>
    public readonly Dictionary<string, ItemDrop> Items = new Dictionary<string, ItemDrop>();
    // The workbench standing next to the player.
    public readonly CraftingStation Workbench;
    public readonly BuildUi BuildUi;

    public Localization Localization => Localization.instance;

    public World()
    {
        for (int i = 0; i < s_english.Length; i += 2)
        {
            // The words are registered before any UI object exists.
            Localization.AddWord("English", s_english[i], s_english[i + 1]);
        }
        for (int i = 0; i < s_pirate.Length; i += 2)
        {
            Localization.AddWord("Pirate", s_pirate[i], s_pirate[i + 1]);
        }
        // The game's button art, found by name.
        MakeSprite("button");

        // The canvas comes first because UiObject parents every UI object under it.
        Canvas = new GameObject("Canvas", typeof(RectTransform)).AddComponent<Canvas>();
        EventSystem = new GameObject("EventSystem").AddComponent<EventSystem>();
        Hud = UiObject<Hud>("Hud");
        Menu = UiObject<Menu>("Menu");
        UiObject<UnifiedPopup>("UnifiedPopup");
        ZoneSystem = new GameObject("ZoneSystem").AddComponent<ZoneSystem>();

        foreach (string item in new[] { "wood", "stone", "finewood", "iron" })
        {
            ItemDrop drop = Prefab(item).AddComponent<ItemDrop>();
            drop.m_itemData.m_shared.m_name = "$item_" + item;
            drop.m_itemData.m_shared.m_icon = MakeSprite("icon_" + item);
            Items[item] = drop;
        }

        Piece wall = AddPiece("wood_wall", Piece.PieceCategory.Walls, new Vector3(2f, 2f, 0.3f), "wood", 2);
        // Child 0 is the "new" mesh that AddPiece made, so it serves as the fresh state.
        GameObject fresh = wall.transform.GetChild(0).gameObject;
        WearNTear wear = wall.gameObject.AddComponent<WearNTear>();
        wear.m_new = fresh;
        wear.m_worn = MakeMesh(wall.transform, "worn", new Vector3(2f, 1.9f, 0.3f));
        wear.m_broken = MakeMesh(wall.transform, "broken", new Vector3(2f, 1.2f, 0.3f));
        // Only the fresh mesh starts visible; worn and broken start inactive.
        wear.m_worn.SetActive(false);
        wear.m_broken.SetActive(false);
        AddPiece("stone_wall", Piece.PieceCategory.Walls, new Vector3(2f, 2f, 1f), "stone", 6);
        AddPiece("wood_door", Piece.PieceCategory.Walls, new Vector3(1.2f, 2f, 0.2f), "wood", 4);
        AddPiece("iron_fence", Piece.PieceCategory.Walls, new Vector3(2f, 3f, 0.2f), "iron", 4, "wood", 2);
        AddPiece("wood_floor", Piece.PieceCategory.Floors, new Vector3(2f, 0.2f, 2f), "wood", 2);
        AddPiece("wood_floor_large", Piece.PieceCategory.Floors, new Vector3(4f, 0.2f, 4f), "wood", 4);
        Piece stoneFloor = AddPiece("stone_floor", Piece.PieceCategory.Floors, new Vector3(2f, 0.5f, 2f), "stone", 6);
        Renderer near = stoneFloor.GetComponentInChildren<Renderer>(true);
        Renderer far = MakeMesh(stoneFloor.transform, "lod1", new Vector3(2f, 0.5f, 2f)).GetComponent<Renderer>();
        // The LOD group holds the near mesh down to 0.5 of the screen's height and the lod1 mesh
        // down to 0.1.
        stoneFloor.gameObject.AddComponent<LODGroup>().SetLODs(new[] { new LOD(0.5f, new[] { near }), new LOD(0.1f, new[] { far }) });
        AddPiece("wood_stair", Piece.PieceCategory.Floors, new Vector3(1f, 2f, 2f), "wood", 3, "finewood", 1);
        // No cost pairs are given, so the piece has an empty requirement list.
        AddPiece("level_ground", Piece.PieceCategory.Floors, new Vector3(1f, 0.1f, 1f)).gameObject.AddComponent<TerrainOp>();
        Piece workbench = AddPiece("workbench", Piece.PieceCategory.Crafting, new Vector3(2f, 1f, 1f), "wood", 10);
        // The station lives on the workbench prefab; the forge below names it as the station it
        // needs.
        CraftingStation station = workbench.gameObject.AddComponent<CraftingStation>();
        station.m_name = "$piece_workbench";
        station.m_icon = workbench.m_icon;
        AddPiece("chest", Piece.PieceCategory.Crafting, new Vector3(1.5f, 1f, 1f), "wood", 10);
        AddPiece("forge", Piece.PieceCategory.Crafting, new Vector3(2f, 1.5f, 2f), "stone", 4, "iron", 2).m_craftingStation = station;
        AddPiece("repair", Piece.PieceCategory.Crafting, new Vector3(0.5f, 0.5f, 0.5f)).m_repairPiece = true;
        // Runs after the last piece is added, so every piece is counted.
        Hammer.UpdateAvailable();

        Player = new GameObject("Player").AddComponent<Player>();
        Player.m_buildPieces = Hammer;
        // The player carries 20 wood, 4 stone, 1 fine wood and no iron. The stone wall and stone
        // floor need 6 stone, and the iron fence and forge need iron.
        Player.GetInventory().AddItem("$item_wood", 20);
        Player.GetInventory().AddItem("$item_stone", 4);
        Player.GetInventory().AddItem("$item_finewood", 1);

        // A placed workbench five units from the origin, with the station prefab's name and icon.
        Workbench = new GameObject("workbench (placed)").AddComponent<CraftingStation>();
        Workbench.m_name = station.m_name;
        Workbench.m_icon = station.m_icon;
        Workbench.transform.position = new Vector3(5f, 0f, 0f);

        // The build UI is made last and given the hammer and a single category list.
        BuildUi = UiObject<BuildUi>("BuildHud");
        BuildUi.m_currentBuildTool = Hammer;
        BuildUi.m_pieceLists = new IPieceList[] { new CategoryPieceList() };
    }

    T UiObject<T>(string name) where T : Component
    {
        GameObject gameObject = new GameObject(name, typeof(RectTransform));
        // worldPositionStays false keeps the local layout under the canvas.
        gameObject.transform.SetParent(Canvas.transform, false);
        return gameObject.AddComponent<T>();
    }

    // Prefabs are kept out of the scene: inactive, so none of their components run.
    static GameObject Prefab(string name)
    {
        // Deactivated before any component is added.
        GameObject prefab = new GameObject(name);
        prefab.SetActive(false);
        return prefab;
    }

    // A piece whose model is one mesh standing on the ground; the cost is pairs of item and amount.
    Piece AddPiece(string name, Piece.PieceCategory category, Vector3 size, params object[] cost)
    {
        // A piece's keys are "$piece_" plus its name, with "_description" added for the
        // description.
        GameObject prefab = Prefab(name);
        MakeMesh(prefab.transform, "new", size);
        Piece piece = prefab.AddComponent<Piece>();
        piece.m_name = "$piece_" + name;
        piece.m_description = "$piece_" + name + "_description";
        piece.m_category = category;
        piece.m_icon = MakeSprite("icon_" + name);
        // Each item and amount pair becomes one requirement: ("iron", 4, "wood", 2) gives two.
        piece.m_resources = new Piece.Requirement[cost.Length / 2];
        for (int i = 0; i < cost.Length; i += 2)
        {
            piece.m_resources[i / 2] = new Piece.Requirement { m_resItem = Items[(string)cost[i]], m_amount = (int)cost[i + 1] };
        }
        Hammer.m_pieces.Add(prefab);
        Pieces[name] = piece;
        return piece;
    }

    static GameObject MakeMesh(Transform parent, string name, Vector3 size)
    {
        GameObject model = new GameObject(name);
        model.transform.SetParent(parent, false);
        // The mesh has bounds but no vertices. Its centre sits at half the height, so a size y of
        // 2 spans 0 to 2 above the parent.
        model.AddComponent<MeshFilter>().sharedMesh = new Mesh { name = name, bounds = new Bounds(new Vector3(0f, size.y / 2f, 0f), size) };
        model.AddComponent<MeshRenderer>();
        return model;
    }

    static Sprite MakeSprite(string name)
    {
        // A 64 by 64 texture with its pivot at the centre.
        Sprite sprite = Sprite.Create(new Texture2D(64, 64), new Rect(0f, 0f, 64f, 64f), new Vector2(0.5f, 0.5f));
        sprite.name = name;
        return sprite;
    }
}
