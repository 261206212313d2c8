/*
 * Spawns a burst of debris prefabs at this position. Each piece is pushed in a random
 * upward-leaning direction with random force and spin. The launcher then reports itself ready for
 * destruction. Gibs are launched only when the spot lies off every tile map or its ground tile is
 * empty.
 */
using UnityEngine;
using System.Collections.Generic;

public class GibsLauncher : UpdatableObject {
	public int GibsCount;
    public GameObject[] _gibs;
    public float MinAngle = 20f;
    public float MaxAngle = 160f;
    public float MinForce = 100f;
    public float MaxForce = 300f;
    public float MinTorque = 20f;
    public float MaxTorque = 40f;

    private bool mLaunched;

    public void launchGibs() {
        TileMapManager tileMapManager = TileMapManager.getInstance();
        int tileX, tileY;
        tk2dTileMap tileMap = tileMapManager.getTileMapAt(transform.position, out tileX, out tileY);

        // A negative tile index counts as no ground tile here.
        if(tileMap == null || tileMap.GetTile(tileX, tileY, tileMapManager.getGroundLayerForTileMap(tileMap)) < 0) {
            List<GameObject> gibsToLaunch = new List<GameObject>();

            // When the count matches the array, each prefab is used once. Otherwise prefabs are
            // drawn at random with repeats, and a count of 0 launches none.
            if(GibsCount == _gibs.Length) {
                gibsToLaunch.AddRange(_gibs);
            } else {
                for(int i = 0; i < GibsCount; i++) {
                    gibsToLaunch.Add(_gibs[Random.Range(0, _gibs.Length)]);
                }
            }

            foreach(GameObject gibPrefab in gibsToLaunch) {
                GameObject gibObject = Instantiate(gibPrefab) as GameObject;

                // Angles between the default 20 and 160 degrees give a direction with positive y.
                float randomAngle = ((float) Random.Range(MinAngle, MaxAngle)) * Mathf.Deg2Rad;
                Vector2 gibDirection = new Vector2(Mathf.Cos(randomAngle), Mathf.Sin(randomAngle));
                float gibForce = (float) Random.Range(MinForce, MaxForce);

                gibObject.transform.position = transform.position;
                Rigidbody2D gibRigidbody = gibObject.GetComponent<Rigidbody2D>();
                gibRigidbody.AddForce(gibDirection * gibForce);
                gibRigidbody.AddTorque(Random.Range(MinTorque, MaxTorque));
            }
        }

        // Set even when nothing was launched, so a single call always ends this object.
        mLaunched = true;
    }

    public override void fixedUpdate() {
    }

    public override bool shouldDestroy() {
        return mLaunched;
    }
}
