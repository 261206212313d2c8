/*
 * Copies three inspector colors into shader color properties of the renderer's material once, on
 * Awake.
 */
using UnityEngine;

public class Fire : MonoBehaviour{
	public Color	_outer, _inner, _middle;
	void Awake(){
		var red = GetComponent<Renderer>();
		var mat = red.material;
		mat.SetColor("_OuterColor",_outer);
		mat.SetColor("_InnerColor",_inner);
		mat.SetColor("_Middle",_middle);
		red.material = mat;
	}
}
