/*
 * Builds a horizontal three-part quad strip with a left cap, a middle and a right cap, and can cut
 * its visible length to a fraction of the full width. setSize must run first. It splits the
 * texture's U range by the left and right ratios, converts each cap to its share of the world
 * width, and places the column x positions by anchor. updateRatio rebuilds the mesh up to mRatio
 * of the width, and updateColor recolors the existing vertices.
 */
using UnityEngine;

public class ScalableTexture : MonoBehaviour {
	const int MaxPartCount = 3;

	public enum AnchorType {
		Center = 0,
		Left = 1,
		Right = 2,
	}
	
	public AnchorType _anchorType;
	public float _leftTexRatio = 0.25f;
	public float _rightTexRatio = 0.25f;

	private Vector2 mMinUV, mMaxUV;
	private Vector2 mSize;

	/// <summary>
	/// These hold four column boundaries for three parts: texture U, local x, and each part's
	/// fraction of the total width (index 0 holds 0).
	/// </summary>
	float[] mTexXCoords = new float[MaxPartCount + 1];
	float[] mXPos = new float[MaxPartCount + 1];
	float[] mRatios = new float[MaxPartCount + 1];

	public Vector2 minUV { get { return mMinUV; } }
	public Vector2 maxUV { get { return mMaxUV; } }
	public Vector2 size { get { return mSize; } }

	private Color mColor = Color.white;
	public Color color {
		get { return mColor; }
		set {
			if(value == mColor)
				return;
			
			mColor = value;
			updateColor();
		}
	}

	private float mRatio = 1.0f;
	/// <summary>
	/// Setting ratio rebuilds the mesh only when the value changes beyond approximate equality;
	/// setRatio can store a value without rebuilding.
	/// </summary>
	public float ratio {
		get { return mRatio; }
		set {
			if(Utils.approximately(value, mRatio))
				return;

			mRatio = value;
			updateRatio();
		}
	}

	public void setRatio(float ratio, bool update) {
		mRatio = ratio;
		if(update)
			updateRatio();
	}

	public void setSize(Vector2 size, Vector2 minUV, Vector2 maxUV) {
		mSize = size;
		mMinUV = minUV;
		mMaxUV = maxUV;

		var tex = GetComponent<Renderer>().material.mainTexture as Texture2D;

		tk2dCamera cam = tk2dCamera.CameraForLayer(gameObject.layer);
		float worldWidthAt1m = cam.GetSizeAtDistance(transform.position.z - cam.transform.position.z);

		float texWidth = mMaxUV.x - mMinUV.x;
		mTexXCoords[0] = mMinUV.x;
		mTexXCoords[1] = mMinUV.x + _leftTexRatio*texWidth;
		mTexXCoords[2] = mMaxUV.x - _rightTexRatio*texWidth;
		mTexXCoords[3] = mMaxUV.x;

		mRatios[0] = 0.0f;
		// A cap's fraction is its U span times the texture width in pixels times the camera size
		// factor at this depth, divided by the total width. For example, 0.25 of a full 64-pixel
		// range is 16 px; at a factor of 0.01 over width 1.0, that gives 0.16. The middle part
		// takes what is left.
		mRatios[1] = (mTexXCoords[1] - mTexXCoords[0])*tex.width*worldWidthAt1m / mSize.x;
		mRatios[3] = (mTexXCoords[3] - mTexXCoords[2])*tex.width*worldWidthAt1m / mSize.x;
		mRatios[2] = 1.0f - mRatios[1] - mRatios[3];

		switch(_anchorType) {
			case AnchorType.Left: mXPos[0] = 0.0f; break;
			case AnchorType.Center: mXPos[0] = -mSize.x * 0.5f; break;
			case AnchorType.Right: mXPos[0] = -mSize.x; break;
		}
		// Each column is the previous one plus its part's share; afterwards the last column is set
		// exactly to start + width.
		for(int n = 0; n < MaxPartCount; n++) {
			mXPos[n + 1] = mXPos[n] + mRatios[n + 1]*mSize.x; 
		}
		mXPos[MaxPartCount] = mXPos[0] + mSize.x;
	}

