/*
 * Caches 2D physics visibility tests between two points, so repeated queries with the same swept
 * shape skip the physics call. A caller gets a CheckVisibility from checkVisibilityCreator, which
 * picks an empty, box or circle variant from the collider's exact type and bakes in its world size
 * and angle. On each isVisible call, the variant first asks the lazily created singleton for a
 * cached answer keyed by shape and point pair. On a miss it runs a Linecast, BoxCast or CircleCast
 * against its layerMask and stores the result. Nothing here removes entries, so the cache lasts as
 * long as the manager object.
 */
using System.Collections.Generic;
using UnityEngine;

public class CheckVisibilityManager : MonoBehaviour
{
    private static CheckVisibilityManager mInstance;

    private enum ColliderType
    {
        None,
        Box,
        Circle
    }

    /// <summary>
    /// Two-level cache: shape key, then endpoint pair, to the stored result. Only init creates it,
    /// so all access goes through getInstance.
    /// </summary>
    private Dictionary<ColliderInfo, Dictionary<Coords, bool>> mCachedChecks;

    /// <summary>
    /// Creates the manager on first use. Unity reports a destroyed component as null here, so once
    /// the host object is gone a new manager with an empty cache is made.
    /// </summary>
    public static CheckVisibilityManager getInstance()
    {
        if ( mInstance == null )
        {
            GameObject checkVisMan = new GameObject("check_visibility_manager");
            mInstance = checkVisMan.AddComponent<CheckVisibilityManager>();
            mInstance.init();
        }

        return mInstance;
    }

    private void init()
    {
        mCachedChecks = new Dictionary<ColliderInfo, Dictionary<Coords, bool>>();
    }

    /// <summary>
    /// On a hit, returns true and sets visible to the stored answer. On a miss at either level,
    /// returns false and sets visible to false, which callers must not treat as a result.
    /// </summary>
    private bool checkVisibility(ColliderType colliderType, float size, float angle, Vector2 pos1, Vector2 pos2, out bool visible )
    {
        ColliderInfo colliderInfo = new ColliderInfo(colliderType, size, angle);
        Dictionary<Coords, bool> coordsDict;
        if ( mCachedChecks.TryGetValue( colliderInfo, out coordsDict ) )
        {
            Coords coords = new Coords( pos1, pos2 );
            if ( coordsDict.TryGetValue( coords, out visible ) )
            {
                return true;
            }
        }

        visible = false;

        return false;
    }

    private void addVisibilityCheck( ColliderType colliderType, float size, float angle, Vector2 pos1, Vector2 pos2, bool visible )
    {
        ColliderInfo colliderInfo = new ColliderInfo(colliderType, size, angle);
        Coords coords = new Coords(pos1, pos2);

        Dictionary<Coords, bool> coordsDict;
        // A shape seen for the first time gets a new inner dictionary. The write-back at the end
        // registers it; for a known shape it just reassigns the same object.
        if ( !mCachedChecks.TryGetValue( colliderInfo, out coordsDict ) )
        {
            coordsDict = new Dictionary<Coords, bool>();
        }

        coordsDict[coords] = visible;

        mCachedChecks[colliderInfo] = coordsDict;
    }

    /// <summary>
    /// Base for the per-shape checkers. checkVisibilityCreator does not set layerMask, so callers
    /// assign it.
    /// </summary>
    public abstract class CheckVisibility
    {
        public int layerMask;
        public abstract bool isVisible( Vector2 pos1, Vector2 pos2 );
    }
    
    /// <summary>
    /// Line test used for null or unsupported colliders. Its cache key is a Box with size and angle
    /// zero.
    /// </summary>
    private class CheckVisiblityEmpty : CheckVisibility 
    {
        public override bool isVisible( Vector2 pos1, Vector2 pos2 )
        {
            CheckVisibilityManager visMan = CheckVisibilityManager.getInstance();

            bool visible;
            if ( !visMan.checkVisibility( ColliderType.Box, 0.0f, 0.0f, pos1, pos2, out visible ) )
            {
                visible = !Physics2D.Linecast(pos1, pos2, layerMask);
                visMan.addVisibilityCheck( ColliderType.Box, 0.0f, 0.0f, pos1, pos2, visible );
            }
            return visible;
        }
    }

    private class CheckVisibilityBox : CheckVisibility
    {
        private Vector2 mSize;
        private float mSizeMagSqr;
        private float mAngle;

        public CheckVisibilityBox( BoxCollider2D collider ) 
        {
            
            // TransformVector applies the transform's scale and rotation to give the size in world
            // units. The z rotation is passed to BoxCast separately.
            mSize = collider.transform.TransformVector(collider.size);
            // The cache key holds this squared length in place of the size vector.
            mSizeMagSqr = mSize.sqrMagnitude;
            mAngle = collider.transform.eulerAngles.z;
        }

