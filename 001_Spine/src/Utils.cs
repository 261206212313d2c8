/*
 * Static helpers for a 2D game built on tk2d tile maps and Physics2D, covering ground and wall
 * probes, collider overlap and sizing, 2D line geometry, stepping values toward targets, camera
 * scale lookup, and small string and transform utilities. The ground and wall probes share one
 * path. Each builds a world-space probe line or point just outside a collider, samples it at tile
 * spacing with getCoordsBetween, and reads the ground layer of the tile map that the
 * TileMapManager singleton reports. If that finds nothing, it falls back to a Physics2D overlap on
 * the ground layer through testGroundCollider. FixColliderBounds walks the renderer meshes under a
 * tk2dUIItem to refit its box or sphere collider.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public static class Utils {
	/// <summary>
	/// Tolerance used when testing line intersections for parallel lines; it has the same value as
	/// the default epsilon of approximately.
	/// </summary>
	public const float Epsilon = 0.00001f;	

	/// <summary>
	/// Resolved once, when the class is first used, from the layer name. testGroundCollider shifts
	/// it into a bitmask as 1 &lt;&lt; GroundLayer.
	/// </summary>
	public static int GroundLayer = LayerMask.NameToLayer("Ground");

	/// <summary>
	/// Sign pattern for the eight corners of a unit box. Multiplying it component-wise by a Bounds'
	/// extents and adding the center gives each corner of that box.
	/// </summary>
	private static readonly Vector3[] boxExtents = {
		new Vector3( -1f, -1f, -1f ),
		new Vector3( 1f, -1f, -1f ),
		new Vector3( -1f, 1f, -1f ),
		new Vector3( 1f, 1f, -1f ),
		new Vector3( -1f, -1f, 1f ),
		new Vector3( 1f, -1f, 1f ),
		new Vector3( -1f, 1f, 1f ),
		new Vector3( 1f, 1f, 1f )
	};
	/// <summary>
	/// World-space gap below a collider's bottom edge where ground is probed; it also sets half the
	/// height of the physics overlap area.
	/// </summary>
	private static float HeightCheck = 0.05f;
	/// <summary>
	/// World-space gap beyond a collider's side where walls are probed; it also sets half the width
	/// of the wall overlap area.
	/// </summary>
	private static float WidthCheck = 0.05f;

	/// <summary>
	/// In-place Fisher–Yates shuffle. The integer Random.Range excludes its upper bound, so k falls
	/// in [0, n] and element n can stay where it is.
	/// </summary>
	public static void shuffle<T>(this IList<T> list)
    {
        int n = list.Count;
        while (n > 1) {
        	n--;
        	int k = UnityEngine.Random.Range(0, n+1);
        	T temp = list[k];
        	list[k] = list[n];
        	list[n] = temp;
        }
    }

	/// <summary>
	/// Recursive worker that widens minMax[0] (the running minimum) and minMax[1] (the running
	/// maximum) with the eight mesh-bounds corners of every MeshFilter, expressed in the root's
	/// local space. An ignored transform is skipped together with its whole subtree.
	/// </summary>
	private static void GetRendererBoundsInChildren(Matrix4x4 rootWorldToLocal, Vector3[] minMax, HashSet<Transform> ignoreItems, Transform t, bool includeAllChildren) {
		if(!ignoreItems.Contains(t)) {
			var currentMeshFilter = t.GetComponent<MeshFilter>();
			if(currentMeshFilter != null && currentMeshFilter.sharedMesh != null) {
				var meshBounds = currentMeshFilter.sharedMesh.bounds;
				// Combines the child's local-to-world matrix with the root's world-to-local
				// matrix, so corners from any depth end up in one common space.
				var toRootTransform = rootWorldToLocal * t.localToWorldMatrix;
				for(int boundsIdx = 0; boundsIdx < 8; ++boundsIdx) {
					Vector3 worldPoint = meshBounds.center + Vector3.Scale(meshBounds.extents, Utils.boxExtents[boundsIdx]);
					var rootPoint = toRootTransform.MultiplyPoint(worldPoint);
					minMax[0] = Vector3.Min(minMax[0], rootPoint);
					minMax[1] = Vector3.Max(minMax[1], rootPoint);
				}
			}
			for(int childIdx = 0; childIdx < t.childCount; ++childIdx) {
				var childTransform = t.GetChild(childIdx);
				// When includeAllChildren is false, a child that carries its own Collider is left
				// out along with its subtree, so nested colliders do not inflate the parent's
				// bounds.
				if(!includeAllChildren && childTransform.GetComponent<Collider>() != null) continue;
				Utils.GetRendererBoundsInChildren(rootWorldToLocal, minMax, ignoreItems, childTransform, includeAllChildren);
			}
		}
	}

	/// <summary>
	/// Seeds the running minimum at float.MaxValue and the running maximum at float.MinValue. If no
	/// mesh was found, both seeds are still in place and a default Bounds (zero center, zero size)
	/// is returned.
	/// </summary>
	private static Bounds GetRendererBoundsInChildren(Transform root, HashSet<Transform> ignoreItems, Transform transform, bool includeAllChildren) {
		var min = new Vector3(float.MinValue, float.MinValue, float.MinValue);
		var max = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
		var ret = new Vector3[2] { max, min };
		Utils.GetRendererBoundsInChildren(root.worldToLocalMatrix, ret, ignoreItems, transform, includeAllChildren);
		var bounds = new Bounds();
		if(ret[0] != max && ret[1] !=  min) {
			bounds.SetMinMax(ret[0], ret[1]);
		}
		return bounds;
	}

	public static Bounds GetRendererBoundsInChildren(Transform root, Transform transform) {
		return Utils.GetRendererBoundsInChildren(root, new HashSet<Transform>(), transform, true);
	}

	/// <summary>
	/// Refits the item's collider to the renderer bounds under it, skipping editorIgnoreBounds and
	/// children that have colliders, then grows the result with each non-null editorExtraBounds
	/// subtree.
	/// </summary>
	public static void FixColliderBounds(tk2dUIItem item) {
		var ignoreItems = new HashSet<Transform>(item.editorIgnoreBounds);
		var transform = item.transform;
		var collider = item.GetComponent<Collider>();
		var bounds = Utils.GetRendererBoundsInChildren(transform, ignoreItems, transform, false);
		foreach(var extras in item.editorExtraBounds) {
			if(extras != null) {
				var extraBounds = Utils.GetRendererBoundsInChildren(transform, ignoreItems, extras, false);
				// A zero size means that subtree had no mesh; skipping it keeps the default bounds
				// at the origin from being encapsulated.
				if(extraBounds.size != Vector3.zero) {
					bounds.Encapsulate(extraBounds);
				}
			}
		}
		var box = collider as BoxCollider;
		if(box != null) {
			// Only x and y are fitted; the box keeps its existing depth and z center.
			bounds.size = new Vector3(bounds.size.x, bounds.size.y, box.size.z);
			bounds.center = new Vector3(bounds.center.x, bounds.center.y, box.center.z);
			box.size = bounds.size;
			box.center = bounds.center;
			collider = box;
		}
		var sphere = collider as SphereCollider;
		if(sphere != null) {
			// The sphere is centered at z = 0 and sized to cover the wider of the two planar axes.
			// For example, a size of (2, 1) gives a radius of 1.
			sphere.center = new Vector3(bounds.center.x, bounds.center.y, 0f);
			sphere.radius = 0.5f * Mathf.Max(bounds.size.x, bounds.size.y);
			collider = sphere;
		}
	}

	/// <summary>
	/// Probes a horizontal line HeightCheck below the box's world bottom edge, inset 0.01 from each
	/// side. A hit counts as ground only when the sampled tile is set on the ground layer and the
	/// tile at row y+1 is empty.
	/// </summary>
	public static bool isTouchingGround(BoxCollider2D boxCollider) {
		Vector2 worldSize = boxCollider.transform.TransformVector(boxCollider.size);
		Vector2 worldObjCenter = boxCollider.transform.TransformPoint(boxCollider.offset);
		worldObjCenter.y -= worldSize.y * 0.5f;
		float xCheck = (worldSize.x * 0.5f) - 0.01f;
		worldObjCenter.y -= HeightCheck;
		
		Vector2 start = new Vector2(worldObjCenter.x - xCheck, worldObjCenter.y);
		Vector2 end = new Vector2(worldObjCenter.x + xCheck, worldObjCenter.y);
		Vector2[] coords = Utils.getCoordsBetween(start, end);
		// A null result means neither end of the probe line is on a tile map, so the tile check is
		// skipped entirely and the method returns false rather than trying the physics fallback.
		if(coords == null) return false;
		TileMapManager tmm = TileMapManager.getInstance();
		foreach(var c in coords) {
			int x, y;
			tk2dTileMap tileMap = tmm.getTileMapAt(c, out x, out y);
			if(tileMap != null) {
				// A tile index of 0 or more means a tile is present; negative means empty.
				bool PlayerOnTile = tileMap.GetTile(x, y, tmm.getGroundLayerForTileMap(tileMap)) >= 0;
				bool AboveClear = tileMap.GetTile(x, y+1, tmm.getGroundLayerForTileMap(tileMap)) < 0;
				if(PlayerOnTile && AboveClear) return true;
			}
		}
		// The overlap rectangle spans from HeightCheck below the probe line to HeightCheck above
		// it, across the same inset width.
		return Utils.testGroundCollider(start + new Vector2(0f, -HeightCheck), end + new Vector2(-0f, HeightCheck));
	}

	/// <summary>
	/// The world radius is taken from the transformed x axis only. Unlike the box version, any
	/// ground tile on the line counts, whatever lies above it, and the physics fallback is tried
	/// even when the probe is off every tile map.
	/// </summary>
	public static bool isTouchingGround(CircleCollider2D circleCollider) {
		float radius = circleCollider.transform.TransformVector(new Vector2(circleCollider.radius, 0f)).magnitude;
		Vector2 worldObjCenter = circleCollider.transform.TransformPoint(circleCollider.offset);
		worldObjCenter.y -= radius;
		float xCheck = radius - 0.01f;
		worldObjCenter.y -= HeightCheck;
		
		Vector2 start = new Vector2(worldObjCenter.x - xCheck, worldObjCenter.y);
		Vector2 end = new Vector2(worldObjCenter.x + xCheck, worldObjCenter.y);
		return hasTileBetween(start, end) || testGroundCollider(start + new Vector2(0f, -HeightCheck), end + new Vector2(-0f, HeightCheck));
	}

	/// <summary>
	/// side is multiplied into x offsets, so +1 probes past the right edge and −1 past the left.
	/// The vertical probe line is inset 0.01 from the top and bottom, and the physics fallback
	/// covers a rectangle ±WidthCheck around it.
	/// </summary>
	public static bool isTouchingWall(BoxCollider2D boxCollider, float side) {
		Vector2 worldSize = boxCollider.transform.TransformVector(boxCollider.size);
		Vector2 worldObjCenter = boxCollider.transform.TransformPoint(boxCollider.offset);
		worldObjCenter.x += worldSize.x * 0.5f * side;
		float yCheck = (worldSize.y * 0.5f) - 0.01f;
		worldObjCenter.x += WidthCheck * side;
		
		Vector2 start = new Vector2(worldObjCenter.x, worldObjCenter.y + yCheck);
		Vector2 end = new Vector2(worldObjCenter.x, worldObjCenter.y - yCheck);
		return hasTileBetween(start, end) || testGroundCollider(end + new Vector2(-WidthCheck, 0f), start + new Vector2(WidthCheck, 0f));
	}

	/// <summary>
	/// Samples points from start to end along whichever axis has the larger difference; ties,
	/// including zero length, use the y axis. Points are spaced one tile apart, using the tile size
	/// of the map found at start, or else at end. Returns null when neither end lies on a tile map.
	/// </summary>
	public static Vector2[] getCoordsBetween(Vector2 start, Vector2 end) {
		var diff = end - start;
		if(Mathf.Abs(diff.x) > Mathf.Abs(diff.y)) {
			 diff.x = (diff.x > 0f) ? 1f : -1f;
			 diff.y = 0f;
		} else {
			diff.x = 0f;
			diff.y = (diff.y > 0) ? 1f : -1f;
		}
		int i, j;
		TileMapManager tmm = TileMapManager.getInstance();
		tk2dTileMap tileMap = tmm.getTileMapAt(start, out i, out j);
		if(tileMap == null) tileMap = tmm.getTileMapAt(end, out i, out j);
		if(tileMap == null) return null;
		int extraSpaces = 0;
		if(!Utils.approximately(diff.x, 0f)) {
			diff.x = diff.x * tileMap.data.tileSize.x;
			extraSpaces = Mathf.FloorToInt(Mathf.Abs((end.x - start.x) / diff.x));
		} else if(!Utils.approximately(diff.y, 0f)) {
			diff.y = diff.y * tileMap.data.tileSize.y;
			extraSpaces = Mathf.FloorToInt(Mathf.Abs((end.y - start.y) / diff.y));
		}
		// At least the two endpoints are returned. For example, start.x = 0, end.x = 1 and a tile
		// width of 0.25 give extraSpaces = 4 and five points at 0, 0.25, 0.5, 0.75 and 1.
		int numCoords = Mathf.Max(2, extraSpaces + 1);
		var coords = new Vector2[numCoords];
		coords[0] = start;
		coords[numCoords-1] = end;
		var current = start + diff;
		for(int idx = 1; idx < extraSpaces; ) {
			coords[idx] = current;
			++idx;
			current += diff;
		}

		return coords;
	}

	/// <summary>
	/// True as soon as any sampled point lies on a set tile of its tile map's ground layer. It is
	/// false when the line is off every tile map.
	/// </summary>
	public static bool hasTileBetween(Vector2 start, Vector2 end) {
		var coords = Utils.getCoordsBetween(start,end);
		if(coords == null) return false;
		TileMapManager tmm = TileMapManager.getInstance();
		foreach(var c in coords) {
			int x, y;
			tk2dTileMap tileMap = tmm.getTileMapAt(c, out x, out y);
			if(tileMap != null) {
				bool PlayerOnTile = tileMap.GetTile(x, y, tmm.getGroundLayerForTileMap(tileMap)) >= 0;
				if(PlayerOnTile) return true;
			}
		}
		return false;
	}

	/// <summary>
	/// min and max are opposite corners of the overlap rectangle. Any ground-layer collider whose
	/// exact type is not EdgeCollider2D counts as ground.
	/// </summary>
	public static bool testGroundCollider(Vector2 min, Vector2 max) {
		var colliders = Physics2D.OverlapAreaAll(min, max, 1 << GroundLayer);
		foreach(var c in colliders) {
			if(c.GetType() == typeof(EdgeCollider2D)) continue;
			return true;
		}
		return false;
	}

	/// <summary>
	/// Probes a single point 0.01 beyond the chosen side and HeightCheck below the bottom, which is
	/// the spot just past the edge that the box would step onto. The physics fallback uses a
	/// 0.1-wide area around that point.
	/// </summary>
	public static bool hasGround(BoxCollider2D boxCollider, float side) {
		Vector2 worldSize = boxCollider.transform.TransformVector(boxCollider.size);
		Vector2 worldObjCenter = boxCollider.transform.TransformPoint(boxCollider.offset);
		worldObjCenter.x += side * (worldSize.x * 0.5f + 0.01f);
		worldObjCenter.y -= worldSize.y * 0.5f;
		worldObjCenter.y -= HeightCheck;
		int x, y;
		TileMapManager tmm = TileMapManager.getInstance();
		tk2dTileMap tileMap = tmm.getTileMapAt(worldObjCenter, out x, out y);
		if(tileMap != null && tileMap.GetTile(x, y, tmm.getGroundLayerForTileMap(tileMap)) >= 0) return true;
		return Utils.testGroundCollider(worldObjCenter + new Vector2(-0.05f, -HeightCheck), worldObjCenter + new Vector2(0.05f, HeightCheck));
	}

	/// <summary>
	/// Returns the world-space extent of a box, circle or polygon collider, and Vector2.zero for
	/// any other type. Types are matched exactly, so subclasses fall through to zero.
	/// TransformVector also applies rotation and negative scale, so components can come out
	/// negative.
	/// </summary>
	public static Vector2 getColliderSize(Collider2D collider2D) {
		if(collider2D.GetType() == typeof(BoxCollider2D)) {
			return collider2D.transform.TransformVector(((BoxCollider2D)collider2D).size);
		} else if(collider2D.GetType() == typeof(CircleCollider2D)) {
			var diameter = ((CircleCollider2D)collider2D).radius * 2f;
			return collider2D.transform.TransformVector(new Vector2(diameter, diameter));
		} else if(collider2D.GetType() == typeof(PolygonCollider2D)) {
			// The polygon must have at least one point, since points[0] seeds both the minimum and
			// the maximum.
			var points = ((PolygonCollider2D) collider2D).points;
			Vector2 max = points[0];
			Vector2 min = points[0];
			for(int i = points.Length - 1; i > 0; --i) {
				max.x = Mathf.Max(max.x, points[i].x);
				max.y = Mathf.Max(max.y, points[i].y);
				min.x = Mathf.Min(min.x, points[i].x);
				min.y = Mathf.Min(min.y, points[i].y);
			}
			return collider2D.transform.TransformVector(new Vector2(Mathf.Abs(max.x - min.x), Mathf.Abs(max.y - min.y)));
		}
		return Vector2.zero;
	}

	/// <summary>
	/// Dispatches on exact collider types. Box–box and box–circle are handled, and a non-box first
	/// argument with a box second is swapped and retried. Every other pairing, including
	/// circle–circle, returns false.
	/// </summary>
	public static bool intersects(Collider2D c1, Collider2D c2) {
		if(c1 == null || c2 == null) return false;
		if(c1.GetType() == typeof(BoxCollider2D)) {
			var box1 = (BoxCollider2D)c1;
			if(c2.GetType() == typeof(BoxCollider2D)) {
				return intersects(box1, (BoxCollider2D)c2);
			} else if(c2.GetType() == typeof(CircleCollider2D)) {
				return intersects(box1, (CircleCollider2D)c2);
			}
		} else if(c2.GetType() == typeof(BoxCollider2D)) {
			return intersects(c2, c1);
		}
		return false;
	}
	/// <summary>
	/// Fills the array in place with the box's world corners in the order bottom-left,
	/// bottom-right, top-right, top-left; the array needs room for four entries.
	/// </summary>
	private static void getPoints(BoxCollider2D collider, ref Vector2[] points) {
		var halfSize = collider.size * 0.5f;
		var offSet = collider.offset;
		points[0] = new Vector2(offSet.x - halfSize.x, offSet.y - halfSize.y);
		points[1] = new Vector2(offSet.x + halfSize.x, offSet.y - halfSize.y);
		points[2] = new Vector2(offSet.x + halfSize.x, offSet.y + halfSize.y);
		points[3] = new Vector2(offSet.x - halfSize.x, offSet.y + halfSize.y);
		for(int i = 0; i < 4; ++i) {
			points[i] = collider.transform.TransformPoint(points[i]);
		}
	}

	/// <summary>
	/// Builds the world axis-aligned rectangle around aabb and reports whether any of the points
	/// falls inside it, edges included.
	/// </summary>
	private static bool checkAABBPoints(Vector2[] aabb, Vector2[] points) {
		Vector2 min = new Vector2(float.MaxValue, float.MaxValue);
		Vector2 max = new Vector2(float.MinValue, float.MinValue);
		foreach(var p in aabb) {
			min.x = Mathf.Min(min.x, p.x);
			min.y = Mathf.Min(min.y, p.y);
			max.x = Mathf.Max(max.x, p.x);
			max.y = Mathf.Max(max.y, p.y);
		}
		foreach(var p in points) {
			if(p.x >= min.x && p.x <= max.x && p.y >= min.y && p.y <= max.y) return true;
		}
		return false;
	}

	/// <summary>
	/// Moves each world point into the collider's local space, where the box is an unrotated
	/// rectangle between offset − halfSize and offset + halfSize. This makes the containment test
	/// correct for a rotated box.
	/// </summary>
	private static bool checkPoints(BoxCollider2D collider, Vector2[] points) {
		var halfSize = collider.size * 0.5f;
		var upperLeft = -halfSize + collider.offset;
		var lowerRight = halfSize + collider.offset;
		foreach(var p in points) {
			var pos = collider.transform.InverseTransformPoint(p);
			if(pos.x >= upperLeft.x && pos.x <= lowerRight.x && pos.y >= upperLeft.y && pos.y <= lowerRight.y) return true;
		}
		return false;
	}

	/// <summary>
	/// Runs the cheap world-AABB rejection first. Only if that passes, and at least one box is
	/// rotated about z, does it fall back to corner-containment checks in each direction.
	/// </summary>
	public static bool intersects(BoxCollider2D c1, BoxCollider2D c2) {
		if(!intersectsAABB(c1, c2)) return false;
		bool catch1 = Utils.approximately(c1.transform.eulerAngles.z, 0f);
		bool catch2 = Utils.approximately(c2.transform.eulerAngles.z, 0f);
		if(catch1 && catch2) return true;//We only caught if they're both non-rotated. If they're both rotated then the bounds will never match up well.
		Vector2[] original = new Vector2[4];
		Vector2[] other = new Vector2[4];
		getPoints(c1, ref original);
		getPoints(c2, ref other);
		if(catch1) { //if c1 is non rotated check inverse for qually transformed rotated colliders
			// c1 is unrotated, so its corners already form a world AABB that can be tested
			// directly against c2's corners. c1's corners are then tested in c2's local frame.
			return checkAABBPoints(original, other) || checkPoints(c2, original);
		}
		if(catch2) { //if c2 is non rotated check inverse for qually transformed rotated colliders
			return checkAABBPoints(other, original) || checkPoints(c1, other);
		}
		return checkPoints(c1, other) || checkPoints(c2, original);
	}

	//Standard Axis Aligned Bounding Box test
	public static bool intersectsAABB(BoxCollider2D c1, BoxCollider2D c2) {
		Vector2[] original = new Vector2[4];
		Vector2[] other = new Vector2[4];
		getPoints(c1, ref original);
		getPoints(c2, ref other);
		Vector2 min1 = new Vector2(float.MaxValue, float.MaxValue);
		Vector2 max1 = new Vector2(float.MinValue, float.MinValue);
		Vector2 min2 = new Vector2(float.MaxValue, float.MaxValue);
		Vector2 max2 = new Vector2(float.MinValue, float.MinValue);
		foreach(var o in original) {
			min1.x = Mathf.Min(min1.x, o.x);
			min1.y = Mathf.Min(min1.y, o.y);
			max1.x = Mathf.Max(max1.x, o.x);
			max1.y = Mathf.Max(max1.y, o.y);
		}
		foreach(var o in other) {
			min2.x = Mathf.Min(min2.x, o.x);
			min2.y = Mathf.Min(min2.y, o.y);
			max2.x = Mathf.Max(max2.x, o.x);
			max2.y = Mathf.Max(max2.y, o.y);
		}
		return min1.x <= max2.x && max1.x >= min2.x && min1.y <= max2.y && max1.y >= min2.y;
	}

	/// <summary>
	/// Works in world axes from the box's transformed center and half size. Taking absolute offsets
	/// folds the circle center into one quadrant.
	/// </summary>
	public static bool intersects(BoxCollider2D box, CircleCollider2D circle) {
		var circlePoint = circle.transform.TransformPoint(circle.offset);
		var boxPoint = box.transform.TransformPoint(box.offset);
		var boxHalfSize = (Vector2)(box.transform.TransformVector(box.size) * 0.5f);
		var distance = new Vector2(Mathf.Abs(circlePoint.x - boxPoint.x), Mathf.Abs(circlePoint.y - boxPoint.y)); //we want to use absolute to get coordinates in the bottom right quadrant relative to box
		float radius = circle.transform.TransformVector(new Vector2(circle.radius, 0f)).magnitude;
		if(distance.x > boxHalfSize.x + radius || distance.y > boxHalfSize.y + radius) return false;
		// If the circle center lies within the box's extent on either axis, the earlier bound test
		// already proves overlap. Otherwise only the nearest corner can touch. For half size (1,
		// 1), radius 0.5 and distance (1.3, 1.3), the corner offset (0.3, 0.3) gives 0.18 ≤ 0.25,
		// so the shapes overlap.
		if(distance.x <= boxHalfSize.x || distance.y <= boxHalfSize.y) return true;
		var newDist = distance - boxHalfSize;
		return newDist.x * newDist.x + newDist.y * newDist.y <= radius * radius;
	}

	/// <summary>
	/// Picks a local point and returns it in world space. For a circle, the distance from the
	/// center is uniform in [0, radius], so points cluster toward the center. For any other
	/// collider type, the local origin, which is the transform's position, is returned.
	/// </summary>
	public static Vector3 getRandomPointOnCollider(Collider2D collider) {
		Vector2 vec2 = Vector2.zero;
		if(collider.GetType() == typeof(BoxCollider2D)) {
			var box = (BoxCollider2D)collider;
			vec2.x = UnityEngine.Random.Range(box.offset.x - box.size.x * 0.5f, box.offset.x + box.size.x * 0.5f);
			vec2.y = UnityEngine.Random.Range(box.offset.y - box.size.y * 0.5f, box.offset.y + box.size.y * 0.5f);
		} else if(collider.GetType() == typeof(CircleCollider2D)) {
			var circle = (CircleCollider2D)collider;
			var r = UnityEngine.Random.Range(0, Mathf.PI*2f);
			vec2.x = Mathf.Cos(r);
			vec2.y = Mathf.Sin(r);
			vec2 = circle.offset + vec2 * UnityEngine.Random.Range(0f, circle.radius);
		}
		return collider.transform.TransformPoint(vec2);
	}

	public static float getMinimumDistanceSqr(Vector2 v, Vector2 w, Vector2 p) {
		// Return minimum distance between line segment vw and point p
		float l2 = (v-w).sqrMagnitude;  // i.e. |w-v|^2 -  avoid a sqrt
		// An exact zero check; a degenerate segment reduces to point-to-point distance.
		if (l2 == 0.0) return (p - v).sqrMagnitude;   // v == w case		
		float t = Vector2.Dot(p - v, w - v) / l2;
		// Consider the line extending the segment, parameterized as v + t (w - v).
		// We find projection of point p onto the line. 
		// It falls where t = [(p-v) . (w-v)] / |w-v|^2
		if(t < 0f) return (p - v).sqrMagnitude;       // Beyond the 'v' end of the segment
		if(t > 1f) return (p - w).sqrMagnitude;  // Beyond the 'w' end of the segment
		Vector2 projection = v + t * (w - v);  // Projection falls on the segment
		return (p - projection).sqrMagnitude;
	}

	/// <summary>
	/// Twice the signed area of triangle l1, l2, p. It is positive when p lies to the left of the
	/// direction l1→l2. For example, l1 = (0, 0), l2 = (1, 0) and p = (0, 1) give 1.
	/// </summary>
	public static float getLineSide(Vector2 l1, Vector2 l2, Vector2 p) {
		return (l2.x - l1.x)*(p.y - l1.y) - (l2.y - l1.y)*(p.x - l1.x);
	}

	public static bool isLeftOrAbove(Vector2 a, Vector2 b, Vector2 c) {
	    return getLineSide(a,b,c) > 0;
	}

	/// <summary>
	/// Returns the angle from v1 to v2 measured clockwise, in [0, 360). For example, v1 = (1, 0)
	/// and v2 = (0, 1) give a cross z of 1, so 90 becomes 270.
	/// </summary>
	public static float getAngleBetween(Vector2 v1, Vector2 v2) {
		float angle = Vector2.Angle(v1, v2);
		if(Vector3.Cross(v1, v2).z > 0) angle = 360 - angle;
		return angle;
	}

	/// <summary>
	/// Turns each literal two-character backslash-n sequence into a real newline character.
	/// </summary>
	public static string EscapeString(string str) {
		return str.Replace("\\n", "\n");
	}

	public static string AddDividers(string str) {
		return AddDividers(str, 3, ",");
	}

	/// <summary>
	/// Inserts divider before every third character counted from the right. For example, "1234567"
	/// gets a divider at index 4 and then at index 1, giving "1,234,567". The loop stops before
	/// index 0, so no leading divider is added.
	/// </summary>
	public static string AddDividers(string str, int count, string divider) {
		string returnStr = str;
        for(var i = returnStr.Length - 3; i > 0; i -= 3) {
            returnStr = returnStr.Insert(i, divider);
        }
		return returnStr;
	}

    /// <summary>
    /// Moves value toward target by at most amount without overshooting. For example, 0.2 toward 1
    /// by 0.5 gives 0.7, and the next step gives 1.
    /// </summary>
    public static float advanceValue(float value, float target, float amount) {
        if(value < target) return Mathf.Min(target, value + amount);
        else return Mathf.Max(target, value - amount);
    }

    public static Vector2 advanceVector(Vector2 v, Vector2 target, float amount) {
        return new Vector2(advanceValue(v.x, target.x, amount), advanceValue(v.y, target.y, amount));
    }

    /// <summary>
    /// Each channel, alpha included, steps independently, so channels can reach the target on
    /// different calls.
    /// </summary>
    public static Color advanceColor(Color color, Color target, float amount) {
        return new Color(advanceValue(color.r, target.r, amount), advanceValue(color.g, target.g, amount), advanceValue(color.b, target.b, amount), advanceValue(color.a, target.a, amount));
    }

    public static bool areSimilarColors(Color c1, Color c2) {
    	return Mathf.Abs(c1.r - c2.r) <= 0.001f && Mathf.Abs(c1.g - c2.g) <= 0.001f && Mathf.Abs(c1.b - c2.b) <= 0.001f && Mathf.Abs(c1.a - c2.a) <= 0.001f;
    }

    /// <summary>
    /// Segment-versus-segment test. It checks that both parametric positions s and t lie in [0, 1]
    /// by comparing numerators with the shared denominator d, using d's sign instead of dividing.
    /// Parallel and collinear segments return false.
    /// </summary>
    public static bool checkLineIntersection(Vector2 l1v1, Vector2 l1v2, Vector2 l2v1, Vector2 l2v2) {
        float s1_x, s1_y, s2_x, s2_y;
        s1_x = l1v2.x - l1v1.x;     s1_y = l1v2.y - l1v1.y;
        s2_x = l2v2.x - l2v1.x;     s2_y = l2v2.y - l2v1.y;

        float d = -s2_x * s1_y + s1_x * s2_y;
        if(d == 0f) return false; //Lines are parallel
        bool sign = d > 0f;

        float s_numer, t_numer;
        s_numer = -s1_y * (l1v1.x - l2v1.x) + s1_x * (l1v1.y - l2v1.y);
        if(s_numer < 0f == sign) return false; //No collision
        t_numer = s2_x * (l1v1.y - l2v1.y) - s2_y * (l1v1.x - l2v1.x);
        if(t_numer < 0f == sign) return false; //No collision

        if(s_numer > d == sign || t_numer > d == sign) return false; //No collision
        return true; // Collision detected
    }

    /// <summary>
    /// Intersects the two infinite lines through the given points, written as Ax + By = C and
    /// solved by Cramer's rule. The point may lie outside both segments. Near-parallel lines throw
    /// instead of returning a point.
    /// </summary>
    public static Vector2 getLineIntersectionPoint(Vector2 ps1, Vector2 pe1, Vector2 ps2, Vector2 pe2) {
        // Get A,B,C of first line - points : ps1 to pe1
        float A1 = pe1.y-ps1.y;
        float B1 = ps1.x-pe1.x;
        float C1 = A1*ps1.x+B1*ps1.y;

        // Get A,B,C of second line - points : ps2 to pe2
        float A2 = pe2.y-ps2.y;
        float B2 = ps2.x-pe2.x;
        float C2 = A2*ps2.x+B2*ps2.y;

        // Get delta and check if the lines are parallel
        float delta = A1*B2 - A2*B1;
        if(approximately(delta, 0f, Epsilon)) throw new System.Exception("Lines are parallel");

        // now return the Vector2 intersection point
        return new Vector2(
            (B2*C1 - B1*C2)/delta,
            (A1*C2 - A2*C1)/delta
        );
    }

	/// <summary>
	/// Appends descendants depth-first, each parent before its subtree, visiting children from last
	/// index to first. The list is not cleared first.
	/// </summary>
	public static void getAllChildren(Transform parent, ref List<Transform> childrenList) {
		for(var i = parent.childCount-1; i >= 0; --i) {
			var child = parent.GetChild(i);
			childrenList.Add(child);
			getAllChildren(child, ref childrenList);
		}
	}

	public static void setAllLayers(GameObject obj, int layer) {
		obj.layer = layer;
		for(int i = obj.transform.childCount - 1; i >= 0; --i) {
			setAllLayers(obj.transform.GetChild(i).gameObject, layer);
		}
	}

	/// <summary>
	/// Formats "^C" followed by RRGGBBAA hex, with each channel scaled to 255 and floored. For
	/// example, (1, 0.5, 0, 1) gives "^CFF7F00FF".
	/// </summary>
	public static string convertToTextColor(Color color) {
		return "^C" + Mathf.FloorToInt(color.r*255f).ToString("X2") + Mathf.FloorToInt(color.g*255f).ToString("X2") 
			+ Mathf.FloorToInt(color.b*255f).ToString("X2") + Mathf.FloorToInt(color.a*255f).ToString("X2");
	}

	/// <summary>
	/// Passing null makes getCameraScale skip the layer lookup and use Camera.main, or 1 when there
	/// is no main camera.
	/// </summary>
	public static float getDefaultCameraScale() {
		var cam = tk2dCamera.CameraForLayer(LayerMask.NameToLayer("Default"));
		if(cam != null) return getCameraScale(cam);

		return getCameraScale((GameObject)null);
	}

	public static float getCameraScale(GameObject obj) {
		float camScale = 1f; //Default Scale is 1
		var cam = obj == null ? null : tk2dCamera.CameraForLayer(obj.layer);
		if(cam != null) {
			camScale = getCameraScale(cam);
		} else if(Camera.main) {
			if(Camera.main.orthographic) camScale = Camera.main.orthographicSize;
			else {
				// The camera's negated z is used as its distance to the z = 0 plane.
				float distance = -Camera.main.transform.position.z;
				camScale = tk2dPixelPerfectHelper.CalculateScaleForPerspectiveCamera(Camera.main.fieldOfView, distance);
			}
		}
		return camScale;
	}

	public static float getCameraScale(tk2dCamera cam) {
		var distance = -cam.transform.position.z;
		return cam.GetSizeAtDistance(distance);
	}

	/// <summary>
	/// Uses only x and y. p counts as on segment l1–l2 when it is collinear within a cross-product
	/// tolerance of 0.0001 and its projection falls within the segment, endpoints included.
	/// </summary>
	public static bool isBetween(Vector3 l1, Vector3 l2, Vector3 p) {
		var epsilon = 0.0001f;
		var crossproduct = (p.y - l1.y) * (l2.x - l1.x) - (p.x - l1.x) * (l2.y - l1.y);
		if(Mathf.Abs(crossproduct) > epsilon) return false;

		var dotproduct = (p.x - l1.x) * (l2.x - l1.x) + (p.y - l1.y)*(l2.y - l1.y);
		if(dotproduct < 0f) return false;

		var squaredlengthba = (l2.x - l1.x) * (l2.x - l1.x)  + (l2.y - l1.y)*(l2.y - l1.y);
		if(dotproduct > squaredlengthba) return false;

		return true;
	}

	/// <summary>
	/// Only cursor visibility changes: hidden when lockMouse is true, shown otherwise.
	/// </summary>
	public static void setMouseLock(bool lockMouse) {
		Cursor.visible = !lockMouse;
	}

	/// <summary>
	/// Projects p onto the infinite line through l1 and l2. It requires l1 ≠ l2; otherwise len2 is
	/// zero and the components become non-finite.
	/// </summary>
	public static Vector2 getProjectedPointOnLine(Vector2 l1, Vector2 l2, Vector2 p) {
		//get dot product of e1, e2
		var e1 = l2 - l1;
		var e2 = p - l1;
		var dot = Vector2.Dot(e1, e2);
		var len2 = e1.x * e1.x + e1.y * e1.y;
		return new Vector2(l1.x + (dot * e1.x) / len2, l1.y + (dot * e1.y) / len2);
	}

	public static bool approximately(float a, float b, float epsilon = 0.00001f) {
		return Mathf.Abs(a-b) <= epsilon;
	}

	//incoming dir, surface normal
	public static Vector2 reflect(Vector2 dir, Vector2 normal) {
		return dir - 2f * Vector2.Dot(dir, normal) * normal;
	}

	/// <summary>
	/// Returns the first input point followed by slices + 1 samples per segment; inputs with fewer
	/// than two points return an empty array. Open curves clamp the neighbor indices at the ends.
	/// Looping curves wrap the indices and stop once a sample lands approximately on the first
	/// point.
	/// </summary>
	public static Vector2[] makeCatmullRomCurve(Vector2[] arrayToCurve, int slices, bool loop, float tension = 0.2f) {
		var curvedPoints = new List<Vector2>();
		if (arrayToCurve.Length >= 2) {
			curvedPoints.Add (arrayToCurve [0]);
			int pointsLength = arrayToCurve.Length - 1;
			bool arrived = false;
			for (int i = 0; !arrived && (loop || i < pointsLength); i++) {
				// In loop mode, i wraps back to 0 after the closing segment from the last point to
				// the first.
				if (loop && i > pointsLength)
					i = 0;
				int p0 = i == 0 ? (loop ? pointsLength : i) : i - 1;
				int p1 = i;
				int p2 = i == pointsLength ? (loop ? 0 : i) : i + 1;
				int p3 = p2 == pointsLength ? (loop ? 0 : p2) : p2 + 1;
				int max = slices + 1;
				for (int j = 1; !arrived && j <= max; j++) {
					Vector2 newPos = EaseUtils.catmullRom (arrayToCurve [p0], arrayToCurve [p1], arrayToCurve [p2], arrayToCurve [p3], j, max, tension);
					if (curvedPoints.Count > 1) {
						if (Mathf.Approximately (curvedPoints [0].x, newPos.x)) {
							if (Mathf.Approximately (curvedPoints [0].y, newPos.y)) {
								arrived = true;
								continue;
							}
						}
					}
					curvedPoints.Add (newPos);
				}
			}
		}
		return curvedPoints.ToArray ();
	}

    /// <summary>
    /// Counter-clockwise rotation by angle in degrees. For example, (1, 0) rotated by 90 gives
    /// about (0, 1).
    /// </summary>
    public static Vector2 rotateVector(Vector2 vec, float angle) {
    	var rad = angle * Mathf.Deg2Rad;
    	var cos = Mathf.Cos(rad);
    	var sin = Mathf.Sin(rad);

    	return new Vector2((vec.x * cos) - (vec.y * sin), (vec.x * sin) + (vec.y * cos));
    }

    /// <summary>
    /// Takes the bone's skeleton-space position into world space through obj's transform, aims at
    /// target, and brings the direction back into obj's local frame for atan2. When the object is
    /// mirrored by a negative x scale, the angle is mirrored too, so a local direction of (1, 0)
    /// yields 180 instead of 0.
    /// </summary>
    public static float getAngleForTarget(GameObject obj, Spine.Bone bone, Vector3 target) {
		var pos = new Vector3(bone.worldX, bone.WorldY, 0f);
		pos = obj.transform.TransformPoint(pos);
		var dir = (Vector2)(target - pos);
		dir.Normalize();
		dir = obj.transform.InverseTransformDirection(dir);
		var angle = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg;
		if(obj.transform.localScale.x < 0f) {
			angle = 180f - angle;
		}
		return angle;
	}
}
