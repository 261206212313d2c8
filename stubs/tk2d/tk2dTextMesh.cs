// Replaces 2D Toolkit: tk2dTextMesh. The font is absent: every character gets a cell of
// 0.16 x 0.32 units, lines centred on the origin. As in tk2d, the mesh holds maxChars quads (a
// newline takes none), one colour a vertex; changes show at Commit or at the end of the frame.
using System;
using UnityEngine;

[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
public class tk2dTextMesh : MonoBehaviour
{
    const float CharWidth = 0.16f, LineHeight = 0.32f;

    [SerializeField] string _text = "";
    [SerializeField] Color _color = Color.white;
    [SerializeField] int _maxChars = 16;
    [NonSerialized] Mesh mMesh;
    [NonSerialized] bool mDirty = true;

    public string text { get { return _text; } set { _text = value ?? ""; mDirty = true; } }
    public Color color { get { return _color; } set { _color = value; mDirty = true; } }
    public int maxChars { get { return _maxChars; } set { _maxChars = Mathf.Max(0, value); mDirty = true; } }

    // The mesh as last built (the project reads and sets its vertex colours).
    public Mesh getMesh()
    {
        if (mMesh == null) Commit();
        return mMesh;
    }

    public Bounds GetEstimatedMeshBoundsForString(string str)
    {
        string[] lines = (str ?? "").Split('\n');
        int longest = 0;
        foreach (string l in lines) longest = Math.Max(longest, l.Length);
        return new Bounds(Vector3.zero, new Vector3(longest * CharWidth, lines.Length * LineHeight, 0f));
    }

    public void Commit()
    {
        mDirty = false;
        var filter = GetComponent<MeshFilter>();
        if (mMesh == null) mMesh = new Mesh { name = "tk2dTextMesh" };
        if (filter != null && filter.sharedMesh != mMesh) filter.sharedMesh = mMesh;

        string[] lines = _text.Split('\n');
        var verts = new Vector3[_maxChars * 4];
        var colors = new Color[verts.Length];
        var uvs = new Vector2[verts.Length];
        var tris = new int[_maxChars * 6];
        int q = 0;
        float top = lines.Length * LineHeight * 0.5f;
        for (int l = 0; l < lines.Length && q < _maxChars; l++)
        {
            float x = -lines[l].Length * CharWidth * 0.5f, y = top - (l + 1) * LineHeight;
            for (int c = 0; c < lines[l].Length && q < _maxChars; c++, q++)
            {
                float x0 = x + c * CharWidth;
                verts[q * 4] = new Vector3(x0, y, 0f);
                verts[q * 4 + 1] = new Vector3(x0 + CharWidth, y, 0f);
                verts[q * 4 + 2] = new Vector3(x0, y + LineHeight, 0f);
                verts[q * 4 + 3] = new Vector3(x0 + CharWidth, y + LineHeight, 0f);
            }
        }
        for (int i = 0; i < colors.Length; i++) colors[i] = _color;
        for (int i = 0; i < _maxChars; i++)
        {
            int v = i * 4, t = i * 6;
            tris[t] = v; tris[t + 1] = v + 2; tris[t + 2] = v + 1;
            tris[t + 3] = v + 2; tris[t + 4] = v + 3; tris[t + 5] = v + 1;
        }
        mMesh.vertices = verts;
        mMesh.colors = colors;
        mMesh.uv = uvs;
        mMesh.triangles = tris;
        var bounds = new Bounds(q > 0 ? verts[0] : Vector3.zero, Vector3.zero);   // of the glyphs drawn
        for (int i = 1; i < q * 4; i++) bounds.Encapsulate(verts[i]);
        mMesh.bounds = bounds;
    }

    void Awake() { Commit(); }

    void LateUpdate() { if (mDirty) Commit(); }
}
