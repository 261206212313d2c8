/*
 * Finds the parts of collider outlines that lie in a region swept from a base segment along a
 * direction for a given distance, and turns each part into a closed point list. addColliderPoints
 * converts a collider's outline to world-space points. addPoints then marks every edge that
 * touches the swept region and whose normal faces against mDirection. Each run of consecutive
 * marked edges becomes one shape: its points are shifted by EdgeOffset, and two extra points
 * pushed out by mDirection * mDistance are added at its ends. Shapes accumulate across calls and
 * are read back with getShapeCount and getShape.
 */
using UnityEngine;
using System.Collections.Generic;

public class ShapeProjection {
    private const float Epsilon = .001f;
    private const float EdgeOffset = 0.3f;

    private List<List<Vector2>> mShapes;
    private Vector2 mBaseStart;
    private Vector2 mBaseEnd;
    private Vector2 mDirection;
    private float mDistance;
    private Matrix4x4 mMatrix;

    public ShapeProjection(Vector2 baseStart, Vector2 baseEnd, Vector2 direction, float distance) {
        mBaseStart = baseStart;
        mBaseEnd = baseEnd;
        mDirection = direction;
        mDistance = distance;
        mShapes = new List<List<Vector2>>();
        // Rotates mDirection onto +y, so the swept region becomes an axis-aligned rectangle in
        // projected space that Rect.Contains can test.
        mMatrix = Matrix4x4.TRS(Vector3.zero, Quaternion.FromToRotation(mDirection, new Vector3(0, 1, 0)), Vector3.one);
    }

    private void addEdges(List <Vector2> shape) {
        // Each end point is copied and pushed mDistance along mDirection. The first copy goes in
        // front and the last goes behind, so the list runs far end, chain, far end.
        shape.Insert(0, shape[0] + mDirection * mDistance);
        shape.Add(shape[shape.Count - 1] + mDirection * mDistance);
    }

    private void addToShape(List<Vector2> shape, int idx, Vector2[] points) {
        Vector2 normal = getNormal(points, idx);

        // The point moves EdgeOffset against its chosen normal.
        shape.Add(points[idx] - normal * EdgeOffset);
    }

    protected Vector2 getNormal(Vector2[] points, int idx) {
        int count = points.Length;
        // Indices wrap, so the outline is treated as closed: point 0's previous neighbour is the
        // last point.
        Vector2 normalPrev = (points[(idx + count - 1) % count] - points[idx]);
        Vector2 normalNext = (points[idx] - points[(idx + 1) % count]);

        normalPrev = new Vector2(-normalPrev.y, normalPrev.x).normalized;
        normalNext = new Vector2(-normalNext.y, normalNext.x).normalized;

        float dotPrev = Vector2.Dot(normalPrev, mDirection);
        float dotNext = Vector2.Dot(normalNext, mDirection);

        // These normals are the negation of the ones addPoints tests, so an edge marked there has
        // a dot above Epsilon here. When both neighbouring edges qualify, their normals are
        // averaged; otherwise the qualifying one is used, with the next edge as the fallback.
        bool before = dotPrev > Epsilon;
        bool after = dotNext > Epsilon;

        if (before && after) {
            return (normalPrev + normalNext).normalized;
        }
        else if (before) {
            return normalPrev;
        }
        else {
            return normalNext;
        }
    }

