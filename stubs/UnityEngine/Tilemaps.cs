// Stand-in for UnityEngine.Tilemaps: a tilemap holds tiles by cell; its renderer keeps its flags; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine.Tilemaps
{
    public partial class TileBase : ScriptableObject { }
    public partial class Tile : TileBase { public Sprite sprite { get; set; } public Color color { get; set; } = Color.white; }

    public sealed partial class Tilemap : Component
    {
        readonly Dictionary<Vector3Int, TileBase> tiles = new Dictionary<Vector3Int, TileBase>();
        public Color color { get; set; } = Color.white;
        public Vector3 cellSize { get; set; } = Vector3.one;
        public void SetTile(Vector3Int position, TileBase tile) { if (tile == null) tiles.Remove(position); else tiles[position] = tile; }
        public TileBase GetTile(Vector3Int position) { TileBase t; return tiles.TryGetValue(position, out t) ? t : null; }
        public T GetTile<T>(Vector3Int position) where T : TileBase { return GetTile(position) as T; }
        public bool HasTile(Vector3Int position) { return tiles.ContainsKey(position); }
        public void ClearAllTiles() { tiles.Clear(); }
        /// <summary>
        /// No cell gap is applied and z always comes out 0, unlike Unity's grid mapping.
        /// </summary>
        public Vector3Int WorldToCell(Vector3 p) { var l = transform.InverseTransformPoint(p); return new Vector3Int(Mathf.FloorToInt(l.x / cellSize.x), Mathf.FloorToInt(l.y / cellSize.y), 0); }
        public Vector3 CellToWorld(Vector3Int c) { return transform.TransformPoint(new Vector3(c.x * cellSize.x, c.y * cellSize.y, 0)); }
        public Vector3 GetCellCenterWorld(Vector3Int c) { return transform.TransformPoint(new Vector3((c.x + 0.5f) * cellSize.x, (c.y + 0.5f) * cellSize.y, 0)); }
    }

    public sealed partial class TilemapRenderer : Renderer { }
    public sealed partial class TilemapCollider2D : Collider2D { }
}
