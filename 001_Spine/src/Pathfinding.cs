/*
 * Finds a path between two world positions across one or more tile maps. It uses a best-first
 * search ordered by accumulated cost plus a distance estimate, run as a coroutine on a
 * caller-supplied MonoBehaviour so the work spreads over several frames. Start and goal are
 * snapped to free tiles, neighbours are resolved through TileMapManager, which may step from one
 * tile map into another, and every step adds a penalty for nearby walls. Results arrive only
 * through onPathReached or onPathCanceled, and a waiting flag allows one search at a time per
 * instance.
 */
using System.Collections.Generic;
using System;
using Selbevio.Core;
using UnityEngine;

public class Pathfinding
{
    /// <summary>
    /// A search node; the finished path is rebuilt by following parent links back toward the start.
    /// </summary>
    public class PathfindItem : IComparable<PathfindItem>
    {
        public PathfindItem parent;
        public tk2dTileMap tileMap;
        public int x;
        public int y;
        public int g;
        public int h;

        public PathfindItem(PathfindItem parent, tk2dTileMap tileMap, int x, int y, int g, int h)
        {
            this.parent = parent;
            this.tileMap = tileMap;
            this.x = x;
            this.y = y;
            this.g = g;
            this.h = h;
        }

        public int CompareTo(PathfindItem other)
        {
            // Nodes are ordered by total estimated cost g + h; g 12 and h 30 sort as 42.
            return (g + h) - (other.g + other.h);
        }
    }

    private class TileMapIndex
    {
        public tk2dTileMap tileMap;
        public int x;
        public int y;

        public TileMapIndex(tk2dTileMap tileMap, int x, int y)
        {
            this.tileMap = tileMap;
            this.x = x;
            this.y = y;
        }
    }

    private class TileMapIndexComparer : IEqualityComparer<TileMapIndex>
    {
        public bool Equals(TileMapIndex i1, TileMapIndex i2)
        {
            return i1.tileMap == i2.tileMap && i1.x == i2.x && i1.y == i2.y;
        }

        public int GetHashCode(TileMapIndex index)
        {
            // Mixes the row-major tile index with the low 16 bits of the map's instance id, so
            // equal coordinates on different maps usually hash apart; Equals still decides
            // identity.
            return index.tileMap.width * index.y + index.x + (index.tileMap.GetInstanceID() & 0xFFFF) * 10000;
        }
    }

    public System.Action onPathCanceled;
    public System.Action<List<PathfindItem>> onPathReached;

    /// <summary>
    /// Penalty per ring of closeness to a wall, used by getTileExtraCost.
    /// </summary>
    public int ProximityCost = 2;

    private bool mUseDiagonals = true;

    /// <summary>
    /// Number of node expansions done before the search yields a frame.
    /// </summary>
    private int mMaxYieldReturnCount;

    private bool mWaitingForPath;

    public Pathfinding()
    {
        mMaxYieldReturnCount = 100;
        mWaitingForPath = false;
    }

    public bool isWaitingForPath()
    {
        return mWaitingForPath;
    }

    public void setUseDiagonals(bool useDiagonals)
    {
        mUseDiagonals = useDiagonals;
    }

    public void setMaxYieldReturnCount(int value)
    {
        mMaxYieldReturnCount = value;
    }

    private bool compareTileMapIndex(TileMapIndex i1, TileMapIndex i2)
    {
        return i1.tileMap == i2.tileMap && i1.x == i2.x && i1.y == i2.y;
    }

    public void cancelPath(MonoBehaviour behaviour)
    {
        // Stops the coroutine by its name on the given behaviour and clears the flag so a new
        // request is accepted.
        behaviour.StopCoroutine("getPath");
        mWaitingForPath = false;
    }

    public void getPath(MonoBehaviour behaviour, Vector2 from, Vector2 to)
    {
        behaviour.StartCoroutine(getPath(from, to));
    }

