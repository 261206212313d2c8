// Stand-in for the Unity engine (UnityEngine): Renderer, MeshRenderer, ParticleSystemRenderer, MeshFilter (state only, nothing is drawn).
namespace UnityEngine
{
    public class Renderer : Component
    {
        [SerializeField] bool m_Enabled = true;
        [SerializeField] Material m_Material;
        [System.NonSerialized] bool mOwnsMaterial;

        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }

        public Material sharedMaterial { get { return m_Material; } set { m_Material = value; mOwnsMaterial = false; } }

        // As in Unity: reading gives this renderer its own copy of the shared material
        // (stand-in: a blank one when none is set, as the art is absent here).
        public Material material
        {
            get
            {
                if (m_Material == null) { m_Material = new Material((Shader)null) { name = "Default-Material" }; mOwnsMaterial = true; }
                if (!mOwnsMaterial) { m_Material = new Material(m_Material) { name = m_Material.name + " (Instance)" }; mOwnsMaterial = true; }
                return m_Material;
            }
            // A material handed in (e.g. an asset shared by others) is copied again on the next read.
            set { mOwnsMaterial = mOwnsMaterial && ReferenceEquals(value, m_Material); m_Material = value; }
        }

        // World box of the mesh on this object (a point at the position when there is none).
        public Bounds bounds
        {
            get
            {
                var mf = GetComponent<MeshFilter>();
                var mesh = mf != null ? mf.sharedMesh : null;
                if (mesh == null) return new Bounds(transform.position, Vector3.zero);
                Bounds local = mesh.bounds;
                Matrix4x4 m = transform.localToWorldMatrix;
                Vector3 c = m.MultiplyPoint(local.center);
                var b = new Bounds(c, Vector3.zero);
                Vector3 e = local.extents;
                for (int i = 0; i < 8; i++)
                    b.Encapsulate(m.MultiplyPoint(local.center + new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z)));
                return b;
            }
        }

        // Seen by an enabled camera whose culling mask holds this layer and whose view box overlaps the bounds.
        public bool isVisible
        {
            get
            {
                if (!m_Enabled || !gameObject.activeInHierarchy) return false;
                Bounds b = bounds;
                foreach (var cam in Camera.allCameras)
                    if ((cam.cullingMask & (1 << gameObject.layer)) != 0 && cam.Sees(b)) return true;
                return false;
            }
        }
    }

    public class MeshRenderer : Renderer { }

    public class ParticleSystemRenderer : Renderer { }

    public class MeshFilter : Component
    {
        [SerializeField] Mesh m_Mesh;
        [System.NonSerialized] bool mOwnsMesh;

        public Mesh sharedMesh { get { return m_Mesh; } set { m_Mesh = value; mOwnsMesh = false; } }

        // As in Unity: reading gives this filter its own mesh (a new one when none is set).
        public Mesh mesh
        {
            get
            {
                if (m_Mesh == null) m_Mesh = new Mesh();
                else if (!mOwnsMesh) m_Mesh = m_Mesh.Copy();
                mOwnsMesh = true;
                return m_Mesh;
            }
            set { m_Mesh = value; mOwnsMesh = true; }
        }
    }
}
