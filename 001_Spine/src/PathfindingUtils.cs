/*
 * Shortens a waypoint path in place: wherever an earlier point has a clear line to a later one,
 * with only the ground layer blocking, the points between them collapse into one direct hop. Both
 * overloads run the same steps.
 */
using UnityEngine;
using System.Collections.Generic;

public static class PathfindingUtils
{
    public static void smootPath(ref List<Vector2> path, Collider2D collider = null)
    {
        CheckVisibilityManager.CheckVisibility check = CheckVisibilityManager.checkVisibilityCreator(collider);
        check.layerMask = 1 << Utils.GroundLayer;

        // Working back from the end, the first j that sees i keeps one slot after j; for five
        // points with 0 seeing 4, the path becomes p0, p4 and i jumps to 0.
        for (int i = path.Count - 1; i > 1; i--)
        {
            for (int j = 0; j < i - 2; j++)
            {
                if (check.isVisible(path[j], path[i]))
                {
                    path[j + 1] = path[i];
                    path.RemoveRange(j + 2, i - (j + 2) + 1);
                    i = j;

                    break;
                }
            }
        }
    }

    public static void smootPath(ref List<Vector3> path, Collider2D collider = null)
    {
        CheckVisibilityManager.CheckVisibility check = CheckVisibilityManager.checkVisibilityCreator(collider);
        check.layerMask = 1 << Utils.GroundLayer;

        for (int i = path.Count - 1; i > 1; i--)
        {
            for (int j = 0; j < i - 2; j++)
            {
                if (check.isVisible(path[j], path[i]))
                {
                    path[j + 1] = path[i];
                    path.RemoveRange(j + 2, i - (j + 2) + 1);
                    i = j;

                    break;
                }
            }
        }
    }
}