    private System.Collections.IEnumerator getPath(Vector2 from, Vector2 to)
    {
        // A request made while another is pending is refused: the cancel callback fires for it,
        // and the running search continues.
        if (mWaitingForPath)
        {
            if (onPathCanceled != null)
            {
                onPathCanceled();
            }
            yield break;
        }

        mWaitingForPath = true;
        // The search itself begins on the next frame.
        yield return null;

        TileMapManager tmm = TileMapManager.getInstance();

        int fromX;
        int fromY;
        // Either endpoint lying outside every tile map cancels the request.
        tk2dTileMap fromTileMap = getNonBlockedTile(from, out fromX, out fromY);
        if (fromTileMap == null)
        {
            mWaitingForPath = false;
            if (onPathCanceled != null)
            {
                onPathCanceled();
            }
            yield break;
        }

        int toX;
        int toY;
        tk2dTileMap toTileMap = getNonBlockedTile(to, out toX, out toY);
        if (toTileMap == null)
        {
            mWaitingForPath = false;
            if (onPathCanceled != null)
            {
                onPathCanceled();
            }
            yield break;
        }

        BinaryHeap<PathfindItem> openList = new BinaryHeap<PathfindItem>();
        openList.Add(new PathfindItem(null, fromTileMap, fromX, fromY, 0, 0));

        int yieldReturnCount = 0;
        // Tiles are marked visited when first generated rather than when expanded, so each tile
        // enters the open list at most once, with the cost from the first parent that reached it.
        HashSet<TileMapIndex> visited = new HashSet<TileMapIndex>(new TileMapIndexComparer());
        visited.Add(new TileMapIndex(fromTileMap, fromX, fromY));
        while (openList.Count > 0)
        {
            PathfindItem item = openList.Remove();
            for (int i = -1; i <= 1; ++i)
            {
                for (int j = -1; j <= 1; ++j)
                {
                    // Without diagonals this skips the centre and all four corners, leaving the
                    // four orthogonal steps; with diagonals only the centre is skipped.
                    if ((!mUseDiagonals && (i == j || (i != 0 && j != 0))) || (mUseDiagonals && i == j && i == 0))
                    {
                        continue;
                    }

                    int x;
                    int y;
                    tk2dTileMap tileMap;
                    // Offsets can run past the edge of item.tileMap; the manager resolves them to
                    // a tile map and local indices, or fails when no map covers them.
                    if (!tmm.getTileCoords(item.tileMap, item.x + j, item.y + i, out x, out y, out tileMap))
                    {
                        continue;
                    }

                    var index = new TileMapIndex(tileMap, x, y);
                    if (visited.Contains(index))
                    {
                        continue;
                    }
                    visited.Add(index);

                    // The goal is tested before the blocked check, so reaching it ends the search
                    // even if its tile counts as blocked.
                    if (x == toX && y == toY && tileMap == toTileMap)
                    {
                        // The goal node is added first and each ancestor is inserted at the front,
                        // so the list runs from the start tile to the goal.
                        List<PathfindItem> path = new List<PathfindItem>();
                        path.Add(new PathfindItem(null, toTileMap, toX, toY, 0, 0));
                        
                        PathfindItem parent = item;
                        while(parent != null)
                        {
                            path.Insert(0, parent);
                            parent = parent.parent;
                        }

                        mWaitingForPath = false;
                        if (onPathReached != null)
                        {
                            onPathReached(path);
                        }
                        yield break;
                    }

                    if (isBlocked(tileMap, x, y)) //skip blocked
                    {
                        continue;
                    }

                    int extraCost = getTileExtraCost(tileMap, x, y, 2);
                    int h = getHeuristicValue(tileMap, x, y, toTileMap, toX, toY);
                    // Step cost is i*i + j*j, which is 1 for orthogonal and 2 for diagonal steps,
                    // plus the wall penalty; from g 5, a diagonal step with penalty 4 gives g 11.
                    openList.Add(new PathfindItem(item, tileMap, 
                                                  x,
                                                  y,
                                                  item.g + (i * i + j * j) + extraCost, 
                                                  h));
                }
            }

            // Yields one frame after every mMaxYieldReturnCount expansions, 100 by default, to
            // keep each frame short.
            if (++yieldReturnCount >= mMaxYieldReturnCount)
            {
                yieldReturnCount = 0;
                yield return null;
            }
        }

        // An exhausted open list means the goal cannot be reached from the start.
        mWaitingForPath = false;
        if (onPathCanceled != null)
        {
            onPathCanceled();
        }
    }

