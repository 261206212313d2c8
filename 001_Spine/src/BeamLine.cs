/*
 * Draws a horizontal beam from XStart to XStart + Width as a strip of vertex pairs. Each pair sits
 * around a point, offset along the point's normal by half that point's height. Every
 * _updateInterval, fixedUpdate moves the current targets into the old arrays and generates new
 * random points and heights. updateLine then blends old toward new over _updateTime, and
 * updateVertices rebuilds the mesh with UVs that scroll over time. recreateLine allocates the
 * arrays on its first call. Later calls, such as Beam's when its length changes, resize the
 * arrays, keep the existing prefix and pin the last point to the new end.
 */
using System;
using UnityEngine;

public class BeamLine : LightningLine {

    public float Width;
    public float HeightVariance;
    public float TextureOffsetSpeed;

    float[] mHeights;
    float[] mOldHeights;
    float[] mNewHeights;
    float mTextureOffset;

    protected override void Start()
    {
        // Builds only if a point count is already set; otherwise the line waits for recreateLine.
        if (PointCount > 0)
            recreateLine();
    }

    public void recreateLine()
    {
        // At least two points are needed, one for each end.
        PointCount = Mathf.Max(PointCount, 2);
        if (mHeights != null)
        {
            //Initialize arrays with new points
            float[] lHeights = new float[PointCount];
            float[] lOldHeights = new float[PointCount];
            float[] lNewHeights = new float[PointCount];
            Vector2[] lPoints = new Vector2[PointCount];
            Vector2[] lOldPoints = new Vector2[PointCount];
            Vector2[] lNewPoints = new Vector2[PointCount];

            //Fill previous point arrays
            int lCount = mHeights.Length;
            // The number of existing points carried over: all of them when growing, the first
            // PointCount when shrinking.
            int lOldPointsCount = Mathf.Min(PointCount, mHeights.Length);
            if (lCount < PointCount)
            {
                // When growing, both old and new arrays are filled with fresh random values first;
                // the loop below then overwrites the carried-over prefix.
                generateHeights(lNewHeights);
                generatePoints(lNewPoints);
                Array.Copy(lNewHeights, lOldHeights, PointCount);
                Array.Copy(lNewPoints, lOldPoints, PointCount);
                // The former last point was pinned to the old end. Its index gets a fresh random
                // position and height, written to both old and new below, so it does not animate
                // from the old end.
                lPoints[lCount - 1] = lNewPoints[lCount - 1];
                lHeights[lCount - 1] = lNewHeights[lCount - 1];
            }
            for (int i = 0; i < lOldPointsCount; ++i)
            {
                lOldHeights[i] = mOldHeights[i];
                lNewHeights[i] = mNewHeights[i];
                lOldPoints[i] = mOldPoints[i];
                lNewPoints[i] = mNewPoints[i];
            }

            if (lCount < PointCount)
            {
                lOldPoints[lCount - 1] = lNewPoints[lCount - 1] = lPoints[lCount - 1];
                lOldHeights[lCount - 1] = lNewHeights[lCount - 1] = lHeights[lCount - 1];
            }
            // The last point is pinned at the new end, at y 0, in both old and new arrays.
            lOldPoints[PointCount - 1] = lNewPoints[PointCount - 1] = new Vector2(XStart + Width, 0);

            mHeights = lHeights;
            mOldHeights = lOldHeights;
            mNewHeights = lNewHeights;
            mPoints = lPoints;
            mOldPoints = lOldPoints;
            mNewPoints = lNewPoints;

            // updateLine fills mPoints and mHeights by interpolation, so the zeroed current arrays
            // are valid before the vertices are built.
            initialize();
            updateLine();
            updateVertices();
        }
        else
        {
            //First initialization
            mHeights = new float[PointCount];
            mOldHeights = new float[PointCount];
            mNewHeights = new float[PointCount];
            generateHeights(mHeights);
            // Old and new heights start out equal, so heights do not animate until the first
            // regeneration.
            Array.Copy(mHeights, mOldHeights, PointCount);
            Array.Copy(mHeights, mNewHeights, PointCount);
            base.Start();
            mTextureOffset = 0;
        }
    }

