/*
 * Scatters copies of randomly chosen prefabs along the polyline of _localPoints, one every
 * _objectDistance world units, as children of this object. updateMesh destroys the previous
 * children and walks each segment in turn. It carries the leftover distance into the next segment,
 * so spacing stays even across corners. With _closeLine set, an extra segment joins the last point
 * to the first; otherwise optional start and end prefabs replace the first and last objects.
 */
using UnityEngine;

public class ObjectPolyLine : EditableMesh {
    public GameObject[] _prefabs;
    public GameObject _startPrefab;
    public GameObject _endPrefab;
    public bool _closeLine;
    public float _objectDistance = .5f;
    public bool _rotateAlongPath;
    public float _baseAngle = 0;

    void Start () {

    }

    public override int getMinPointCount() {
        return 3;
    }

    public override void updateMesh() {
        removeAllChildren();

        // Nothing is placed without prefabs or when the spacing is .01 or less.
        if (_prefabs == null || _prefabs.Length <= 0 || _objectDistance <= .01f) {
            return;
        }

        int length = _localPoints.Length;
        int loopFixedLength = length;

        if (_closeLine) {
            length++;
        }

        float distanceLeft = 0;

        for (int i = 0; i < length - 1; i++) {
            // i == length - 2 marks the final segment, which for a closed line is the wrap back to
            // point 0.
            distanceLeft = fillObjects(i == 0, i == length - 2, distanceLeft, _localPoints[i], _localPoints[(i + 1) % loopFixedLength]);
        }
    }

    private void removeAllChildren() {
        for (int i = transform.childCount - 1; i >= 0; i--) {
            // Destroy takes effect at the end of the frame, so the old children still exist during
            // this call.
            Destroy(transform.GetChild(i).gameObject);
        }
    }

    /// <summary>
    /// offset is how far into this segment the next object goes, and the return value is the offset
    /// for the next segment. For example, with length 1.2, offset .3 and spacing .5, objects go at
    /// .3 and .8 and the method returns .1.
    /// </summary>
    private float fillObjects(bool first, bool last, float offset, Vector2 start, Vector2 end) {
        start = transform.TransformPoint(start);
        end = transform.TransformPoint(end);

        Vector2 dir = end - start;
        float length = dir.magnitude;

        dir /= length;

        if (offset > length) {
            // A segment shorter than the offset gets no object and passes the remaining distance
            // on.
            return offset - length;
        }

        Vector2 pos = start + dir * offset;
        float soFar;

        for (soFar = offset; soFar <= length; soFar += _objectDistance) {
            GameObject foo = _prefabs[Random.Range(0, _prefabs.Length)];

            if (!_closeLine) {
                if (first && _startPrefab != null && Utils.approximately(soFar, offset)) {
                    foo = _startPrefab;
                }
                else if (last && _endPrefab != null && soFar + _objectDistance > length) {
                    foo = _endPrefab;
                }
            }

            GameObject copy = Instantiate(foo) as GameObject;
            copy.transform.parent = transform;
            copy.transform.position = new Vector3(pos.x, pos.y, transform.position.z);
            copy.SetActive(true);
            

            if (_rotateAlongPath) {
                // The angle is the segment direction in degrees plus _baseAngle.
                float angle = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg + _baseAngle;

                copy.transform.Rotate(new Vector3(0, 0, 1), angle);
            }

            pos += dir * _objectDistance;
        }

        return soFar - length;
    }
}