    protected tk2dTileMap getNonBlockedTile(UnityEngine.Vector2 pos, out int x, out int y)
    {
        TileMapManager tmm = TileMapManager.getInstance();
        tk2dTileMap tileMap = tmm.getTileMapAt(pos, out x, out y);
        if (tileMap == null)
        {
            return null;
        }

        // A blocked tile is swapped for the first free neighbour, trying up, left, right and down
        // before the diagonals; when all eight are blocked the original tile is returned
        // unchanged.
        if (isBlocked(tileMap, x, y))
        {
            int[] dirs = new int[] {
                0, 1,
                -1, 0,
                1, 0,
                0, -1,
                -1, 1,
                1, 1,
                -1, -1,
                1, -1
            };
            for (int i = 0, n = dirs.Length; i < n; i += 2)
            {
                if(!isBlocked(tileMap, x + dirs[i], y + dirs[i+1]))
                {
                    x += dirs[i];
                    y += dirs[i+1];
                    return tileMap;
                }
            }
        }

        return tileMap;
    }


    protected virtual bool isBlocked(tk2dTileMap tileMap, int x, int y)
    {
        TileMapManager tmm = TileMapManager.getInstance();
        // Any tile id other than -1 on the map's ground layer counts as a wall.
        if (tileMap.GetTile(x, y, tmm.getGroundLayerForTileMap(tileMap)) != -1)
        {
            return true;
        }

        //Check enemies & obstacles
        UnityEngine.Vector2 halfSize = tileMap.data.tileSize * 0.5f;
        UnityEngine.Vector2 pos = tileMap.GetTilePosition(x, y);
        pos += halfSize;
        // The probe circle is centred on the tile, with a radius of 99% of half its smaller side,
        // so it stays just inside the tile's bounds.
        return Physics2D.OverlapCircle(pos, Mathf.Min(halfSize.x, halfSize.y) * 0.99f, 1 << Utils.GroundLayer) != null;
    }

    protected virtual int getHeuristicValue(tk2dTileMap tileMap, int x, int y, tk2dTileMap goalTileMap, int goalX, int goalY)
    {
        int xDiff = 0;
        int yDiff = 0;
        if (tileMap == goalTileMap)
        {
            xDiff = goalX - x;
            yDiff = goalY - y;
        }
        else
        {
            Vector2 pos = tileMap.GetTilePosition(x, y);
            Vector2 goalPos = goalTileMap.GetTilePosition(goalX, goalY);
            Vector2 diff = goalPos - pos;

            xDiff = Mathf.FloorToInt(diff.x / tileMap.data.tileSize.x);
            yDiff = Mathf.FloorToInt(diff.y / tileMap.data.tileSize.y);
        }

        // Manhattan distance in tiles, scaled by 10: dx 3 and dy -2 give 50. Across maps, the
        // offset is measured in world space and floored to whole tiles of the current map.
        return 10 * (Mathf.Abs(xDiff) + Mathf.Abs(yDiff));
    }

    protected virtual int getTileExtraCost(tk2dTileMap tileMap, int x, int y, int maxSearchRadius)
    {
        int closestObstacle = -1;
        int closestXDif = 0;
        int closestYDif = 0;
        int layer = TileMapManager.getInstance().getGroundLayerForTileMap(tileMap);

        // Scans a (2r+1)-square around the tile, 24 cells for r = 2, skipping the centre and any
        // cells outside the map.
        for (int i = -maxSearchRadius; i <= maxSearchRadius; ++i)
        {
            for (int j = -maxSearchRadius; j <= maxSearchRadius; ++j)
            {
                if (i == j && i == 0)
                {
                    continue;
                }

                int xIter = x + j;
                int yIter = y + i;

                if (xIter < 0 || yIter < 0 || xIter >= tileMap.width || yIter >= tileMap.height)
                {
                    continue;
                }

                int tileValue = tileMap.GetTile(xIter, yIter, layer);
                int magnitude = i * i + j * j;
                if (tileValue >= 0) //blocked
                {
                    // The nearest wall is picked by squared distance, but the cost uses its larger
                    // axis offset; a lone wall at (2,1) has magnitude 5 and gives (3-2)*2 = 2.
                    if (closestObstacle < 0 || magnitude < closestObstacle)
                    {
                        closestObstacle = magnitude;
                        closestXDif = j;
                        closestYDif = i;
                    }
                }
            }
        }

        int extraCost = 0;
        // Because the centre is skipped, any wall found has magnitude of at least 1; with none
        // found, the cost stays 0.
        if (closestObstacle > 0)
        {
            // The larger absolute offset is used, e.g. with radius 2, ProximityCost 2 and a wall at
            // (1,0) or (-1,0), cost is (3-1)*2 = 4.
            extraCost = (maxSearchRadius + 1 - Mathf.Max(Mathf.Abs(closestXDif), Mathf.Abs(closestYDif))) * ProximityCost;
        }

        return extraCost;
    }
}
