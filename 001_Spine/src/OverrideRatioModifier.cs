/*
 * Applies a one-time colour override to a set of target renderers when the scene starts, in edit
 * mode as well, and then removes its own GameObject.
 */
using UnityEngine;

[ExecuteInEditMode]
public class OverrideRatioModifier : MonoBehaviour
{
    public GameObject[] _targets;

    public Color _color;

    [HideInInspector, SerializeField]
    public string[] _targetNames;

    private void Start()
    {
        if (_targets != null)
        {
            foreach (GameObject targetObject in _targets)
            {
                if (targetObject == null)
                {
                    continue;
                }
                Renderer renderer = targetObject.GetComponent<Renderer>();
                if (renderer != null && renderer.material != null)
                {
                    // The colour's RGB goes to _OverrideColor with alpha forced to 1, and its
                    // alpha becomes the blend amount in _OverrideRatio; alpha 0.25 gives ratio
                    // 0.25. Reading renderer.material gives each target its own material instance,
                    // so the change is limited to these renderers.
                    renderer.material.SetVector("_OverrideColor", new Vector4(_color.r, _color.g, _color.b, 1));
                    renderer.material.SetFloat("_OverrideRatio", _color.a);
                }
            }
        }

        Destroy(gameObject);
    }
}
