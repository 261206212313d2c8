/*
 * Holds a path of 2D points edited on a component and maps them to world positions. Points may be
 * local to the transform or to the position captured at first initialization, may be shifted so
 * the first point lands on the object's position, and get a random offset within a configured
 * range on every lookup. The path can be sampled by index or by fraction of its length, or
 * searched for the point nearest a position. Lookups call init first, so they work even before
 * Awake.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Selbevio.Core;

[Serializable]
public class PathPoint
{
    public Vector2 pos;

    public PathPoint()
    { }
}

public class Pathway : MonoBehaviour
{
    [SerializeField]
    public List<PathPoint> _points = new List<PathPoint>();

    [HideInInspector, SerializeField]
    public bool _localPoints = true;

    public bool _useFixedLocalCenter;

    public bool _addPositionOffset;

    public bool _loop = true;

    public Vector2 _pointMinVariation = Vector2.zero;
    public Vector2 _pointMaxVariation = Vector2.zero;

    private Vector2 mFixedCenter;
    private Vector2 mPositionOffset;

    private bool mInitialized;

    private float mTotalLength;

    private void Awake()
    {
        init();
    }

    private void init()
    {
        if (mInitialized)
        {
            return;
        }

        // The centre and offset are captured only once; moving the object later changes
        // TransformPoint results but not these values.
        mFixedCenter = transform.position;

        if (_points != null && _points.Count > 0)
        {
            Vector2 point = _points[0].pos;
            if (_localPoints)
            {
                point = transform.TransformPoint(point);
            }
            // This offset moves point 0 onto the object's position: point 0 at world (3,1) with
            // the object at (5,1) gives (2,0).
            mPositionOffset = (Vector2)transform.position - point;
        }
        else
        {
            mPositionOffset = Vector2.zero;
        }

        getTotalLength(); //Calculate total length of path

        mInitialized = true;
    }

    public int getPointsCount()
    {
        return _points.Count;
    }

    public Vector2 getWorldPoint(int index)
    {
        init();

        return transformPos(_points[index].pos);
    }

    private Vector2 transformPos(Vector2 pos)
    {
        if (_localPoints)
        {
            pos = _useFixedLocalCenter ? mFixedCenter + pos : (Vector2)transform.TransformPoint(pos);
        }
        if (_addPositionOffset)
        {
            pos += mPositionOffset;
        }

        // The variation is drawn anew on each call, so the same index can give different positions
        // unless min and max are equal.
        pos += new Vector2(UnityEngine.Random.Range(_pointMinVariation.x, _pointMaxVariation.x),
                           UnityEngine.Random.Range(_pointMinVariation.y, _pointMaxVariation.y));

        return pos;
    }

    private Vector2 inverseTransformPos(Vector2 pos)
    {
        // Undoes transformPos in reverse order; the random variation is not removed.
        if (_addPositionOffset)
        {
            pos -= mPositionOffset;
        }
        if (_localPoints)
        {
            pos = _useFixedLocalCenter ? pos - mFixedCenter : (Vector2)transform.InverseTransformPoint(pos);
        }

        return pos;
    }

    public float getTotalLength()
    {
        // The sum is computed only before init sets the flag, and later calls return the cached
        // value. Lengths are measured in point space, before any transform.
        if (!mInitialized)
        {
            mTotalLength = 0;
            for (int i = _points.Count - 1; i > 0; i--)
            {
                mTotalLength += (_points[i].pos - _points[i - 1].pos).magnitude;
            }
        }

        return mTotalLength;
    }

    public Vector2 getWorldPointAt(float pathPercentage) //Path percentage from 0 to 1
    {
        init();

        // The fraction is wrapped at 1.01 and then clamped, so 1.0 stays at the end, 1.5 becomes
        // about 0.49, and negative values become 0.
        float targetLength = getTotalLength() * Mathf.Clamp01(pathPercentage % 1.01f);

        for (int i = _points.Count, length = 1; length < i; length++)
        {
            float segmentLength = (_points[length].pos - _points[length - 1].pos).magnitude;

            // Walks the segments, subtracting their lengths until the remainder falls inside one,
            // then interpolates; with segments of 2 and 3 and a target of 3.5, the result lies
            // 1.5/3 along the second segment.
            if (targetLength > segmentLength)
            {
                targetLength -= segmentLength;
            }
            else
            {
                if (Utils.approximately(targetLength, segmentLength, 1e-05f))
                {
                    return transformPos(_points[length].pos);
                }
                return transformPos(_points[length - 1].pos + (_points[length].pos - _points[length - 1].pos) * (targetLength / segmentLength));
            }
        }
        
        // Reached when the path has fewer than two points or the target overruns the summed
        // lengths.
        return transformPos(_points[0].pos);
    }

    public int getClosestPointIndex(Vector3 position)
    {
        Vector2 pos = inverseTransformPos(position);
        int index = 0;
        // Requires at least one point. Distances are compared in point space, and a tie with point
        // 0 keeps index 0.
        float closestDist = (pos - _points[0].pos).sqrMagnitude;

        for (int i = _points.Count - 1; i > 0; i--)
        {
            float dist = (pos - _points[i].pos).sqrMagnitude;
            if (dist < closestDist)
            {
                closestDist = dist;
                index = i;
            }
        }

        return index;
    }
}
