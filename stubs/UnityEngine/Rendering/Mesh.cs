// Stand-in for the Unity engine (UnityEngine): Mesh (the data is kept, nothing is drawn).
namespace UnityEngine
{
    public sealed class Mesh : Object
    {
        Vector3[] mVertices = new Vector3[0], mNormals = new Vector3[0];
        Vector2[] mUv = new Vector2[0];
        Color[] mColors = new Color[0];
        int[] mTriangles = new int[0];
        Bounds mBounds;

        public Mesh() { }

        static T[] Dup<T>(T[] a) { return a == null ? new T[0] : (T[])a.Clone(); }

        // Array properties hand out and take copies, as Unity's do.
        public Vector3[] vertices { get { return Dup(mVertices); } set { mVertices = Dup(value); } }
        public Vector3[] normals { get { return Dup(mNormals); } set { mNormals = Dup(value); } }
        public Vector2[] uv { get { return Dup(mUv); } set { mUv = Dup(value); } }
        public Color[] colors { get { return Dup(mColors); } set { mColors = Dup(value); } }
        // Setting the triangles recomputes the bounds, as in Unity.
        public int[] triangles { get { return Dup(mTriangles); } set { mTriangles = Dup(value); RecalculateBounds(); } }
        public Bounds bounds { get { return mBounds; } set { mBounds = value; } }

        public void MarkDynamic() { }

        public void Clear()
        {
            mVertices = new Vector3[0]; mNormals = new Vector3[0]; mUv = new Vector2[0];
            mColors = new Color[0]; mTriangles = new int[0]; mBounds = new Bounds();
        }

        public void RecalculateBounds()
        {
            if (mVertices.Length == 0) { mBounds = new Bounds(); return; }
            var b = new Bounds(mVertices[0], Vector3.zero);
            foreach (var v in mVertices) b.Encapsulate(v);
            mBounds = b;
        }

        internal Mesh Copy()
        {
            // The arrays are never handed out, so the copy may share them.
            return new Mesh { mVertices = mVertices, mNormals = mNormals, mUv = mUv, mColors = mColors,
                              mTriangles = mTriangles, mBounds = mBounds, name = name + " Instance" };
        }
    }
}
