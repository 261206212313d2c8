/*
 * Animates a lightning strip. Every _updateInterval seconds it picks a new random polyline, then
 * moves the points from the previous target to the new one over _updateTime seconds. The strip
 * vertices are rebuilt on every tick with fresh random widths.
 */
using UnityEngine;

public class LightningLine : TexturedLine {
    public float _updateInterval = .2f;
    public float _updateTime = .2f;

    protected Vector2[] mOldPoints;
    protected Vector2[] mNewPoints;
    protected float mTimeLeft;

    protected override void Start() {
        base.Start();
        mOldPoints = new Vector2[PointCount];
        mNewPoints = new Vector2[PointCount];

        // Both buffers start at the initial shape. Setting mTimeLeft to 0 makes the first
        // fixedUpdate pick a new target at once.
        System.Array.Copy(mPoints, mNewPoints, PointCount);
        System.Array.Copy(mPoints, mOldPoints, PointCount);

        mTimeLeft = 0;
    }

    protected override void initialize() {
        base.initialize();

        MeshFilter meshFilter = GetComponent<MeshFilter>();

        // The mesh is marked dynamic because its vertices are replaced on every tick.
        meshFilter.mesh.MarkDynamic();
    }

    public override void fixedUpdate() {
        mTimeLeft -= Time.deltaTime;

        if (mTimeLeft <= 0) {
            System.Array.Copy(mNewPoints, mOldPoints, PointCount);

            generatePoints(mNewPoints);

            mTimeLeft = _updateInterval;
        }

        updateLine();
        updateVertices();
    }

    protected virtual void updateLine() {
        // t is the fraction of _updateTime elapsed since the last new target. With .2 for both
        // settings and .15 left, t is .25. If _updateTime is shorter than the interval, the line
        // reaches the target and holds there.
        float t = Mathf.Clamp01((_updateInterval - mTimeLeft) / _updateTime);

        for (int i = 0; i < PointCount; i++) {
            mPoints[i].x = Mathf.Lerp(mOldPoints[i].x, mNewPoints[i].x, t);
            mPoints[i].y = Mathf.Lerp(mOldPoints[i].y, mNewPoints[i].y, t);
        }
    }

    protected override void generatePoints(Vector2[] points) {
        int count = points.Length;

        float x = XStart;
        float sumY = 0;

        for (int i = 0; i < count; i++) {
            points[i] = new Vector2(x, sumY);
            x += Random.Range(MinXDistance, MaxXDistance);
            // y is a random walk: each step moves up or down by a distance between
            // MinTotalYDistance and MaxTotalYDistance.
            sumY += Mathf.Sign(Random.Range(-1f, 1f)) * Random.Range(MinTotalYDistance, MaxTotalYDistance);
        }
    }

    public override bool shouldDestroy () {
        // The lightning never asks to be removed.
        return false;
    }
}
