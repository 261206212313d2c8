/*
 * Scene-wide helper over all tk2dTileMap objects found when the first instance is built. It
 * remembers which layer of each map is named "Collisions", builds a border mesh that repeats the
 * edge ground tiles outward, and answers tile lookups that may step past one map's edges into
 * another map covering that world position. release drops the instance, so the next getInstance
 * rescans the scene and builds another border.
 */
using UnityEngine;
using System.Collections.Generic;

public class TileMapManager 
{
    private tk2dTileMap[] mTileMaps;
    private Dictionary<tk2dTileMap, int> mGroundLayers;

    private TileMapManager()
	{
        mTileMaps = Component.FindObjectsOfType<tk2dTileMap>();

        mGroundLayers = new Dictionary<tk2dTileMap,int>();
        foreach (tk2dTileMap tileMap in mTileMaps)
        {
            //Look for the "Collisions" tile map layer
            for (int i = tileMap.data.NumLayers - 1; i >= 0; --i)
            {
                if (tileMap.data.Layers[i].name.CompareTo("Collisions") == 0)
                {
                    mGroundLayers.Add(tileMap, i);
                    break;
                }
            }
        }

        //Auto-generate border
        addBorder(3);
	}

	private static TileMapManager mInstance = null;
	public static TileMapManager getInstance()
	{
		if(mInstance == null)
		{
			mInstance = new TileMapManager();
		}
	    return mInstance;
	}

	public static void release()
	{
	    mInstance = null;
	}

    public string getTilemapSpriteCollectionName()
    {
        //Only return if one tilemap was created in the editor
        if (mTileMaps == null || mTileMaps.Length != 1)
        {
            // Empty unless exactly one tilemap was found, including when none were.
            return string.Empty;
        }

        return mTileMaps[0].SpriteCollectionInst.spriteCollectionName;
    }

    /// <summary>
    /// Appends count quads of size spriteSize, the first centred on start and each next one shifted
    /// by one sprite along dir, e.g. dir (0,-1) steps downward.
    /// </summary>
    void addSprites(List<Vector3> points, List<Vector2> uvs, List<int> indices, 
        tk2dSpriteDefinition def, int count, Vector2 dir, Vector2 spriteSize, Vector3 start)
    {
        Vector3 pos = start;
        Vector2 halfSpriteSize = spriteSize * 0.5f;

        for (int i = 0; i < count; ++i)
        {
            int index = points.Count;

            points.Add(pos + new Vector3(-halfSpriteSize.x, -halfSpriteSize.y));
            points.Add(pos + new Vector3( halfSpriteSize.x, -halfSpriteSize.y));
            points.Add(pos + new Vector3( halfSpriteSize.x,  halfSpriteSize.y));
            points.Add(pos + new Vector3(-halfSpriteSize.x,  halfSpriteSize.y));

            // The quad uses the axis-aligned box around all of the definition's UVs.
            Vector2 minUV = def.uvs[0];
            Vector2 maxUV = def.uvs[0];
            for (int j = 1; j < def.uvs.Length; ++j)
            {
                minUV.x = Mathf.Min(minUV.x, def.uvs[j].x);
                minUV.y = Mathf.Min(minUV.y, def.uvs[j].y);
                maxUV.x = Mathf.Max(maxUV.x, def.uvs[j].x);
                maxUV.y = Mathf.Max(maxUV.y, def.uvs[j].y);
            }

            uvs.Add(new Vector2(minUV.x, minUV.y));
            uvs.Add(new Vector2(maxUV.x, minUV.y));
            uvs.Add(new Vector2(maxUV.x, maxUV.y));
            uvs.Add(new Vector2(minUV.x, maxUV.y));

            // Two triangles per quad over its four new vertices; with 8 points already present
            // they are 8,9,10 and 10,11,8.
            indices.Add(index);
            indices.Add(index + 1);
            indices.Add(index + 2);
            indices.Add(index + 2);
            indices.Add(index + 3);
            indices.Add(index + 0);

            pos.x += dir.x * spriteSize.x;
            pos.y += dir.y * spriteSize.y;
        }
    }