    private void addPoints(Collider2D collider, Vector2[] colliderPoints) {
        int colliderCount = colliderPoints.Length;
        Vector2[] points = new Vector2[colliderCount];
        Vector2[] projectedPoints = new Vector2[colliderCount];

        for (int i = 0; i < colliderCount; i++) {
            points[i] = collider.transform.TransformPoint(colliderPoints[i]);
            projectedPoints[i] = mMatrix * points[i];
        }

        Vector2 s1 = mMatrix * mBaseStart;
        Vector2 e1 = mMatrix * mBaseEnd;
        // The projected rectangle runs in x from the smaller base end across the base's width, and
        // in y from e1.y up by mDistance.
        Rect baseRect = new Rect(Mathf.Min(s1.x, e1.x), e1.y, Mathf.Abs(e1.x - s1.x), mDistance);

        Vector2 s2 = mBaseStart;
        Vector2 e2 = mBaseEnd;
        // s2, e2, e3 and s3 are the swept region's corners in world space. They catch edges that
        // cross the region with neither endpoint inside it.
        Vector2 e3 = e2 + mDirection * mDistance;
        Vector2 s3 = s2 + mDirection * mDistance;
        bool[] intersects = new bool[colliderCount];
        int start = -1;
        int countIntersecting = 0;

        for (int i = 0; i < colliderCount; i++) {
            int idx1 = i;
            // Edge i runs from point i-1 to point i.
            int idx2 = (i + colliderCount - 1) % colliderCount;
            Vector2 v1 = points[idx1];
            Vector2 v2 = points[idx2];
            bool intersect = false;

            if (baseRect.Contains(projectedPoints[idx1]) ||
                baseRect.Contains(projectedPoints[idx2]) ||
                Utils.checkLineIntersection(s2, e2, v1, v2) ||
                Utils.checkLineIntersection(e2, e3, v1, v2) ||
                Utils.checkLineIntersection(e3, s3, v1, v2) ||
                Utils.checkLineIntersection(s3, s2, v1, v2)) {
                Vector2 normal = v1 - v2;

                normal = new Vector2(-normal.y, normal.x).normalized;

                float dot = Vector2.Dot(normal, mDirection);

                // An edge counts only if its normal points against mDirection by more than
                // Epsilon.
                intersect = dot < -Epsilon;
            }

            intersects[i] = intersect;

            if (intersect) {
                countIntersecting++;
            }
            else if (start < 0) {
                // start is the first unmarked edge, so the walk below begins outside a run and no
                // run is split at the end of the array.
                start = i;
            }
        }

        // If no edges are marked, or every edge is marked, nothing is added.
        if (countIntersecting <= 0 || start < 0) {
            return;
        }

        List <Vector2> subShape = new List<Vector2>();

        for (int i = 0; i < colliderCount; i++) {
            int idx = (start + i) % colliderCount;

            if (!intersects[idx] && subShape.Count > 0) {
                addEdges(subShape);
                mShapes.Add(subShape);
                subShape = new List<Vector2>();
            }
            if (intersects[idx]) {
                if (subShape.Count <= 0) {
                    // A run that starts at edge idx first adds point idx-1, the start of that
                    // edge. For example, with 5 points marked F,T,T,F,F, the run gives p0, p1 and
                    // p2, and addEdges then adds the two ends, for 5 points in all.
                    addToShape(subShape, (idx + colliderCount - 1) % colliderCount, points);
                }
                addToShape(subShape, idx, points);
            }
        }

        if (subShape.Count > 0) {
            addEdges(subShape);
            mShapes.Add(subShape);
        }
    }

    private void addColliderPoints(PolygonCollider2D collider) {
        addPoints(collider, collider.points);
    }

    private void addColliderPoints(EdgeCollider2D collider) {
        //edge collider sometimes append the first point on the last line
        int last = collider.points.Length - 1;

        // Drops a last point equal to the first, so the wrap edge is not zero length.
        if (Utils.approximately(collider.points[0].x, collider.points[last].x) &&
            Utils.approximately(collider.points[0].y, collider.points[last].y)) {
            Vector2[] points = new Vector2[last];

            for (int i = 0; i < last; i++) {
                points[i] = collider.points[i];
            }

            addPoints(collider, points);
        } else {
            addPoints(collider, collider.points);
        }
    }

    private void addColliderPoints(BoxCollider2D collider) {
        Vector2[] points = new Vector2[4];
        Vector2 halfSize = collider.size * .5f;

        // Corners go counterclockwise in the collider's local space; addPoints transforms them to
        // world space.
        points[0] = collider.offset + new Vector2(-halfSize.x, -halfSize.y);
        points[1] = collider.offset + new Vector2(halfSize.x, -halfSize.y);
        points[2] = collider.offset + new Vector2(halfSize.x, halfSize.y);
        points[3] = collider.offset + new Vector2(-halfSize.x, halfSize.y);

        addPoints(collider, points);
    }

    private void addColliderPoints(CircleCollider2D collider) {
        // Logs an error and adds no shape.
        Debug.LogError("circle collider not implemented!");
    }

    public void addColliderPoints(Collider2D collider) {
        // Dispatch uses an exact type match, so subclasses and other collider types add nothing.
        if (collider.GetType() == typeof(PolygonCollider2D)) {
            addColliderPoints(collider as PolygonCollider2D);
        }
        else if (collider.GetType() == typeof(EdgeCollider2D)) {
            addColliderPoints(collider as EdgeCollider2D);
        }
        else if (collider.GetType() == typeof(BoxCollider2D)) {
            addColliderPoints(collider as BoxCollider2D);
        }
        else if (collider.GetType() == typeof(CircleCollider2D)) {
            addColliderPoints(collider as CircleCollider2D);
        }
    }

    public int getShapeCount() {
        return mShapes.Count;
    }

    public List<Vector2> getShape(int index) {
        return mShapes[index];
    }
}
