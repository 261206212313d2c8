/*
 * Sets per-character alpha on a tk2dTextMesh by writing vertex colours, 4 per character quad. The
 * indexed overload makes characters before `index` opaque white, `index` itself take `alpha`, and
 * later ones invisible. The other overload gives every vertex the text colour with the given
 * alpha. Both can reuse a caller's colour array.
 */
using UnityEngine; 

public static class tk2dTextMeshExtensions
{
	private static void setColor(UnityEngine.Color[] colors, int index, UnityEngine.Color color)
	{
		// Each character uses 4 vertices, so character 3 starts at vertex 12.
		int offset = index << 2;
		for (int i = 0; i < 4; ++i)
		{
			colors[offset + i] = color;
		}
	}
	
	public static void setMeshAlpha(this tk2dTextMesh textMesh, int index, float alpha, UnityEngine.Color[] colors = null)
	{
		UnityEngine.Mesh mesh = textMesh.getMesh();
		if (colors == null)
		{
			colors = mesh.colors;
		}
		int len = colors.Length >> 2;

		UnityEngine.Color c = new UnityEngine.Color(1, 1, 1, 1);
		// E.g. index 2 with 5 characters: characters 0 and 1 become opaque white, 2 gets alpha,
		// and 3 and 4 become transparent.
		for (int i = Mathf.Min(index, len)-1; i >= 0; i--)
		{
			setColor(colors, i, c);
		}
		if (index < len)
		{
			c.a = alpha;
			setColor(colors, index, c);
		}
		c.a = 0;
		for (int i = index+1; i < len; i++)
		{
			setColor(colors, i, c);
		}

		// The array is assigned back to the mesh, because changes to it alone do not reach the
		// mesh.
		mesh.colors = colors;
	}

	public static void setMeshAlpha(this tk2dTextMesh textMesh, float alpha, UnityEngine.Color[] colors = null)
	{
		UnityEngine.Mesh mesh = textMesh.getMesh();
		if (colors == null)
		{
			colors = mesh.colors;
		}

		UnityEngine.Color c = textMesh.color;
		c.a = alpha;
		for (int i = colors.Length-1; i >= 0; i--)
		{
			colors[i] = c;
		}

		mesh.colors = colors;
	}
}
