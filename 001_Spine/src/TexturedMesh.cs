using UnityEngine;

/// <summary>
/// Unit quad with a wrapping texture: the offsets scroll the uv (callers keep them in [0,1)) and
/// _meshColor tints the vertices. Callers change the fields, then call updateMesh.
/// </summary>
[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
public class TexturedMesh : MonoBehaviour
{
    public float _textureOffsetX;
    public float _textureOffsetY;
    public Color _meshColor = Color.white;

    private Mesh mMesh;

    private void Start()
    {
        updateMesh();
    }

    private void createMesh()
    {
        mMesh = new Mesh();

        // Same quad and winding as TextureMesh.
        Vector3[] vertices = new Vector3[4];
        vertices[0] = new Vector3(-0.5f, -0.5f, 0.0f);
        vertices[1] = new Vector3(-0.5f, +0.5f, 0.0f);
        vertices[2] = new Vector3(+0.5f, +0.5f, 0.0f);
        vertices[3] = new Vector3(+0.5f, -0.5f, 0.0f);

        mMesh.vertices = vertices;
        mMesh.triangles = new int[] { 0, 3, 2, 2, 1, 0 };

        GetComponent<MeshFilter>().mesh = mMesh;

        Renderer renderer = GetComponent<Renderer>();
        if (renderer.sharedMaterial == null)
        {
            renderer.sharedMaterial = Resources.Load<Material>("materials/TexturedMesh");
        }
    }

    public void updateMesh()
    {
        if (mMesh == null)
        {
            createMesh();
        }

        Vector2[] uv = new Vector2[4];
        uv[0] = new Vector2(_textureOffsetX, _textureOffsetY);
        uv[1] = new Vector2(_textureOffsetX, _textureOffsetY + 1.0f);
        uv[2] = new Vector2(_textureOffsetX + 1.0f, _textureOffsetY + 1.0f);
        uv[3] = new Vector2(_textureOffsetX + 1.0f, _textureOffsetY);

        Color[] colors = new Color[4];
        for (int a = 3; a >= 0; --a)
        {
            colors[a] = _meshColor;
        }

        mMesh.uv = uv;
        mMesh.colors = colors;
    }
}
