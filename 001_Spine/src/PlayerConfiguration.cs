/*
 * Holds an inspector-editable array of per-player details. Each entry has a name, a skin, audio
 * clips for hits, jumps, walking, key calls, pickups and other actions, and a list of animation
 * names.
 */
using UnityEngine;
using System;

public class PlayerConfiguration : MonoBehaviour
{
    [Serializable]
    public struct PlayerDetails
    {
        public string name;
        public string skin;
        public AudioClip[] hitSound;
        public AudioClip screamSound;
        public AudioClip[] jumpSound;
        public AudioClip rollSound;
        public AudioClip[] walkSound;
        public AudioClip deathSound;
        public AudioClip keyCallStartSound;
        public AudioClip keyCallLoopSound;
        public AudioClip keyCallPickupSound;
        public AudioClip keyPickupSound;
        public AudioClip powerUpRoll;
        public AudioClip teleportSound;

        public string[] animationNames;
    }
    public PlayerDetails[] playerDetails;

}
