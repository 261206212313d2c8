/*
 * Base class for a strip mesh that follows the polyline mPoints, with two vertices per point
 * spread across the line. Start first runs initialize, which sizes mPoints and builds the mesh's
 * triangles, uvs and colors once. It then runs the subclass's generatePoints, and finally
 * updateVertices, which places the vertices. Later updates only need to refill mPoints and call
 * updateVertices, which writes two vertices per entry to match the count built in initialize.
 */
using UnityEngine;

public abstract class TexturedLine : UpdatableObject {
    public int PointCount = 10;
    public float _height = 0.5f;
    public float XStart;
    public float MinXDistance = .2f;
    public float MaxXDistance = .5f;
    public float MinTotalYDistance;
    public float MaxTotalYDistance = .5f;
    protected Vector2[] mPoints;

    protected override void Start() {
        base.Start();
        initialize();

        generatePoints(mPoints);
        updateVertices();
    }

    protected abstract void generatePoints(Vector2[] points);

    protected virtual void initialize() {
        mPoints = new Vector2[PointCount];

        MeshFilter meshFilter = GetComponent<MeshFilter>();

        if (meshFilter == null) {
            meshFilter = gameObject.AddComponent<MeshFilter>();
        }

        Renderer renderer = GetComponent<Renderer>();

        if (renderer == null) {
            renderer = gameObject.AddComponent<MeshRenderer>();
        }

        if (renderer.sharedMaterial == null) {
            // A renderer without a material gets TexturedMesh from Resources.
            renderer.sharedMaterial = Resources.Load<Material>("materials/TexturedMesh");
        }

        Mesh mesh = new Mesh();

        int point2Count = mPoints.Length;
        int vertexCount = point2Count * 2;
        int[] triangles = new int[(vertexCount - 2) * 6];
        Vector3[] vertices = new Vector3[vertexCount];
        Vector3[] normals = new Vector3[vertexCount];
        Vector2[] uv = new Vector2[vertexCount];
        Color[] colors = new Color[vertexCount];

        for (int i = 0; i < vertexCount; i++) {
            // Positions are placeholders until updateVertices sets them.
            vertices[i] = Vector2.zero;
            normals[i] = new Vector3(0, 0, -1);

            // Vertex pair k gets u = k, so u runs from 0 to PointCount-1 along the line; even
            // vertices get v = 1 and odd vertices get v = 0.
            uv[i].x = 1 * (i >> 1);
            uv[i].y = (i % 2 == 0) ? 1 : 0;
            colors[i] = Color.white;
        }

        int idx = 0;

        for (int i = 0; i < vertexCount - 2; ) {
            // Each step joins pair i/2 to the next pair with the triangles (i, i+1, i+2) and (i+2,
            // i+3, i+1). Ten points give nine quads.
            triangles[idx] = i;
            triangles[idx + 1] = i + 1;
            triangles[idx + 2] = i + 2;
            triangles[idx + 3] = i + 2;
            triangles[idx + 4] = i + 3;
            triangles[idx + 5] = i + 1;
            
            i += 2;
            idx += 6;
        }

        mesh.vertices = vertices;
        mesh.triangles = triangles;
        mesh.normals = normals;
        mesh.colors = colors;
        mesh.uv = uv;

        meshFilter.mesh = mesh;
    }

    protected virtual void updateVertices() {
        int pointCount = mPoints.Length;
        float halfHeight = _height * .5f;
        int vertexCount = pointCount * 2;
        Vector3[] vertices = new Vector3[vertexCount];

        for (int i = 0; i < pointCount; i++) {
            int idx = i << 1;
            // Each side's offset is a random .3 to 1 times half the height, so the width jitters
            // on every call.
            float h = Random.Range(.3f, 1) * halfHeight;
            Vector2 normal = getNormal(mPoints, i);

            // The even vertex goes on the normal side and the odd vertex on the other side.
            vertices[idx] = mPoints[i] + normal * h;
            vertices[idx + 1] = mPoints[i] - normal * h;
        }

        MeshFilter meshFilter = GetComponent<MeshFilter>();

        meshFilter.mesh.vertices = vertices;
    }

    protected Vector2 getNormal(Vector2[] points, int idx) {
        Vector2 normalPrev = Vector2.zero;
        Vector2 normalNext = Vector2.zero;

        bool before = idx > 0;
        // The line is open, so each end point uses only its single neighbouring edge.
        bool after = idx < points.Length - 1;

        if (before) {
            Vector2 diff = (points[idx - 1] - points[idx]);

            // The difference is rotated by 90 degrees. For points running along +x, the difference
            // is (-1, 0) and the normal is (0, -1).
            normalPrev = new Vector2(-diff.y, diff.x).normalized;
        }

        if (after) {
            Vector2 diff = (points[idx] - points[idx + 1]);

            normalNext = new Vector2(-diff.y, diff.x).normalized;
        }

        if (before && after) {
            return (normalPrev + normalNext).normalized;
        }
        else if (before) {
            return normalPrev;
        }
        else {
            // With a single point neither neighbour exists, so this is the zero vector and both
            // vertices sit on the point.
            return normalNext;
        }
    }
}