    public void addBorder(int size)
    {
        // Nothing is built when size is not positive or no map has a Collisions layer.
        if (size <= 0 || mGroundLayers.Count <= 0) { return; }

        List<Vector3> points = new List<Vector3>();
        List<Vector2> uvs = new List<Vector2>();
        List<int> indices = new List<int>();

        //Iterate over all the tilemaps
        foreach (KeyValuePair<tk2dTileMap, int> kvp in mGroundLayers)
        {
            int width = kvp.Key.width;
            int height = kvp.Key.height;
            int tilemapLayer = kvp.Value;
            Vector2 tileSize = kvp.Key.data.tileSize;
            int tile;

            tk2dSpriteCollectionData spriteCollection = kvp.Key.SpriteCollectionInst;
            Vector3 tmPosition = kvp.Key.transform.position;

            //Add top and bottom
            for (int x = -size; x < width + size; ++x)
            {
                int cx = Mathf.Clamp(x, 0, width - 1);
                tile = kvp.Key.GetTile(cx, 0, tilemapLayer);
                // Empty cells, with a negative tile, get no border.
                if (tile >= 0)
                {
                    addSprites(points, uvs, indices, spriteCollection.spriteDefinitions[tile], size, new Vector2(0, -1), tileSize,
                        tmPosition + new Vector3(tileSize.x * x, -tileSize.y));
                }

                tile = kvp.Key.GetTile(cx, height - 1, tilemapLayer);
                if (tile >= 0)
                {
                    addSprites(points, uvs, indices, spriteCollection.spriteDefinitions[tile], size, new Vector2(0, 1), tileSize, 
                        tmPosition + new Vector3(tileSize.x * x, (tileSize.y * height)));
                }
            }

            //Add left and right
            for (int y = 0; y < height; ++y)
            {
                tile = kvp.Key.GetTile(0, Mathf.Clamp(y, 0, height - 1), tilemapLayer);
                if (tile >= 0)
                {
                    addSprites(points, uvs, indices, spriteCollection.spriteDefinitions[tile], size, new Vector2(-1, 0), tileSize,
                        tmPosition + new Vector3(-tileSize.x, tileSize.y * y));
                }

                tile = kvp.Key.GetTile(width - 1, y, tilemapLayer);
                if (tile >= 0)
                {
                    addSprites(points, uvs, indices, spriteCollection.spriteDefinitions[tile], size, new Vector2(1, 0), tileSize,
                        tmPosition + new Vector3(tileSize.x * width, tileSize.y * y));
                }
            }
        }

        GameObject borders = new GameObject("tilemap border");
        // Requires the first found tilemap to have a Collisions layer; the border takes the z of
        // that layer's game object and is drawn only with that map's first material.
        borders.transform.position = new Vector3(0, 0, mTileMaps[0].Layers[mGroundLayers[mTileMaps[0]]].gameObject.transform.position.z);
        MeshFilter meshfilter = borders.AddComponent<MeshFilter>();
        Renderer meshRenderer = borders.AddComponent<MeshRenderer>();
        meshRenderer.sharedMaterial = mTileMaps[0].SpriteCollectionInst.materials[0];

        Color[] colors = new Color[points.Count];
        Vector3[] vertices = new Vector3[points.Count];

        for(int i = points.Count - 1; i >= 0; --i)
        {
            colors[i] = Color.white;
            // Points are in world space; converting to the border object's local space and zeroing
            // z lays every quad flat at the object's depth.
            vertices[i] = borders.transform.InverseTransformPoint(points[i]);
            vertices[i].z = 0;
        }

        Mesh mesh = new Mesh();
        mesh.vertices = vertices;
        mesh.triangles = indices.ToArray();
        mesh.colors = colors;
        mesh.uv = uvs.ToArray();

        mesh.RecalculateBounds();
        meshfilter.mesh = mesh;
    }

    //Get the ground layer for a given tilemap
    public int getGroundLayerForTileMap(tk2dTileMap tileMap)
    {
        // Returns 0 for a map without a Collisions layer, the same value as a real layer 0.
        int layer = 0;
        if (mGroundLayers.TryGetValue(tileMap, out layer))
        {
            return layer;
        }
        return 0;
    }

    //Get the tilemap at a world position
    public tk2dTileMap getTileMapAt(Vector2 pos, out int x, out int y)
    {
        // The first map, in FindObjectsOfType order, whose GetTileAtPosition accepts the point
        // wins; with no match the outputs are 0,0 and the result is null.
        foreach (tk2dTileMap tileMap in mTileMaps)
        {
            if (tileMap.GetTileAtPosition(pos, out x, out y))
            {
                return tileMap;
            }
        }

        x = 0;
        y = 0;
        return null;
    }

    //Return the coords and tilemap that correspond to the given tilemap and x,y coords (which might be outside its bounds)
    public bool getTileCoords(tk2dTileMap tileMap, int x, int y, out int outX, out int outY, out tk2dTileMap outTileMap)
    {
        // In-range coordinates pass through; out-of-range ones are turned into a world position
        // and looked up again, so x = -1 lands in whatever map covers the spot left of column 0.
        if (x < 0 || x >= tileMap.width || y < 0 || y >= tileMap.height)
        {
            Vector2 pos = tileMap.GetTilePosition(x, y);
            outTileMap = this.getTileMapAt(pos, out outX, out outY);
            if (outTileMap == null)
            {
                return false;
            }
        }
        else
        {
            outTileMap = tileMap;
            outX = x;
            outY = y;
        }

        return true;
    }

    public int getTile(tk2dTileMap tileMap, int x, int y, out int outX, out int outY, out tk2dTileMap outTileMap)
    {
        if (!getTileCoords(tileMap, x, y, out outX, out outY, out outTileMap))
        {
            // -1 when no map covers the position, the same as a negative empty-cell value.
            return -1;
        }

        // Reads from the ground layer of the map that actually holds the cell, which may differ
        // from the one passed in.
        return outTileMap.GetTile(outX, outY, this.getGroundLayerForTileMap(outTileMap));
    }

    //Return the tile index corresponding to the given tilemap and x,y coordinates (might go beyond its bounds)
    public int getTile(tk2dTileMap tileMap, int x, int y)
    {
        int outX, outY;
        tk2dTileMap outTile;
        if (!this.getTileCoords(tileMap, x, y, out outX, out outY, out outTile))
        {
            return -1;
        }

        // Same as the overload above but discards the resolved coordinates and map.
        return outTile.GetTile(outX, outY, this.getGroundLayerForTileMap(outTile));
    }
}
