// Replaces 2D Toolkit: tk2dTileMap. A grid of tile numbers per layer (-1 = empty), empty until a
// scene setup or a test fills it: set width, height, data.tileSize and data.tileMapLayers, then
// SetTile(x, y, layer, tile). Tile (x, y) has its lower-left corner at
// tileOrigin + (x, y) * tileSize in the map's local space.
using System;
using System.Collections.Generic;
using UnityEngine;
using tk2dRuntime.TileMap;

namespace tk2dRuntime.TileMap
{
    [Serializable]
    public class LayerInfo
    {
        public string name = "";
        public float z;
    }

    [Serializable]
    public class Layer
    {
        public GameObject gameObject;   // the layer's child object under the map
        public int[] tiles = new int[0];
    }
}

[Serializable]
public class tk2dTileMapData
{
    public Vector3 tileSize = Vector3.one;
    public Vector3 tileOrigin = Vector3.zero;
    public List<LayerInfo> tileMapLayers = new List<LayerInfo> { new LayerInfo { name = "Layer 0" } };

    public int NumLayers { get { return tileMapLayers.Count; } }
    public LayerInfo[] Layers { get { return tileMapLayers.ToArray(); } }
}

public class tk2dTileMap : MonoBehaviour
{
    public int width = 128;
    public int height = 128;
    public tk2dTileMapData data = new tk2dTileMapData();
    [SerializeField] tk2dSpriteCollectionData spriteCollection;
    [SerializeField] Layer[] layers = new Layer[0];

    public tk2dSpriteCollectionData SpriteCollectionInst
    {
        get { if (spriteCollection == null) spriteCollection = tk2dSpriteCollectionData.Placeholder; return spriteCollection; }
        set { spriteCollection = value; }
    }

    // One layer per data layer, each with its child object (at the layer's z) and its grid.
    public Layer[] Layers
    {
        get
        {
            for (int i = 0; i < data.NumLayers; i++) LayerAt(i);
            return layers;
        }
    }

    public int GetTile(int x, int y, int layer)
    {
        if (x < 0 || y < 0 || x >= width || y >= height || layer < 0 || layer >= data.NumLayers) return -1;
        return LayerAt(layer).tiles[y * width + x];
    }

    public void SetTile(int x, int y, int layer, int tile)
    {
        if (x < 0 || y < 0 || x >= width || y >= height || layer < 0 || layer >= data.NumLayers) return;
        LayerAt(layer).tiles[y * width + x] = tile;
        if (tile >= 0) SpriteCollectionInst.EnsureDefinitions(tile + 1);
    }

    public Vector3 GetTilePosition(int x, int y)
    {
        Vector3 s = data.tileSize, o = data.tileOrigin;
        return transform.TransformPoint(new Vector3(o.x + x * s.x, o.y + y * s.y, 0f));
    }

    // The tile under a world position; false when it is outside the map.
    public bool GetTileAtPosition(Vector3 position, out int x, out int y)
    {
        Vector3 local = transform.InverseTransformPoint(position);
        x = Mathf.FloorToInt((local.x - data.tileOrigin.x) / data.tileSize.x);
        y = Mathf.FloorToInt((local.y - data.tileOrigin.y) / data.tileSize.y);
        return x >= 0 && y >= 0 && x < width && y < height;
    }

    Layer LayerAt(int i)
    {
        if (layers.Length < data.NumLayers) Array.Resize(ref layers, data.NumLayers);
        Layer l = layers[i] ?? (layers[i] = new Layer());
        if (l.gameObject == null)
        {
            LayerInfo info = data.tileMapLayers[i];
            l.gameObject = new GameObject(info.name);
            l.gameObject.transform.parent = transform;
            l.gameObject.transform.localPosition = new Vector3(0f, 0f, info.z);
        }
        if (l.tiles == null || l.tiles.Length != width * height)
        {
            l.tiles = new int[width * height];
            for (int t = 0; t < l.tiles.Length; t++) l.tiles[t] = -1;
        }
        return l;
    }
}
