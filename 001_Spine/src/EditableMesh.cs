/*
 * Abstract base for components whose mesh is rebuilt from an editable array of local points.
 */
using UnityEngine;

public abstract class EditableMesh : MonoBehaviour
{
    public Vector2[] _localPoints;

    public abstract int getMinPointCount();
    public abstract void updateMesh();
}
