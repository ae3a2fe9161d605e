// Stands in for the game: the local player and its inventory, the world's global keys (ZoneSystem) and
// the input state (ZInput), which the host sets.
using System;
using System.Collections.Generic;
using UnityEngine;

public class Player : MonoBehaviour
{
    public static Player m_localPlayer;

    public bool m_noPlacementCost;
    public PieceTable m_buildPieces;
    readonly Inventory m_inventory = new Inventory();
    Piece m_buildPiece;

    void Awake() => m_localPlayer = this;

    void OnDestroy()
    {
        if (ReferenceEquals(m_localPlayer, this))
        {
            m_localPlayer = null;
        }
    }

    public Inventory GetInventory() => m_inventory;

    public bool NoCostCheat() => m_noPlacementCost;

    // The cheat, the piece's free-build key, or every material in the inventory.
    public bool HaveRequirements(Piece piece)
    {
        if (NoCostCheat() || (ZoneSystem.instance && ZoneSystem.instance.GetGlobalKey(piece.FreeBuildKey())))
        {
            return true;
        }
        foreach (Piece.Requirement requirement in piece.m_resources)
        {
            if (requirement.m_resItem && m_inventory.CountItems(requirement.m_resItem.m_itemData.m_shared.m_name) < requirement.GetAmount(0))
            {
                return false;
            }
        }
        return true;
    }

    // The open build menu is told of the new selection.
    public void SetSelectedPiece(Piece piece)
    {
        m_buildPiece = piece;
        if (BuildUi.instance && BuildUi.instance.gameObject.activeInHierarchy)
        {
            BuildUi.instance.UpdatePieceSelection(piece);
        }
    }

    public void GetBuildSelection(out Piece go, out int index, out int total, out Piece.PieceCategory category, out PieceTable table)
    {
        go = m_buildPiece;
        table = m_buildPieces;
        total = table != null ? table.m_availablePieces.Count : 0;
        index = table != null && go ? table.m_availablePieces.IndexOf(go) : -1;
        category = go ? go.m_category : default;
    }
}

public class Inventory
{
    readonly Dictionary<string, int> m_items = new Dictionary<string, int>();

    public void AddItem(string name, int amount) => m_items[name] = CountItems(name) + amount;

    // Items here have no quality or world level, so every item of the name counts.
    public int CountItems(string name, int quality = -1, bool matchWorldLevel = true) =>
        m_items.TryGetValue(name, out int count) ? count : 0;
}

public class ZoneSystem : MonoBehaviour
{
    public static ZoneSystem instance;

    readonly HashSet<string> m_globalKeys = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

    void Awake() => instance = this;

    void OnDestroy()
    {
        if (ReferenceEquals(instance, this))
        {
            instance = null;
        }
    }

    public void SetGlobalKey(string name) => m_globalKeys.Add(name);

    public bool GetGlobalKey(string name) => m_globalKeys.Contains(name);
}

public static class ZInput
{
    public static bool m_mouseActive = true;
    public static Vector2 pointerPosition;

    public static bool IsMouseActive() => m_mouseActive;
}
