/*
 * Casts a row of parallel rays from a vertical segment centred on this object, along its local x
 * axis, against the ground layer. It stores the hit points and sizes the attached BeamLine to the
 * farthest hit. Each pass also projects every non-trigger ground collider, nearest first, into a
 * ShapeProjection and keeps one cloned MeshMask per projected shape. updateBeam is the entry
 * point, and getHitPoints reads the latest results. Awake must run before updateBeam, because it
 * allocates the mask list and hit array and sets the stencil value on both materials.
 */
using System.Collections.Generic;
using UnityEngine;

public class Beam : MonoBehaviour {

    public float PointsPerUnit;
    public float MaxDistance;
    public float DistanceOffset = 0.1f;
    public int RayCount;
    public int _stencilRef = 1;
    public BeamLine _beamLine;
    public MeshMask _meshMask;

    Vector2 mBeamSize = Vector2.zero;
    Vector2[] mHitPoints;
    List<MeshMask> mMasks;

    void Awake()
    {
        _beamLine.PointCount = 0;
        _beamLine.Width = 0;
        mHitPoints = new Vector2[0];
        mMasks = new List<MeshMask>();
        _meshMask.gameObject.SetActive(false);

        // Subtraction binds tighter than the shift, so this is 1 << (_stencilRef - 1): a ref of 1
        // gives bit value 1 and a ref of 3 gives 4.
        int lStencilRef = 1 << _stencilRef - 1;
        _meshMask.GetComponent<MeshRenderer>().material.SetInt("_stencilRef", lStencilRef);
        _beamLine.GetComponent<MeshRenderer>().material.SetInt("_stencilRef", lStencilRef);
    }

    public Vector2 getBeamSize()
    {
        return mBeamSize;
    }

    int compareColliderDistance(Collider2D c1, Collider2D c2)
    {
        // Compares squared distances from each collider's bounds centre to this transform's
        // localPosition, and treats differences within 0.001 as equal.
        float lComparison = (c1.bounds.center - transform.localPosition).sqrMagnitude - (c2.bounds.center - transform.localPosition).sqrMagnitude;
        if (lComparison < -0.001f) return -1;
        else if (lComparison > 0.001f) return 1;
        else return 0;
    }

    void updateMask(ShapeProjection sp)
    {
        int lMaskCount = sp.getShapeCount();
        if (mMasks.Count != lMaskCount)
        {
            // Surplus masks are destroyed from the front of the list until the count matches the
            // shape count; the counter only counts.
            for (int i = mMasks.Count; i > lMaskCount; --i)
            {
                Destroy(mMasks[0].gameObject);
                mMasks.RemoveAt(0);
            }

            for (int i = mMasks.Count; i < lMaskCount; ++i)
            {
                // Clones the template under the same parent and activates the clone, since Awake
                // left the template inactive.
                GameObject lAddedMask = (GameObject)GameObject.Instantiate(_meshMask.gameObject);
                lAddedMask.transform.parent = _meshMask.transform.parent;
                lAddedMask.SetActive(true);
                mMasks.Add(lAddedMask.GetComponent<MeshMask>());
            }
        }

        // Each mask's local transform is reset to identity before it receives the points of the
        // shape at the same index.
        for (int i = 0; i < lMaskCount; ++i)
        {
            mMasks[i].gameObject.transform.localPosition = Vector3.zero;
            mMasks[i].gameObject.transform.localRotation = Quaternion.identity;
            mMasks[i].gameObject.transform.localScale = Vector3.one;
            mMasks[i].setPoints(sp.getShape(i).ToArray());
        }
    }

    float calculateBeamLength()
    {
        Vector2 lNormal = transform.TransformDirection(new Vector3(1, 0, 0));
        float lHeight = _beamLine._height;

        // The two endpoints lie half the beam line's height below and above the position, so the
        // segment is as long as the line is tall.
        Vector2 lStart = transform.TransformPoint(transform.localPosition.x, transform.localPosition.y - lHeight * 0.5f, 0);
        Vector2 lEnd = transform.TransformPoint(transform.localPosition.x, transform.localPosition.y + lHeight * 0.5f, 0);

        ShapeProjection lProjection = new ShapeProjection(lStart, lEnd, lNormal, MaxDistance);

        // Every Collider2D in the scene is gathered and sorted on each call; the loop below
        // filters out triggers and non-ground objects.
        Collider2D[] lColliders = (Collider2D[])GameObject.FindObjectsOfType(typeof(Collider2D));
        System.Array.Sort(lColliders, (Collider2D c1, Collider2D c2) => { return compareColliderDistance(c1, c2); });

        foreach (Collider2D lCollider in lColliders)
        {
            if (lCollider.isTrigger) continue;
            if (lCollider.gameObject.layer != Utils.GroundLayer) continue;

            lProjection.addColliderPoints(lCollider);
        }

        updateMask(lProjection);

        Vector2 lHorizontalVector = lEnd - lStart;
        float lHorLength = lHorizontalVector.magnitude;
        Vector2 lHorNormal = lHorizontalVector / lHorLength;
        // Rays start at offsets i * spacing for i from RayCount - 1 down to 0, so none starts
        // exactly at lEnd: height 2 and RayCount 4 give offsets 1.5, 1, 0.5 and 0. With RayCount 0
        // no ray is cast.
        float lRaySpace = lHorLength / RayCount;

        List<Vector2> lPointList = new List<Vector2>();
        // The list holds both endpoints first, followed by one point per ray in the order the rays
        // are cast.
        lPointList.Add(lStart);
        lPointList.Add(lEnd);

        float lMaxBeamDistance = 0;

        for (int i = RayCount - 1; i >= 0; --i)
        {
            Vector2 lRayStart = lStart + lHorNormal * i * lRaySpace;
            RaycastHit2D lHitInfo = Physics2D.Raycast(lRayStart, lNormal, MaxDistance, 1 << Utils.GroundLayer);
            if (lHitInfo)
            {
                lPointList.Add(lHitInfo.point);
                lMaxBeamDistance = Mathf.Max(lMaxBeamDistance, lHitInfo.distance);
            }
            else
            {
                // A miss places the point at full range and forces the beam length up to
                // MaxDistance.
                lPointList.Add(lRayStart + lNormal * MaxDistance);
                lMaxBeamDistance = MaxDistance;
            }
        }
        mHitPoints = lPointList.ToArray();

        // Pads the farthest hit by 0.5 but never exceeds MaxDistance: a farthest hit of 3.2 with
        // MaxDistance 10 gives 3.7.
        return Mathf.Min(MaxDistance, lMaxBeamDistance + 0.5f);
    }

    public void updateBeam()
    {
        float lBeamLength = calculateBeamLength();
        // The line is rebuilt only when the length changes; 3.7 units at 10 PointsPerUnit gives 37
        // points.
        if (!Utils.approximately(lBeamLength, _beamLine.Width))
        {
            _beamLine.PointCount = Mathf.RoundToInt(lBeamLength * PointsPerUnit);
            _beamLine.Width = lBeamLength;
            _beamLine.recreateLine();
        }
    }

    public Vector2[] getHitPoints()
    {
        return mHitPoints;
    }
}
