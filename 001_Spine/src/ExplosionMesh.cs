/*
 * Draws a short-lived explosion as a triangle fan around a center point, tinted from a center
 * color to an outer color, with a looping texture animation and a fade-in, hold, fade-out alpha
 * sequence. Callers set the center with setCenter, add outline points with addPoint, then call
 * buildMesh, which builds the fan and enters the FadeIn state. Each fixedUpdate advances the
 * texture frame and the phase timer. When FadeOut ends the state becomes Done and shouldDestroy
 * returns true. The fade is carried by the material's _Alpha property, separate from the
 * per-vertex colors.
 */
using UnityEngine;
using System.Collections.Generic;

public class ExplosionMesh : UpdatableObject {
    /// <summary>
    /// Phases run in declared order; each phase's duration is loaded into mTimeLeft when it is
    /// entered.
    /// </summary>
    private enum ExplosionState {
        FadeIn, Stay, FadeOut, Done
    }

    public float SecondsPerFrame = .1f;
    public float CenterAlpha = .9f;
    public float OuterAlpha = 0;
    public Color CenterColor = Color.yellow;
    public Color OuterColor = Color.white;
    public float FadeInTime = .125f;
    public float FadeOutTime = .1f;
    public float StayTime = .1f;
    public Texture2D[] _textures;
    private List<Vector2> mPoints = new List<Vector2>();
    private float mTimeLeft;
    private float mRadius;
    private int mFrame;
    private float mFrameTimeLeft;
    private ExplosionState mExplosionState;

    public override void fixedUpdate() {
        // mTimeLeft counts down the current phase and keeps dropping after Done, where nothing
        // reads it.
        mTimeLeft -= Time.deltaTime;

        if (mExplosionState != ExplosionState.Done) {
            mFrameTimeLeft -= Time.deltaTime;

            if (mFrameTimeLeft <= 0) {
                mFrameTimeLeft = SecondsPerFrame;
                // Frames loop: with 4 textures the index goes 0, 1, 2, 3, then back to 0.
                mFrame = (mFrame + 1) % _textures.Length;
            }

            GetComponent <Renderer>().material.SetTexture(0, _textures[mFrame]);
        }

        switch (mExplosionState) {
            case ExplosionState.FadeIn:
                // Alpha climbs from 0 to 1. With FadeInTime .125 and .05s elapsed, mTimeLeft is
                // .075, the ratio is .6 and alpha is .4. It ends at exactly 1, and Stay keeps that
                // value because it sets no alpha.
                setAlpha(1 - Mathf.Clamp01(mTimeLeft / FadeInTime));

                if (mTimeLeft <= 0) {
                    mExplosionState = ExplosionState.Stay;
                    mTimeLeft = StayTime;
                }
                break;
            case ExplosionState.Stay:
                if (mTimeLeft <= 0) {
                    mExplosionState = ExplosionState.FadeOut;
                    mTimeLeft = FadeOutTime;
                }
                break;
            case ExplosionState.FadeOut:
                // Alpha falls from 1 to 0 as the FadeOut timer runs out.
                setAlpha(Mathf.Clamp01(mTimeLeft / FadeOutTime));

                if (mTimeLeft <= 0) {
                    mExplosionState = ExplosionState.Done;
                }
                break;
        }
    }

    private void setAlpha(float alpha) {
        GetComponent<Renderer>().material.SetFloat("_Alpha", alpha);
    }

    public override bool shouldDestroy() {
        return mExplosionState == ExplosionState.Done;
    }

    public void setCenter(Vector2 center, float radius) {
        // Depth is fixed at -2. addPoint measures points from this position, so setCenter must be
        // called before any addPoint.
        Vector3 pos = center;

        pos.z = -2;

        transform.position = pos;
        mRadius = radius;
    }

    public void addPoint(Vector2 point) {
        Vector2 pos = transform.position;

        // Points are stored relative to the center, so vertex 0 at the origin is the center of the
        // fan.
        mPoints.Add(point - pos);
    }

    public void buildMesh() {
        MeshFilter meshFilter = gameObject.GetComponent <MeshFilter>();
        int count = mPoints.Count + 1;

        meshFilter.mesh = new Mesh();

        Vector3[] vertices = new Vector3[count];
        int[] triangles = new int[mPoints.Count * 3];
        Color[] colors = new Color[vertices.Length];
        Vector2[] uv = new Vector2[vertices.Length];

        for (int i = 0; i < mPoints.Count; i++) {
            vertices[i + 1] = mPoints[i];
            // Maps the square of side 2*radius around the center onto 0..1, so a point at (radius,
            // 0) gets uv (1, .5).
            uv[i + 1] = new Vector2((mPoints[i].x / mRadius + 1) * .5f, (mPoints[i].y / mRadius + 1) * .5f);

            // t is 1 at the center and 0 at or beyond radius. At half the radius, with the default
            // alphas, a vertex gets the midway color and alpha .45.
            float t = 1 - Mathf.Clamp01(mPoints[i].magnitude / mRadius);

            colors[i + 1] = new Color(CenterColor.r * t + OuterColor.r * (1 - t),
                                      CenterColor.g * t + OuterColor.g * (1 - t),
                                      CenterColor.b * t + OuterColor.b * (1 - t),
                                      CenterAlpha * t + OuterAlpha * (1 - t));
            triangles[i * 3] = 0;
            triangles[i * 3 + 1] = i + 1;
            // For the last point, i+2 is one past the final vertex; the assignment after the loop
            // overwrites it.
            triangles[i * 3 + 2] = i + 2;
        }

        // Closes the fan by joining the last outline point back to vertex 1.
        triangles[triangles.Length - 1] = 1;

        vertices[0] = Vector3.zero;
        uv[0] = new Vector2(.5f, .5f);
        colors[0] = CenterColor;
        colors[0].a = CenterAlpha;

        meshFilter.mesh.vertices = vertices;
        meshFilter.mesh.triangles = triangles;
        meshFilter.mesh.colors = colors;
        meshFilter.mesh.uv = uv;

        // Restarts from frame 0 in the FadeIn phase at zero alpha.
        mTimeLeft = FadeInTime;
        mExplosionState = ExplosionState.FadeIn;
        GetComponent <Renderer>().material.SetTexture(0, _textures[0]);
        mFrame = 0;
        mFrameTimeLeft = SecondsPerFrame;
        setAlpha(0);
    }
}
