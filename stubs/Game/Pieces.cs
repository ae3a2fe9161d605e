// Stands in for the game: build pieces and their materials, piece tables and the lists the build menu
// shows them through, crafting stations, wear variants and terrain tools.
using System.Collections.Generic;
using UnityEngine;

public class Piece : MonoBehaviour
{
    public enum PieceCategory { Walls, Floors, Crafting }

    public class Requirement
    {
        public ItemDrop m_resItem;
        public int m_amount = 1;

        // Every caller asks for quality 0, whose amount is m_amount.
        public int GetAmount(int qualityLevel) => m_amount;
    }

    public string m_name = "";
    public string m_description = "";
    public Sprite m_icon;
    public PieceCategory m_category;
    public Requirement[] m_resources = new Requirement[0];
    public CraftingStation m_craftingStation;
    public bool m_repairPiece;
    public bool m_removePiece;

    // While this global key is set, building the piece costs nothing.
    public string FreeBuildKey() => "freebuild_" + gameObject.name;
}

public class ItemDrop : MonoBehaviour
{
    public class ItemData
    {
        public class SharedData
        {
            public string m_name = "";
            public Sprite m_icon;
        }

        public SharedData m_shared = new SharedData();

        public Sprite GetIcon() => m_shared.m_icon;
    }

    public ItemData m_itemData = new ItemData();
}

public class PieceTable
{
    public List<GameObject> m_pieces = new List<GameObject>();
    public List<Piece> m_availablePieces = new List<Piece>();

    // Every piece of the table counts as known to the player.
    public void UpdateAvailable()
    {
        m_availablePieces.Clear();
        foreach (GameObject prefab in m_pieces)
        {
            if (prefab.TryGetComponent(out Piece piece))
            {
                m_availablePieces.Add(piece);
            }
        }
    }
}

public interface IPieceList
{
    bool ShowTags { get; }
    void GetTags(PieceTable table, List<int> result);
    string GetTagName(int tagId);
    void GetAvailablePiecesWithTag(int tagId, PieceTable table, List<Piece> result);
}

// Tags are the pieces' categories, -1 is all; repair and remove pieces belong to every tag.
public class CategoryPieceList : IPieceList
{
    public bool ShowTags => true;

    public void GetTags(PieceTable table, List<int> result)
    {
        result.Clear();
        foreach (Piece piece in table.m_availablePieces)
        {
            if (!IsTool(piece) && !result.Contains((int)piece.m_category))
            {
                result.Add((int)piece.m_category);
            }
        }
        result.Sort();
    }

    public string GetTagName(int tagId) => "$tag_" + ((Piece.PieceCategory)tagId).ToString().ToLowerInvariant();

    public void GetAvailablePiecesWithTag(int tagId, PieceTable table, List<Piece> result)
    {
        foreach (Piece piece in table.m_availablePieces)
        {
            if (tagId == -1 || (int)piece.m_category == tagId || IsTool(piece))
            {
                result.Add(piece);
            }
        }
    }

    static bool IsTool(Piece piece) => piece.m_repairPiece || piece.m_removePiece;
}

public class CraftingStation : MonoBehaviour
{
    static readonly List<CraftingStation> s_stations = new List<CraftingStation>();

    public string m_name = "";
    public Sprite m_icon;
    public float m_rangeBuild = 20f;

    void OnEnable() => s_stations.Add(this);

    void OnDisable() => s_stations.Remove(this);

    public static CraftingStation HaveBuildStationInRange(string name, Vector3 point)
    {
        foreach (CraftingStation station in s_stations)
        {
            if (station.m_name == name && Vector3.Distance(station.transform.position, point) < station.m_rangeBuild)
            {
                return station;
            }
        }
        return null;
    }
}

public class WearNTear : MonoBehaviour
{
    public GameObject m_new;
    public GameObject m_worn;
    public GameObject m_broken;
    public GameObject m_wet;
}

public class TerrainOp : MonoBehaviour
{
}
