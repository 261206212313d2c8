/*
 * Sends the gameplay and background cameras into one point-filtered render texture, which is shown
 * on a quad through a material built from _shader. The quad is scaled to fill the view of the
 * camera that renders its layer. Each frame a wrapping angle is passed to the shader as "yAngle",
 * with "maxYDisplacement" set once at start.
 */
using UnityEngine;

public class RenderTest : MonoBehaviour 
{
	public Camera _gameplayCamera;
	public Camera _backgroundCamera;
	public Shader _shader;
	public GameObject _quad;

	private RenderTexture mTexture;
	private Material mMaterial;
	private float mAngle;

	public float MaxVerticalDisplacement = 0.007f;
	public float DisplaceVelocity = 3.0f;

	// Use this for initialization
	void Start () 
	{
		mTexture = new RenderTexture(_gameplayCamera.pixelWidth, _gameplayCamera.pixelHeight, 0);
		mTexture.filterMode = FilterMode.Point;
		mTexture.anisoLevel = 0;
		mTexture.depth = 0;
		mTexture.enableRandomWrite = false;
		mTexture.generateMips = false;
		mTexture.format = RenderTextureFormat.ARGB32;
		_gameplayCamera.targetTexture = mTexture;
		_backgroundCamera.targetTexture = mTexture;

		mMaterial = new Material(_shader);
		mMaterial.mainTexture = mTexture;
		_quad.GetComponent<Renderer>().material = mMaterial;

		Camera cam = tk2dCamera.CameraForLayer(_quad.layer).GetComponent<Camera>();
		// The world-space gap between viewport corners (0,0) and (1,1) gives the quad's width and
		// height.
		Vector3 hBorderTopRight = cam.ViewportToWorldPoint(new Vector3(1f, 1f, 0));
		Vector3 hBorderBottomLeft = cam.ViewportToWorldPoint(new Vector3(0, 0, 0));

		_quad.transform.localScale = new Vector3(Mathf.Abs(hBorderTopRight.x - hBorderBottomLeft.x) , Mathf.Abs(hBorderTopRight.y - hBorderBottomLeft.y) , 1);
		_quad.transform.localPosition = new Vector3(0,0,_quad.transform.localPosition.z);

		// A random starting phase keeps the displacement from beginning at the same point each
		// time.
		mAngle = Random.Range(0.0f, Mathf.PI * 2.0f);
		mMaterial.SetFloat("maxYDisplacement", MaxVerticalDisplacement);
	}

	private Camera createCamera(string camName, Camera origCam)
	{
		// Creates a new GameObject with a Camera and copies every setting from origCam onto it.
		GameObject camGO = new GameObject(camName, new System.Type[]{typeof(Camera)});
		Camera cam = camGO.GetComponent<Camera>();
		cam.CopyFrom(origCam);

		return cam;
	}

	// Update is called once per frame
	void Update () 
	{
		// Wraps the angle into [0, 2π). For example, at 60 fps with DisplaceVelocity 3 the angle
		// grows by 0.05 per frame, so a full cycle takes about 2.1 seconds.
		mAngle = (mAngle + Time.deltaTime * DisplaceVelocity) % (Mathf.PI * 2.0f);

		mMaterial.SetFloat("yAngle", mAngle);
	}
}
