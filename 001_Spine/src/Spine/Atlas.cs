/*
 * Declares enums for texture format, filter and wrap mode, and a loader interface that loads an
 * AtlasPage's texture from a path and unloads a texture object.
 */
namespace Spine {
	public enum Format {
		Alpha,
		Intensity,
		LuminanceAlpha,
		RGB565,
		RGBA4444,
		RGB888,
		RGBA8888
	}

	public enum TextureFilter {
	    Nearest, Linear, MipMap, MipMapNearestNearest, MipMapLinearNearest, MipMapNearestLinear, MipMapLinearLinear
	}

	public enum TextureWrap {
	    MirroredRepeat, ClampToEdge, Repeat
	}

	public interface TextureLoader {
	    void Load (AtlasPage page, string path);
	    void Unload (object texture);
	}
}
