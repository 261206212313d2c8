// Replaces 2D Toolkit: sprites, sprite definitions and collections, sprite animator.
// The art is absent: a collection answers any sprite name with a blank definition of that name
// (1 x 1 units, 100 pixels a unit), added once so its id stays the same. Sprites keep colour,
// scale, anchor, dimensions and clip rect, and put a quad of their bounds into their MeshFilter
// so that renderer bounds and visibility work.
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class tk2dSpriteDefinition
{
    public string name = "";
    public Vector3[] boundsData = { Vector3.zero, new Vector3(1f, 1f, 0f) };          // centre, size
    public Vector3[] untrimmedBoundsData = { Vector3.zero, new Vector3(1f, 1f, 0f) };
    public Vector2 texelSize = new Vector2(0.01f, 0.01f);                             // units a pixel
    public Vector2[] uvs = { new Vector2(0f, 0f), new Vector2(1f, 0f), new Vector2(0f, 1f), new Vector2(1f, 1f) };

    public Bounds GetBounds() { return new Bounds(boundsData[0], boundsData[1]); }
    public Bounds GetUntrimmedBounds() { return new Bounds(untrimmedBoundsData[0], untrimmedBoundsData[1]); }
}

public class tk2dSpriteCollectionData : ScriptableObject
{
    public string spriteCollectionName = "placeholder";
    public tk2dSpriteDefinition[] spriteDefinitions = new tk2dSpriteDefinition[0];
    public Material[] materials = { new Material((Shader)null) };
    public float halfTargetHeight = 50f;   // half the pixels a unit of the blank art
    [NonSerialized] Dictionary<string, int> mIds;

    static tk2dSpriteCollectionData sPlaceholder;
    // The collection of sprites and tile maps that name none.
    internal static tk2dSpriteCollectionData Placeholder
    {
        get { return sPlaceholder != null ? sPlaceholder : (sPlaceholder = new tk2dSpriteCollectionData { name = "placeholder" }); }
    }

    // The id of the definition with that name; a blank one is added for a name not yet known.
    public int GetSpriteIdByName(string name)
    {
        name = name ?? "";
        if (mIds == null || mIds.Count != spriteDefinitions.Length)
        {
            mIds = new Dictionary<string, int>();
            for (int i = spriteDefinitions.Length - 1; i >= 0; i--) mIds[spriteDefinitions[i].name] = i;
        }
        int id;
        if (!mIds.TryGetValue(name, out id))
        {
            id = spriteDefinitions.Length;
            Array.Resize(ref spriteDefinitions, id + 1);
            spriteDefinitions[id] = new tk2dSpriteDefinition { name = name };
            mIds[name] = id;
        }
        return id;
    }

    // Tile maps index definitions by tile number: blank ones fill up to that id.
    internal void EnsureDefinitions(int count)
    {
        while (spriteDefinitions.Length < count) GetSpriteIdByName("tile_" + spriteDefinitions.Length);
    }
}

