using UnityEngine;

/// <summary>
/// Strip mesh along _localPoints, two vertices per point offset to either side of the line as in
/// TexturedLine. _textureScale is the world size of one texture repeat: x along the line, y across
/// it, which is also the strip's width. _xTextureOffset scrolls the texture along the line.
/// </summary>
[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
public class TexturedPolyLine : EditableMesh {
    public Vector2 _textureScale = Vector2.one;
    public float _xTextureOffset;

    private Mesh mMesh;

    void Start() {
        updateMesh();
    }

    public override int getMinPointCount() {
        return 2;
    }

    public override void updateMesh() {
        if (mMesh == null) {
            mMesh = new Mesh();
            mMesh.MarkDynamic();
            GetComponent<MeshFilter>().mesh = mMesh;

            Renderer renderer = GetComponent<Renderer>();
            if (renderer.sharedMaterial == null) {
                renderer.sharedMaterial = Resources.Load<Material>("materials/TexturedMesh");
            }
        }

        mMesh.Clear();
        int pointCount = _localPoints == null ? 0 : _localPoints.Length;
        if (pointCount < getMinPointCount()) {
            return;
        }

        int vertexCount = pointCount * 2;
        Vector3[] vertices = new Vector3[vertexCount];
        Vector2[] uv = new Vector2[vertexCount];
        Color[] colors = new Color[vertexCount];
        int[] triangles = new int[(pointCount - 1) * 6];
        float halfWidth = _textureScale.y * .5f;
        float uPerUnit = Mathf.Approximately(_textureScale.x, 0) ? 0 : 1f / _textureScale.x;
        float distance = 0;

        for (int i = 0; i < pointCount; i++) {
            if (i > 0) {
                distance += Vector2.Distance(_localPoints[i - 1], _localPoints[i]);
            }

            Vector2 normal = getNormal(i);
            int idx = i << 1;
            float u = distance * uPerUnit + _xTextureOffset;

            // The even vertex is on the normal's side with v 1, the odd one opposite with v 0.
            vertices[idx] = _localPoints[i] + normal * halfWidth;
            vertices[idx + 1] = _localPoints[i] - normal * halfWidth;
            uv[idx] = new Vector2(u, 1);
            uv[idx + 1] = new Vector2(u, 0);
            colors[idx] = colors[idx + 1] = Color.white;
        }

        // Quad between points k and k+1 as triangles (2k, 2k+1, 2k+2) and (2k+2, 2k+3, 2k+1).
        for (int k = 0, idx = 0; k < pointCount - 1; k++, idx += 6) {
            int i = k << 1;
            triangles[idx] = i;
            triangles[idx + 1] = i + 1;
            triangles[idx + 2] = i + 2;
            triangles[idx + 3] = i + 2;
            triangles[idx + 4] = i + 3;
            triangles[idx + 5] = i + 1;
        }

        mMesh.vertices = vertices;
        mMesh.uv = uv;
        mMesh.colors = colors;
        mMesh.triangles = triangles;
        mMesh.RecalculateBounds();
    }

    /// <summary>
    /// Unit normal at a point: the mean of its edges' normals, a single edge's at the ends.
    /// </summary>
    private Vector2 getNormal(int idx) {
        Vector2 normal = Vector2.zero;

        if (idx > 0) {
            Vector2 diff = _localPoints[idx - 1] - _localPoints[idx];
            normal += new Vector2(-diff.y, diff.x).normalized;
        }

        if (idx < _localPoints.Length - 1) {
            Vector2 diff = _localPoints[idx] - _localPoints[idx + 1];
            normal += new Vector2(-diff.y, diff.x).normalized;
        }

        return normal.normalized;
    }
}
