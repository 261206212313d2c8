/*
 * Builds a textured unit quad centred on the origin, with UVs covering the full texture and vertex
 * colours set from _color. Transparency is handled separately through the material's "alpha"
 * float, which setAlpha writes and getAlpha reports from a cached copy.
 */
using UnityEngine;

[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
[ExecuteInEditMode]
public class TextureMesh : MonoBehaviour
{
    public Color _color = Color.white;

    private Mesh mMesh;
    private float mAlpha;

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

        Vector2[] uv = new Vector2[4];
        uv[0] = new Vector2(0.0f, 0.0f);
        uv[1] = new Vector2(0.0f, 1.0f);
        uv[2] = new Vector2(1.0f, 1.0f);
        uv[3] = new Vector2(1.0f, 0.0f);

        Color[] colors = new Color[4];
        for (int a = 3; a >= 0; --a)
        {
            colors[a] = _color;
        }

        int[] triangles = new int[6];
        triangles[0] = 0;
        // The winding 0-3-2 and 2-1-0 is the reverse of ColorMesh's, so this quad faces the other
        // way.
        triangles[1] = 3;
        triangles[2] = 2;
        triangles[3] = 2;
        triangles[4] = 1;
        triangles[5] = 0;

        mMesh.vertices = vertices;
        mMesh.triangles = triangles;
        mMesh.colors = colors;
        mMesh.uv = uv;

        GetComponent<MeshFilter>().mesh = mMesh;

        // Renderer.material gives this renderer its own material instance, so this alpha does not
        // change other objects that share the asset.
        GetComponent<Renderer>().material.SetFloat("alpha", _color.a);
    }

    public void updateColors()
    {
        if (mMesh == null)
        {
            return;
        }

        // Vertex colours get the full _color, including its alpha; the material's alpha float is
        // left untouched.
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
        // mAlpha starts at 0 and changes only here, so getAlpha does not reflect _color.a before
        // the first setAlpha call.
        mAlpha = alpha;
        GetComponent<Renderer>().material.SetFloat("alpha", alpha);
    }

    public float getAlpha()
    {
        return mAlpha;
    }
}
