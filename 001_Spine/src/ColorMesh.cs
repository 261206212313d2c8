/*
 * Builds a unit quad mesh centred on the origin whose vertex colours all equal _color, and lets
 * callers recolour or fade it afterwards. Because of ExecuteInEditMode, the quad is also built in
 * the editor.
 */
using UnityEngine;

[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
[ExecuteInEditMode]
public class ColorMesh : MonoBehaviour
{
    public Color _color = Color.white;

    private Mesh mMesh;

    private void Start()
    {
        createMesh();
    }

    private void createMesh()
    {
        mMesh = new Mesh();

        Vector3[] vertices = new Vector3[4];
        vertices[0] = new Vector3(-0.5f, -0.5f, 0.0f);
        vertices[1] = new Vector3(-0.5f, +0.5f, 0.0f);
        vertices[2] = new Vector3(+0.5f, +0.5f, 0.0f);
        vertices[3] = new Vector3(+0.5f, -0.5f, 0.0f);

        Color[] colors = new Color[4];
        for (int a = 3; a >= 0; --a)
        {
            colors[a] = _color;
        }

        // The triangles 0-1-2 and 2-3-0 split the quad along its bottom-left to top-right
        // diagonal.
        int[] triangles = new int[6];
        triangles[0] = 0;
        triangles[1] = 1;
        triangles[2] = 2;
        triangles[3] = 2;
        triangles[4] = 3;
        triangles[5] = 0;

        mMesh.vertices = vertices;
        mMesh.triangles = triangles;
        mMesh.colors = colors;

        GetComponent<MeshFilter>().mesh = mMesh;
    }

    public void updateColors()
    {
        // Before Start has built the mesh this does nothing, but _color keeps the change, so
        // createMesh picks it up later.
        if (mMesh == null)
        {
            return;
        }

        Color[] colors = mMesh.colors;
        for (int a = colors.Length - 1; a >= 0; --a)
        {
            colors[a] = _color;
        }
        mMesh.colors = colors;

        GetComponent<MeshFilter>().mesh = mMesh;
    }


    public void setAlpha(float alpha)
    {
        // Only the alpha changes; the RGB values of _color are kept.
        _color.a = alpha;
        updateColors();
    }
}
