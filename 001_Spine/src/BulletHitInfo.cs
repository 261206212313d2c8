/*
 * Serializable set of particle prefabs a bullet spawns for each kind of impact.
 */
using UnityEngine;

[System.Serializable]
public class BulletHitInfo
{
	public GameObject GroundParticles;
	public GameObject HitParticles;
	public GameObject InvulnerableHitParticles;
	public GameObject BulletDestroyedParticles;
}
