using UnityEngine;

public class GenericDialogButton : MonoBehaviour {
    public tk2dTextMesh[] _texts;
    public UnityEngine.GameObject[] _gamepadObjects;
    public tk2dSlicedSprite[] _sprites;

    public float ExtraWidth;
    public float MinWidth;

    /// <summary>
    /// Sizes the button to the largest estimated bounds over all its text meshes, but never
    /// narrower than MinWidth.
    /// </summary>
    public void setText(string text) {
        Vector2 bestSize = new Vector2(MinWidth, 0.0f);

        foreach (tk2dTextMesh textMesh in _texts) {
            textMesh.text = text;
            Bounds bounds = textMesh.GetEstimatedMeshBoundsForString(text);
            bestSize.x = Mathf.Max(bounds.size.x, bestSize.x);
            bestSize.y = Mathf.Max(bounds.size.y, bestSize.y);
        }
        setSpritesSize(bestSize);
    }

    public void setGamepad(bool enabled) {
        foreach (GameObject obj in _gamepadObjects) {
            obj.SetActive(enabled);
        }
    }

    /// <summary>
    /// Converts the width to sprite units by dividing by texelSize and adds ExtraWidth. Each
    /// gamepad object's x is then scaled by the new-to-old width ratio: old 100, x 40, new 150
    /// gives x 60. Each sprite index needs a matching _gamepadObjects entry.
    /// </summary>
    private void setSpritesSize(Vector2 size) {
        for (int i = _sprites.Length - 1; i >= 0; --i) {
            float oldWidth = _sprites[i].dimensions.x;

            _sprites[i].dimensions = new Vector2(size.x / _sprites[i].GetCurrentSpriteDef().texelSize.x + ExtraWidth, _sprites[i].dimensions.y);
            Vector3 pos = _gamepadObjects[i].transform.localPosition;
            pos.x = _sprites[i].dimensions.x * pos.x / oldWidth;
            _gamepadObjects[i].transform.localPosition = pos;
        }
        // The collider takes the text width without ExtraWidth and is re-centred; getSize reports
        // it.
        BoxCollider col = GetComponent<BoxCollider>();
        Vector3 colSize = col.size;
        colSize.x = size.x;
        col.size = colSize;
        col.center = Vector3.zero;
    }

    /// <summary>
    /// GenericDialog uses this size to place buttons vertically.
    /// </summary>
    public Vector2 getSize() {
        return GetComponent<BoxCollider>().size;
    }
}
