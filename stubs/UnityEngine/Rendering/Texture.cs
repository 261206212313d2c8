// Stand-in for the Unity engine (UnityEngine): Texture, Texture2D, RenderTexture, Sprite (sizes and settings only, no pixels).
namespace UnityEngine
{
    public enum FilterMode { Point = 0, Bilinear = 1 }
    public enum TextureFormat { RGB24 = 3 }
    public enum RenderTextureFormat { ARGB32 = 0 }

    public class Texture : Object
    {
        [SerializeField] protected int m_Width, m_Height;
        [SerializeField] FilterMode m_FilterMode = FilterMode.Bilinear;
        [SerializeField] int m_AnisoLevel = 1;

        public int width { get { return m_Width; } set { m_Width = value; } }
        public int height { get { return m_Height; } set { m_Height = value; } }
        public FilterMode filterMode { get { return m_FilterMode; } set { m_FilterMode = value; } }
        public int anisoLevel { get { return m_AnisoLevel; } set { m_AnisoLevel = value; } }
    }

    public class Texture2D : Texture
    {
        Texture2D() { }
        /// <summary>
        /// The format and mipmap arguments are ignored here, whereas Unity's Texture2D keeps them
        /// and reports them through format and mipmapCount.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipmap) { m_Width = width; m_Height = height; }

        // No pixels are kept: reading the screen and uploading are accepted and do nothing.
        public void ReadPixels(Rect source, int destX, int destY) { }
        public void Apply() { }
    }

    public class RenderTexture : Texture
    {
        RenderTexture() { }
        public RenderTexture(int width, int height, int depth) { m_Width = width; m_Height = height; this.depth = depth; }

        public int depth { get; set; }
        public bool enableRandomWrite { get; set; }
        public bool generateMips { get; set; }
        public RenderTextureFormat format { get; set; }
    }

    public class Sprite : Object { Sprite() { } }
}