	/// <summary>
	/// This walks parts 1 and 2, subtracting each full part until the remainder fits. With
	/// fractions 0.2, 0.6, 0.2 and ratio 0.5, part 1 is consumed (0.3 left) and partCount becomes
	/// 2. If neither part fits, all three are used.
	/// </summary>
	void updateRatio() {
		float usedRatio = mRatio;

		int partCount = MaxPartCount;

		for(int n = 1; n < MaxPartCount; n++) {
			if(usedRatio <= mRatios[n]) {
				partCount = n;
				break;
			}

			usedRatio -= mRatios[n];
		}

		int vertsCount = (partCount + 1)*2; // 2 for left, 2 for right.

		float ymult = mSize.y * 0.5f;
		Vector3[] newVerts = new Vector3[vertsCount];
		Vector2[] newUVs = new Vector2[vertsCount];
		for(int p = 0; p < partCount; p++) {
			newVerts[p*2] = new Vector3(mXPos[p], -ymult, 0.0f);
			newVerts[p*2 + 1] = new Vector3(mXPos[p], ymult, 0.0f);

			newUVs[p*2] = new Vector2(mTexXCoords[p], mMinUV.y);
			newUVs[p*2 + 1] = new Vector2(mTexXCoords[p], mMaxUV.y);
		}

		// Use the last part to slightly modify the size of the textured area to get the exact size.
		usedRatio /= mRatios[partCount];
		// The remainder as a fraction of the last part (0.3/0.6 = 0.5 in the example) places the
		// final column and its U halfway across that part, so the texture is clipped rather than
		// squeezed.
		float xPos = mXPos[partCount - 1] + (mXPos[partCount] - mXPos[partCount - 1])*usedRatio;
		newVerts[vertsCount - 2] = new Vector3(xPos, -ymult, 0.0f);
		newVerts[vertsCount - 1] = new Vector3(xPos, ymult, 0.0f);

		float texPos = mTexXCoords[partCount - 1] + (mTexXCoords[partCount] - mTexXCoords[partCount - 1])*usedRatio;
		newUVs[vertsCount - 2] = new Vector2(texPos, mMinUV.y);
		newUVs[vertsCount - 1] = new Vector2(texPos, mMaxUV.y);

		// Fill color array.
		Color[] newColors = new Color[vertsCount];
		for(int n = 0; n < vertsCount; n++)
			newColors[n] = mColor;

		int trianglesCount = 6*partCount;
		int[] newIndices = new int[trianglesCount];

		int vi = 0;
		// Each part becomes two triangles from its bottom-left, top-left, top-right and
		// bottom-right vertices.
		for(int ii = 0; ii < trianglesCount; ii += 6) {

			newIndices[ii] = vi;
			newIndices[ii + 1] = vi + 1;
			newIndices[ii + 2] = vi + 3;
			
			newIndices[ii + 3] = vi + 3;
			newIndices[ii + 4] = vi + 2;
			newIndices[ii + 5] = vi;

			vi += 2;
		}

		Mesh newMesh = new Mesh();
		newMesh.vertices = newVerts;
		newMesh.uv = newUVs;
		newMesh.colors = newColors;
		newMesh.triangles = newIndices;
		
		GetComponent<MeshFilter>().mesh = newMesh;
	}

	/// <summary>
	/// Only the color array is replaced and the vertices stay as they are, so this relies on a mesh
	/// already built by updateRatio.
	/// </summary>
	void updateColor() {
		Mesh mesh = GetComponent<MeshFilter>().mesh;

		int vertsCount = mesh.colors.Length;
		Color[] newColors = new Color[vertsCount];
		for(int n = 0; n < vertsCount; n++)
			newColors[n] = mColor;

		mesh.colors = newColors;
	}
}
