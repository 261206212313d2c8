/*
 * Tracks which player and platform-enemy colliders are riding this platform so they can ask
 * whether they are on it and read its velocity. A collider is attached only when it touches both
 * the physics collider and the trigger collider, whichever contact event reports it. Attaching
 * registers the platform with the PlayerController or Enemy and subscribes to its destroy
 * notification, which detaches the collider when that object goes away. Leaving the trigger also
 * removes the collider.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using Rewired;

public class MovingPlatform : UpdatableObject
{
    public Collider2D _physicsCollider;
    public Collider2D _triggerCollider;

    Rigidbody2D mRigidbody;
    HashSet<Collider2D> mAttachedColliders = new HashSet<Collider2D>();

    protected override void Start() {
        mPriority = -1;

        base.Start();

        mRigidbody = GetComponent<Rigidbody2D>();
    }

    public override void fixedUpdate() {

    }

    void OnCollisionEnter2D(Collision2D collision) {
        if (isValid(collision.collider) && _triggerCollider.IsTouching(collision.collider)) {
            attachCollider(collision.collider);
        }
    }

    void OnTriggerEnter2D(Collider2D collider) {
        if (isValid(collider) && _physicsCollider.IsTouching(collider)) {
            attachCollider(collider);
        }
    }

    void onObjectDestroyed(UpdatableObject obj) {
        PlayerController player = obj.GetComponent<PlayerController>();
        if (player != null) {
            detachCollider(player._mainCollider);
        }
        else {
            detachCollider(obj.GetComponent<Collider2D>());
        }
    }

    void OnTriggerExit2D(Collider2D collider) {
        // Remove the collider from the list.
        mAttachedColliders.Remove(collider);
    }

    public override bool shouldDestroy() {
        return false;
    }

    public bool contains(Collider2D collider) {
        if (!mAttachedColliders.Contains(collider)) {
            return false;
        }
        // Membership alone is not enough: the collider must also touch one of the two colliders at
        // the moment of the query.
        return _physicsCollider.IsTouching(collider) || _triggerCollider.IsTouching(collider);
    }

    public Vector2 getVelocity() {
        return mRigidbody.velocity;
    }

    void attachCollider(Collider2D collider) {
        if (collider == null) {
            return;
        }

        PlayerController player = collider.GetComponent<PlayerController>();
        if (player != null) {
            // The player's main collider is stored rather than the one that made contact, so
            // contains and detachCollider match only when given _mainCollider.
            mAttachedColliders.Add(player._mainCollider);
            player.addMovingPlatform(this);
            player.onDestroyNotification += onObjectDestroyed;
        }
        else {
            Enemy e = collider.GetComponent<Enemy>();
            // An enemy is attached only if its addMovingPlatform accepts this platform.
            if (e != null && e.addMovingPlatform(this)) {
                mAttachedColliders.Add(e.getMainCollider());
                e.onDestroyNotification += onObjectDestroyed;
            }
        }
    }

    public void detachCollider(Collider2D collider) {
        if (collider == null) {
            return;
        }
        mAttachedColliders.Remove(collider);
    }

    private bool isValid(Collider2D collider) {
        // Layers are looked up by name, so only colliders on the Player and Platform Enemies
        // layers qualify.
        return collider.gameObject.layer == LayerMask.NameToLayer("Player") ||
               collider.gameObject.layer == LayerMask.NameToLayer("Platform Enemies");
    }
}
