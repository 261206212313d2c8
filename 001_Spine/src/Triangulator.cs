using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Splits a simple polygon (no self-crossings, either winding) into triangles by ear clipping.
/// The triangles index the given points and are wound clockwise.
/// </summary>
public class Triangulator
{
    private Vector2[] mPoints;

    public Triangulator(Vector2[] points)
    {
        mPoints = points;
    }

    public int[] Triangulate()
    {
        List<int> triangles = new List<int>();
        int count = mPoints.Length;
        if (count < 3)
        {
            return triangles.ToArray();
        }

        // Work on a counter-clockwise list of indices, so an ear is a left (convex) turn.
        List<int> remaining = new List<int>(count);
        bool counterClockwise = getArea() > 0;
        for (int i = 0; i < count; i++)
        {
            remaining.Add(counterClockwise ? i : count - 1 - i);
        }

        // Each pass around the polygon must clip one ear; a pass without one means the polygon is
        // degenerate or crosses itself, and what is left is dropped.
        int fails = 0;
        int v = 0;
        while (remaining.Count > 3 && fails < remaining.Count)
        {
            int n = remaining.Count;
            int prev = remaining[(v + n - 1) % n];
            int curr = remaining[v % n];
            int next = remaining[(v + 1) % n];

            if (isEar(prev, curr, next, remaining))
            {
                addTriangle(triangles, prev, curr, next);
                remaining.RemoveAt(v % n);
                fails = 0;
            }
            else
            {
                v++;
                fails++;
            }
            v %= remaining.Count;
        }

        if (remaining.Count == 3)
        {
            addTriangle(triangles, remaining[0], remaining[1], remaining[2]);
        }

        return triangles.ToArray();
    }

    /// <summary>
    /// Twice the signed area (shoelace): positive for a counter-clockwise polygon.
    /// </summary>
    private float getArea()
    {
        float area = 0;
        for (int i = 0, j = mPoints.Length - 1; i < mPoints.Length; j = i++)
        {
            area += mPoints[j].x * mPoints[i].y - mPoints[i].x * mPoints[j].y;
        }
        return area;
    }

    private float cross(Vector2 a, Vector2 b, Vector2 c)
    {
        return (b.x - a.x) * (c.y - a.y) - (b.y - a.y) * (c.x - a.x);
    }

    private bool isEar(int prev, int curr, int next, List<int> remaining)
    {
        Vector2 a = mPoints[prev];
        Vector2 b = mPoints[curr];
        Vector2 c = mPoints[next];

        // A reflex or flat corner is not an ear.
        if (cross(a, b, c) <= Mathf.Epsilon)
        {
            return false;
        }

        // No other vertex may lie inside (or on) the ear.
        foreach (int other in remaining)
        {
            if (other == prev || other == curr || other == next)
            {
                continue;
            }
            Vector2 p = mPoints[other];
            if (cross(a, b, p) >= 0 && cross(b, c, p) >= 0 && cross(c, a, p) >= 0)
            {
                return false;
            }
        }
        return true;
    }

    private void addTriangle(List<int> triangles, int a, int b, int c)
    {
        // The corners come counter-clockwise; Unity shows clockwise triangles to the camera.
        triangles.Add(a);
        triangles.Add(c);
        triangles.Add(b);
    }
}