        public override bool isVisible(Vector2 pos1, Vector2 pos2)
        {
            CheckVisibilityManager visMan = CheckVisibilityManager.getInstance();

            bool visible;
            if (!visMan.checkVisibility(ColliderType.Box, mSizeMagSqr, mAngle, pos1, pos2, out visible))
            {
                Vector2 distVec = pos2 - pos1;
                float dist = distVec.magnitude;
                // Casts from pos1 toward pos2 over their full distance, and any hit on layerMask
                // means not visible. Example: pos1 (0,0) and pos2 (3,4) give direction (0.6,0.8)
                // and distance 5.
                visible = !Physics2D.BoxCast(pos1, mSize, mAngle, distVec / dist, dist, layerMask);
                visMan.addVisibilityCheck(ColliderType.Box, mSizeMagSqr, mAngle, pos1, pos2, visible);
                
            }
            return visible;
        }
    }

    private class CheckVisibilityCircle : CheckVisibility
    {
        private float mRadius;

        public CheckVisibilityCircle( CircleCollider2D collider ) 
        {
            // The radius is the world length of a local x-axis vector, so the x scale sets it.
            // Example: radius 0.5 with x scale 2 gives 1.
            Vector2 v = collider.transform.TransformVector(new Vector2(collider.radius,0));
            mRadius = v.magnitude;
        }

        public override bool isVisible(Vector2 pos1, Vector2 pos2)
        {
            CheckVisibilityManager visMan = CheckVisibilityManager.getInstance();

            bool visible;
            if ( !visMan.checkVisibility( ColliderType.Circle, mRadius, 0.0f, pos1, pos2, out visible) )
            {
                Vector2 distVec = pos2 - pos1;
                float dist = distVec.magnitude;
                visible = !Physics2D.CircleCast(pos1, mRadius, distVec / dist, dist, layerMask);
                visMan.addVisibilityCheck( ColliderType.Circle, mRadius, 0.0f, pos1, pos2, visible);
            }
            return visible;
        }
        
    }

    /// <summary>
    /// Cache key for the cast shape. Equals needs the exact same type and compares size and angle
    /// through Utils.approximately with tolerance 0.00001.
    /// </summary>
    private class ColliderInfo
    {
        public ColliderType colliderType;
        public float size;
        public float angle;

        public ColliderInfo( ColliderType colliderType, float size, float angle )
        {
            this.colliderType = colliderType;
            this.size = size;
            this.angle = angle;
        }

        public override bool Equals(object obj)
        {
            if ( obj == null || obj.GetType() != this.GetType() )
            {
                return false;
            }
            
            ColliderInfo info = (ColliderInfo)obj;
            return info.colliderType == colliderType && Utils.approximately(info.size, size, 0.00001f) && Utils.approximately(info.angle, angle, 0.00001f);
        }

        public override int GetHashCode()
        {
            return colliderType.GetHashCode() ^ size.GetHashCode() ^ angle.GetHashCode();
        }
    }

    /// <summary>
    /// Cache key for an endpoint pair matched in either order, so a test from A to B answers a
    /// later test from B to A.
    /// </summary>
    private class Coords
    {
        public Vector2 coord1;
        public Vector2 coord2;

        public Coords(Vector2 coord1, Vector2 coord2)
        {
            this.coord1 = coord1;
            this.coord2 = coord2;
        }

        public override bool Equals(object obj)
        {
            if (obj == null || obj.GetType() != this.GetType())
            {
                return false;
            }
    
            Coords info = (Coords)obj;
            return  (   Utils.approximately(info.coord1.x, coord1.x, 0.00001f) && 
                        Utils.approximately(info.coord1.y, coord1.y, 0.00001f) && 
                        Utils.approximately(info.coord2.x, coord2.x, 0.00001f) && 
                        Utils.approximately(info.coord2.y, coord2.y, 0.00001f) ) ||
                    (   Utils.approximately(info.coord1.x, coord2.x, 0.00001f) && 
                        Utils.approximately(info.coord1.y, coord2.y, 0.00001f) && 
                        Utils.approximately(info.coord2.x, coord1.x, 0.00001f) && 
                        Utils.approximately(info.coord2.y, coord1.y, 0.00001f) );
        }

        public override int GetHashCode()
        {
            // XOR ignores order, so swapped pairs hash alike and reach the bucket where Equals
            // matches them.
            return coord1.GetHashCode() ^ coord2.GetHashCode();
        }
    }

    /// <summary>
    /// Box and circle colliders get casts sized from the collider; null or any other collider type
    /// gets the line test.
    /// </summary>
    public static CheckVisibility checkVisibilityCreator( Collider2D collider )
    {
        ColliderType colliderType = getColliderType(collider);
        switch( colliderType )
        {
            case ColliderType.Box:
                {
                    return new CheckVisibilityBox( (BoxCollider2D)collider );
                }
            case ColliderType.Circle:
                {
                    return new CheckVisibilityCircle((CircleCollider2D)collider);
                }
            case ColliderType.None:
                {
                    return new CheckVisiblityEmpty();
                }
        }

        return new CheckVisiblityEmpty();
    }

    private static ColliderType getColliderType( Collider2D collider )
    {
        if ( collider != null )
        {
            // Uses exact type comparison, so a type derived from these colliders falls through to
            // None.
            if (collider.GetType() == typeof(CircleCollider2D))
            {
                return ColliderType.Circle;
            }
            else if (collider.GetType() == typeof(BoxCollider2D))
            {
                return ColliderType.Box;
            }
        }

        return ColliderType.None;
    }
}