    protected override void updateVertices()
    {
        int lOuterPoints = mPoints.Length;
        // Two vertices per point: even indices get +normal (UV y 1) and odd indices get -normal
        // (UV y 0).
        int lVertexCount = lOuterPoints * 2;
        Vector3[] lVertices = new Vector3[lVertexCount];
        Vector2[] lUVs = new Vector2[lVertexCount];

        Renderer lRenderer = GetComponent<Renderer>();
        // Texture pixel width times camera scale gives the world length of one texture repeat; u =
        // x / that + offset tiles the texture along x and scrolls it.
        float lTextureWidth = lRenderer.sharedMaterial.mainTexture.width * Utils.getCameraScale(gameObject);

        for (int i = 0; i < lOuterPoints; ++i)
        {
            int lIVertices = i << 1;
            float lHeight = mHeights[i] * 0.5f;

            Vector2 lNormal = getNormal(mPoints, i);

            lVertices[lIVertices] = mPoints[i] + lNormal * lHeight;
            lVertices[lIVertices + 1] = mPoints[i] - lNormal * lHeight;
        }

        for (int i = 0; i < lVertexCount; ++i)
        {
            lUVs[i].x = lVertices[i].x / lTextureWidth + mTextureOffset;
            lUVs[i].y = i % 2 == 0 ? 1 : 0;
        }

        MeshFilter lMeshFilter = GetComponent<MeshFilter>();
        lMeshFilter.mesh.vertices = lVertices;
        lMeshFilter.mesh.uv = lUVs;

        lMeshFilter.mesh.RecalculateBounds();
    }

    protected override void generatePoints(Vector2[] points)
    {
        int lPointCount = points.Length;
        points[0] = new Vector2(XStart, 0);
        points[lPointCount - 1] = new Vector2(XStart + Width, 0);
        // The step is Width / count, so a width of 4 with 5 points gives interior bases at +0.8,
        // +1.6 and +2.4. Each base is jittered by a random-signed x and y amount within the
        // Min/Max ranges.
        float lXInc = Width / lPointCount;
        for (float x = XStart + lXInc, i = 1; i < lPointCount - 1; ++i, x += lXInc)
        {
            points[(int)i] = new Vector2(x + (float)(Mathf.Sign(UnityEngine.Random.Range(-1.0f, 1.0f))) * UnityEngine.Random.Range(MinXDistance, MaxXDistance),
                (float)(Mathf.Sign(UnityEngine.Random.Range(-1.0f, 1.0f))) * UnityEngine.Random.Range(MinTotalYDistance, MaxTotalYDistance));
        }
    }

    void generateHeights(float[] heights)
    {
        //Crawling beams shouldn't be too lightning like
        heights[0] = _height * 0.8f;
        // The first point gets 80% of _height; every other point gets _height plus or minus up to
        // HeightVariance.
        for (int i = heights.Length - 1; i >= 1; --i)
        {
            heights[i] = _height + (UnityEngine.Random.Range(-HeightVariance, HeightVariance));
        }
    }

    public override void fixedUpdate()
    {
        mTimeLeft -= Time.deltaTime;
        if (mTimeLeft <= 0)
        {
            // The current targets are copied into old before new ones are generated, so each blend
            // starts where the previous one aimed.
            Array.Copy(mNewPoints, mOldPoints, PointCount);
            generatePoints(mNewPoints);
            Array.Copy(mNewHeights, mOldHeights, PointCount);
            generateHeights(mNewHeights);
            mTimeLeft = _updateInterval;
        }

        // The offset wraps with % 1; a negative speed yields negative values, which C# % keeps.
        mTextureOffset = (mTextureOffset + TextureOffsetSpeed * Time.deltaTime) % 1;

        updateLine();
        updateVertices();
    }

    protected override void updateLine()
    {
        // Elapsed time since the last regeneration over _updateTime, clamped to 0..1: an interval
        // of 1, an update time of 0.5 and 0.75 seconds left give 0.25 / 0.5 = 0.5.
        float lCrawlRatio = Mathf.Clamp01((_updateInterval - mTimeLeft) / _updateTime);
        for (int i = 0; i < PointCount; ++i)
        {
            mPoints[i].x = Mathf.Lerp(mOldPoints[i].x, mNewPoints[i].x, lCrawlRatio);
            mPoints[i].y = Mathf.Lerp(mOldPoints[i].y, mNewPoints[i].y, lCrawlRatio);
            mHeights[i] = Mathf.Lerp(mOldHeights[i], mNewHeights[i], lCrawlRatio);
        }
    }
}
