/*
 * Builds a flat mesh of _cols by _lines rectangular tiles that together span the size of the
 * material's main texture, with one color per tile. Each tile has its own four vertices, so a
 * tile's color does not blend into its neighbours. Tile colors are kept in mColors at index line *
 * _cols + col. The setters write there and then rewrite the whole vertex color array of the
 * current mesh. init builds the mesh at most once, and the getters and setters call it so they
 * also work before Start runs.
 */
using UnityEngine;

public class GridMesh : MonoBehaviour {
    [Range(1, 10)]
    public int _cols = 1;
    [Range(1, 10)]
    public int _lines = 1;

    private Color[] mColors;

    private bool mInitialized;

    void Start() {
        init();
    }

    private void init() {
        if (mInitialized) {
            return;
        }
        updateMesh();
        mInitialized = true;
    }

    /// <summary>
    /// Keeps the existing colors while the tile count matches. After a change of _cols or _lines,
    /// all tiles reset to white.
    /// </summary>
    private void initColors() {
        int count = _cols * _lines;

        if (mColors != null && mColors.Length == count) {
            return;
        }

        mColors = new Color[count];

        for (int i = 0; i < count; i++) {
            mColors[i] = Color.white;
        }
    }

    public void updateMesh() {
        MeshFilter meshFilter = GetComponent<MeshFilter>();

        if (meshFilter == null) {
            meshFilter = gameObject.AddComponent<MeshFilter>();
        }

        if (GetComponent<Renderer>() == null) {
            gameObject.AddComponent<MeshRenderer>();
        }

        // A renderer without a material gets the TexturedMesh material from Resources; getSize
        // then reads that material's texture.
        if (GetComponent<Renderer>().sharedMaterial == null) {
            GetComponent<Renderer>().sharedMaterial = Resources.Load<Material>("materials/TexturedMesh");
        }

        Mesh mesh = new Mesh();

        int count = _cols * _lines * 4;

        Vector3[] vertices = new Vector3[count];
        Vector3[] normals = new Vector3[count];
        Vector2[] uv = new Vector2[count];
        int[] triangles = new int[_cols * _lines * 6];

        Vector2 size = getSize();

        float tileSizeX = size.x / _cols;
        float tileSizeY = size.y / _lines;

        // Each tile's vertices go bottom-left, bottom-right, top-right, top-left, starting from
        // the grid's lower-left corner, which centers the grid on the object. For example, with 2
        // columns and a texture 4 units wide, the tiles span x from -2 to 0 and from 0 to 2.
        for (int i = 0; i < count; i += 4) {
            // i counts vertices, so i / 4 is the tile index.
            int baseIdx = i >> 2;
            int col = baseIdx % _cols;
            int line = baseIdx / _cols;
            vertices[i] = new Vector3(-size.x * .5f + tileSizeX * col, -size.y * .5f + tileSizeY * line);

            vertices[i + 1] = new Vector3(vertices[i].x + tileSizeX, vertices[i].y);
            vertices[i + 2] = new Vector3(vertices[i].x + tileSizeX, vertices[i].y + tileSizeY);
            vertices[i + 3] = new Vector3(vertices[i].x, vertices[i].y + tileSizeY);
        }

        int idx = 0;

        for (int i = 0; i < count; ) {
            // Each tile gets two triangles, (0,1,2) and (2,3,0), which split the quad along its
            // bottom-left to top-right diagonal.
            triangles[idx + 0] = i + 0;
            triangles[idx + 1] = i + 1;
            triangles[idx + 2] = i + 2;
            triangles[idx + 3] = i + 2;
            triangles[idx + 4] = i + 3;
            triangles[idx + 5] = i + 0;
            i += 4;
            idx += 6;
        }

        for (int i = 0; i < count; i++) {
            normals[i] = new Vector3(0, 0, -1);
            // UV follows position across the whole grid, from 0 at the left or bottom edge to 1 at
            // the right or top, so the texture spans all tiles once.
            uv[i].x = vertices[i].x / size.x + .5f;
            uv[i].y = vertices[i].y / size.y + .5f;
        }

        mesh.vertices = vertices;
        mesh.triangles = triangles;
        mesh.normals = normals;
        mesh.uv = uv;

        updateColors(mesh);
	    mesh.RecalculateBounds();

	    meshFilter.mesh = mesh;
    }

    private void updateColors(Mesh mesh) {
        initColors();

        int count = _cols * _lines;
        // The four vertices of tile i, at indices 4*i to 4*i+3, all get that tile's color.
        Color[] colors = new Color[count * 4];

        for (int i = 0; i < count; i++) {
            for (int j = 0; j < 4; j++) {
                colors[(i << 2) + j] = mColors[i];
            }
        }

        mesh.colors = colors;
    }

    private void updateColors() {
        MeshFilter meshFilter = GetComponent <MeshFilter>();
        // Rewrites the colors on the filter's existing mesh; vertices and triangles stay as built.
        Mesh mesh = meshFilter.mesh;

        updateColors(mesh);

        meshFilter.mesh = mesh;
    }

    public Vector2 getSize() {
        Renderer renderer = GetComponent<Renderer>();
        // Width and height are the texture's pixel size multiplied by Utils.getDefaultCameraScale.
        float scale = Utils.getDefaultCameraScale();

        return new Vector2(renderer.sharedMaterial.mainTexture.width * scale, renderer.sharedMaterial.mainTexture.height * scale);
    }

    public Color getColor(int index, Color color) {
        init();
        // index is line * _cols + col; a value outside 0 to _cols*_lines-1 throws.
        return mColors[index];
    }

    public Color getColor(int col, int line, Color color) {
        return getColor(line * _cols + col, color);
    }

    public float getAlpha(int index, float alpha) {
        init();
        return mColors[index].a;
    }

    public float getAlpha(int col, int line, float alpha) {
        return getAlpha(line * _cols + col, alpha);
    }

    public void setColor(int index, Color color) {
        init();
        mColors[index] = color;
        updateColors();
    }

    public void setColor(int col, int line, Color color) {
        setColor(line * _cols + col, color);
    }

    public void setAlpha(int index, float alpha) {
        init();
        // Changes only the alpha and keeps the tile's RGB.
        mColors[index].a = alpha;
        updateColors();
    }

    public void setAlpha(int col, int line, float alpha) {
        setAlpha(line * _cols + col, alpha);
    }
}
