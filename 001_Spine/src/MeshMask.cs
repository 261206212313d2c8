/*
 * Keeps one dynamic mesh and refills it with a polygon whose outline is given in world-space
 * points, converted into this object's local space.
 */
using UnityEngine;

[RequireComponent (typeof(MeshRenderer))]
[RequireComponent (typeof(MeshFilter))]

public class MeshMask : MonoBehaviour {
    private MeshFilter mMeshFilter;
    private Mesh mMesh;

    void Awake () {
        mMeshFilter = GetComponent <MeshFilter>();
        mMesh = new Mesh();
        mMeshFilter.mesh = mMesh;
        mMesh.MarkDynamic();
    }

    public void setPoints(Vector2[] points) {
        int count = points.Length;

        Vector3[] meshPoints = new Vector3[count];
        Vector3 min = new Vector3(float.MaxValue, float.MaxValue, -0.001f);
        Vector3 max = new Vector3(float.MinValue, float.MinValue, 0.001f);

        for (int i = 0; i < count; i++) {
            meshPoints[i] = transform.InverseTransformPoint(points[i]);
            meshPoints[i].z = -.1f;

            min.x = Mathf.Min(meshPoints[i].x, min.x);
            min.y = Mathf.Min(meshPoints[i].y, min.y);
            max.x = Mathf.Max(meshPoints[i].x, max.x);
            max.y = Mathf.Max(meshPoints[i].y, max.y);
        }

        // Clearing first stops the old triangle list from referring to vertices that the new,
        // possibly shorter, array lacks.
        mMesh.Clear();
        mMesh.vertices = meshPoints;
        // Triangulation runs on the world-space points while the vertices are local; the indices
        // match either way.
        mMesh.triangles = new Triangulator(points).Triangulate();

        Bounds bounds = new Bounds();

        bounds.SetMinMax(min, max);

        // The bounds cover the x and y extent of the local points.
        mMesh.bounds = bounds;
    }
}