[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
public abstract class tk2dBaseSprite : MonoBehaviour
{
    public enum Anchor { LowerLeft, LowerCenter, LowerRight, MiddleLeft, MiddleCenter, MiddleRight, UpperLeft, UpperCenter, UpperRight }

    [SerializeField] protected tk2dSpriteCollectionData collection;
    [SerializeField] protected string _spriteName = "";   // the current sprite (prefabs name it here)
    [SerializeField] protected Color _color = Color.white;
    [SerializeField] protected Vector3 _scale = Vector3.one;
    [NonSerialized] Mesh mMesh;

    public tk2dSpriteCollectionData Collection
    {
        get { if (collection == null) collection = tk2dSpriteCollectionData.Placeholder; return collection; }
    }
    public Color color { get { return _color; } set { _color = value; Build(); } }
    public Vector3 scale { get { return _scale; } set { _scale = value; Build(); } }
    public tk2dSpriteDefinition CurrentSprite { get { int id = Collection.GetSpriteIdByName(_spriteName); return collection.spriteDefinitions[id]; } }
    public tk2dSpriteDefinition GetCurrentSpriteDef() { return CurrentSprite; }

    public void SetSprite(string spriteName) { _spriteName = spriteName; Build(); }

    // Local bounds of the sprite's mesh, scale included.
    public Bounds GetBounds()
    {
        Bounds b = LocalBounds();
        Vector3 c = Vector3.Scale(b.center, _scale), s = Vector3.Scale(b.size, _scale);
        return new Bounds(c, new Vector3(Mathf.Abs(s.x), Mathf.Abs(s.y), Mathf.Abs(s.z)));
    }

    protected virtual Bounds LocalBounds() { return CurrentSprite.GetBounds(); }

    // A rect of size (in pixels of the current sprite) placed by its anchor.
    protected Bounds AnchoredBounds(Vector2 pixels, Anchor anchor)
    {
        Vector2 texel = CurrentSprite.texelSize, size = new Vector2(pixels.x * texel.x, pixels.y * texel.y);
        int a = (int)anchor;
        var centre = new Vector3(size.x * (0.5f - 0.5f * (a % 3)), size.y * (0.5f - 0.5f * (a / 3)), 0f);
        return new Bounds(centre, size);
    }

    protected virtual void Awake() { Build(); }

    protected void Build()
    {
        var filter = GetComponent<MeshFilter>();
        if (filter == null) return;
        if (mMesh == null) mMesh = new Mesh { name = "tk2dSprite" };
        if (filter.sharedMesh != mMesh) filter.sharedMesh = mMesh;
        Bounds b = GetBounds();
        Vector3 lo = b.min, hi = b.max;
        mMesh.vertices = new[] { lo, new Vector3(hi.x, lo.y, 0f), new Vector3(lo.x, hi.y, 0f), new Vector3(hi.x, hi.y, 0f) };
        mMesh.uv = CurrentSprite.uvs;
        mMesh.colors = new[] { _color, _color, _color, _color };
        mMesh.triangles = new[] { 0, 2, 1, 2, 3, 1 };
    }
}

public class tk2dSprite : tk2dBaseSprite { }

public class tk2dSlicedSprite : tk2dBaseSprite
{
    [SerializeField] Vector2 _dimensions = new Vector2(50f, 50f);   // pixels
    [SerializeField] Anchor _anchor = Anchor.LowerLeft;

    public Vector2 dimensions { get { return _dimensions; } set { _dimensions = value; Build(); } }
    protected override Bounds LocalBounds() { return AnchoredBounds(_dimensions, _anchor); }
}

public class tk2dTiledSprite : tk2dBaseSprite
{
    [SerializeField] Vector2 _dimensions = new Vector2(50f, 50f);   // pixels
    [SerializeField] Anchor _anchor = Anchor.LowerLeft;

    public Vector2 dimensions { get { return _dimensions; } set { _dimensions = value; Build(); } }
    protected override Bounds LocalBounds() { return AnchoredBounds(_dimensions, _anchor); }
}

public class tk2dClippedSprite : tk2dBaseSprite
{
    [SerializeField] Vector2 _clipBottomLeft = Vector2.zero;   // fractions of the sprite
    [SerializeField] Vector2 _clipTopRight = Vector2.one;

    public Vector2 clipBottomLeft { get { return _clipBottomLeft; } set { _clipBottomLeft = value; Build(); } }
    public Vector2 clipTopRight { get { return _clipTopRight; } set { _clipTopRight = value; Build(); } }
    public Rect ClipRect
    {
        get { return new Rect(_clipBottomLeft.x, _clipBottomLeft.y, _clipTopRight.x - _clipBottomLeft.x, _clipTopRight.y - _clipBottomLeft.y); }
        set { _clipBottomLeft = new Vector2(value.xMin, value.yMin); _clipTopRight = new Vector2(value.xMax, value.yMax); Build(); }
    }

    protected override Bounds LocalBounds()
    {
        Bounds b = CurrentSprite.GetBounds();
        var lo = new Vector2(Mathf.Clamp01(_clipBottomLeft.x), Mathf.Clamp01(_clipBottomLeft.y));
        var hi = new Vector2(Mathf.Clamp(_clipTopRight.x, lo.x, 1f), Mathf.Clamp(_clipTopRight.y, lo.y, 1f));
        var r = new Bounds();
        r.SetMinMax(new Vector3(b.min.x + b.size.x * lo.x, b.min.y + b.size.y * lo.y, b.min.z),
                    new Vector3(b.min.x + b.size.x * hi.x, b.min.y + b.size.y * hi.y, b.max.z));
        return r;
    }
}

public class tk2dSpriteAnimator : MonoBehaviour
{
    // The clips' frames are art, which is absent: playing shows the sprite as it is.
    public void PlayFrom(float clipStartTime) { }
}
