/*
 * Draws a unit quad and animates shader parameters on its material to displace it like smoke.
 * Start builds the mesh and randomizes the phase so copies do not move in step. Update then
 * advances a horizontal offset and a wrapping angle.
 */
using UnityEngine;

public class SmokeDisplacer : MonoBehaviour {
	public Vector2 DisplaceVelocity = new Vector2(0.01f, 3);
	public float MaxVerticalDisplacement = 0.007f;
	
	private float mXOffset;
	private float mAngle;
	private Mesh mMesh;
	
	void Start() {
		createMesh();
		GetComponent<Renderer>().material.SetFloat("maxYDisplacement", MaxVerticalDisplacement);
		mAngle = Random.Range(0, 2*Mathf.PI);
		
		mXOffset = DisplaceVelocity.x*100;
		// The starting offset lies between 0 and 100 times the x speed; with the default 0.01 that
		// is 0 to 1.
		mXOffset = Random.Range(Mathf.Min(0, mXOffset), Mathf.Max(0, mXOffset));
	}
	
	void Update() {
		mXOffset += Time.deltaTime * DisplaceVelocity.x;
		GetComponent<Renderer>().material.SetFloat("xOffset", mXOffset);
		
		// Wrapping keeps the angle in [0, 2π).
		mAngle = (mAngle + Time.deltaTime*DisplaceVelocity.y) % (2*Mathf.PI);
		GetComponent<Renderer>().material.SetFloat("yAngle", mAngle);
	}
	
	void createMesh() {
		mMesh = new Mesh();
		Vector3[] verts = new Vector3[4];
		verts[0] = new Vector3(-0.5f, -0.5f, 0);
		verts[1] = new Vector3(-0.5f, 0.5f, 0);
		verts[2] = new Vector3(0.5f, 0.5f, 0);
		verts[3] = new Vector3(0.5f, -0.5f, 0);
		
		Vector2[] uv = new Vector2[4];
		uv[0] = new Vector2(0, 0);
		uv[1] = new Vector2(0, 1);
		uv[2] = new Vector2(1, 1);
		uv[3] = new Vector2(1, 0);
		
		Color[] colors = new Color[4];
		for (int i=3;i>=0;i--) {
			colors[i] = Color.white;
		}
		
		// Two triangles, 0-3-2 and 2-1-0, cover the quad.
		int[] tris = new int[6];
		tris[0] = 0;
		tris[1] = 3;
		tris[2] = 2;
		tris[3] = 2;
		tris[4] = 1;
		tris[5] = 0;
		
		mMesh.vertices = verts;
		mMesh.triangles = tris;
		mMesh.colors = colors;
		mMesh.uv = uv;
		
		GetComponent<MeshFilter>().mesh = mMesh;
	}
}
