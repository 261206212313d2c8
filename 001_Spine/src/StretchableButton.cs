/*
 * Sizes a button's background to its text plus a margin and keeps its box collider matching the
 * background. Widths can only be raised afterwards, through setMinimumWidth, which MessageBox uses
 * to equalise a row.
 */
using UnityEngine;

public class StretchableButton : MonoBehaviour
{
    public GameObject Content;
    public ColorMesh Background;
    public tk2dTextMesh Text;

    public float _extraOffsetWidth = 0.1f;

    public void setText(string text)
    {
        Text.text = text;
        Text.Commit();
        fit();
    }

    private void fit()
    {
        // The width comes from the renderer bounds of the content, so only the background's x
        // scale follows the text.
        Bounds bounds = Utils.GetRendererBoundsInChildren(Content.transform, Content.transform);
        Vector3 backgroundScale = Background.transform.localScale;
        backgroundScale.x = bounds.size.x + _extraOffsetWidth;
        Background.transform.localScale = backgroundScale;
        fixColliderBounds();
    }

    private void fixColliderBounds()
    {
        if (GetComponent<Collider>() == null)
        {
            // Without a collider only the visuals resize; a collider that is not a BoxCollider
            // makes the cast below null.
            return;
        }

        BoxCollider boxCollider = GetComponent<Collider>() as BoxCollider;
        boxCollider.size = Background.transform.localScale;
        boxCollider.center = Background.transform.localPosition;
    }

    public float getWidth()
    {
        return Background.transform.localScale.x;
    }

    public void setMinimumWidth(float size)
    {
        Vector3 scale = Background.transform.localScale;
        // Only grows: a width of 1.2 with a minimum of 2 becomes 2, and with a minimum of 1 stays
        // 1.2.
        scale.x = Mathf.Max(size, scale.x);
        Background.transform.localScale = scale;
        fixColliderBounds();
    }
}
