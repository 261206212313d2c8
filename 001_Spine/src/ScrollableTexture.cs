/*
 * Builds one quad of a given size whose UVs tile the texture at its on-screen texel scale, then
 * shifts those UVs by _velocity each time update is called. setSize must be called first; until
 * then, update does nothing.
 */
using UnityEngine;

public class ScrollableTexture : MonoBehaviour {
	public Vector2 _velocity = new Vector2(0.0f, 1.0f);
	public float _vSize = 10.0f;

	Vector2 mOffset = Vector2.zero;
	Vector2 mSize = Vector2.zero;

	float mHuvDist, mVuvDist;

	bool mInitialized = false;

	public Vector2 getSize() {
		return mSize;
	}

	public void setSize(float width, float height) {
		tk2dCamera cam = tk2dCamera.CameraForLayer(gameObject.layer);
		float worldWidthAt1m = cam.GetSizeAtDistance(transform.position.z - cam.transform.position.z);
		
		Texture2D textureInfo = GetComponent<Renderer>().material.mainTexture as Texture2D;

		float halfWidth = width*0.5f;
		float halfHeight = height*0.5f;

		mSize.x = width;
		mSize.y = height;
		Mesh mesh = new Mesh();
		Vector3[] vertices = new Vector3[4];
		vertices[0] = new Vector3(-halfWidth, -halfHeight, 0.0f);
		vertices[1] = new Vector3(-halfWidth, halfHeight, 0.0f);
		vertices[2] = new Vector3(halfWidth, halfHeight, 0.0f);
		vertices[3] = new Vector3(halfWidth, -halfHeight, 0.0f);
		
		// The UV span is the world size divided by texture pixels times the camera size factor. So
		// a quad twice as wide as the texture's on-screen width gets a U range of 2 and repeats
		// the texture under a repeating wrap mode.
		mHuvDist = width/(textureInfo.width*worldWidthAt1m);
		mVuvDist = height/(textureInfo.height*worldWidthAt1m);
		
		Vector2[] uvs = new Vector2[4];
		uvs[0] = new Vector3(0.0f, 0.0f, 0.0f);
		uvs[1] = new Vector3(0.0f, mVuvDist, 0.0f);
		uvs[2] = new Vector3(mHuvDist, mVuvDist, 0.0f);
		uvs[3] = new Vector3(mHuvDist, 0.0f, 0.0f);
		
		Color[] colors = new Color[4];
		for (int i = 0; i < 4; i++)  {  colors[i] = Color.white;  }
		
		// The two triangles 0-1-2 and 2-3-0 cover the vertices in the order bottom-left, top-left,
		// top-right, bottom-right.
		int[] indices = new int[6];
		indices[0] = 0;
		indices[1] = 1;
		indices[2] = 2;
		indices[3] = 2;
		indices[4] = 3;
		indices[5] = 0;
		
		mesh.vertices = vertices;
		mesh.uv = uvs;
		mesh.colors = colors;
		mesh.triangles = indices;
		
		GetComponent<MeshFilter>().mesh = mesh;

		mInitialized = true;
	}

	public void update() {
		if(!mInitialized)
			return;

		// The offset accumulates without wrapping. Only the UVs are replaced, so the vertices
		// built in setSize are kept.
		mOffset += Time.deltaTime*_velocity;
		
		Vector2[] uvs = new Vector2[4];
		uvs[0] = new Vector3(0.0f + mOffset.x, 0.0f + mOffset.y, 0.0f);
		uvs[1] = new Vector3(0.0f + mOffset.x, mVuvDist + mOffset.y, 0.0f);
		uvs[2] = new Vector3(mHuvDist + mOffset.x, mVuvDist + mOffset.y, 0.0f);
		uvs[3] = new Vector3(mHuvDist + mOffset.x, 0.0f + mOffset.y, 0.0f);
		
		GetComponent<MeshFilter>().mesh.uv = uvs;
	}
}
