/*
 * Ballistic helpers for aiming: solve the angle that lands a fixed-speed projectile on a target
 * offset, turn it into a unit direction, and predict positions and jump heights under constant
 * gravity. getSmallestLaunchVector ties these together: it sweeps speeds, aims at each one, then
 * box-casts the simulated arc to find the first speed whose path reaches a living player.
 */
using UnityEngine;

public static class ProjectileUtils
{
    /// <summary>
    /// Prefers angle1, the steeper of the two solutions, and falls back to a 45-degree throw toward
    /// the target when it is out of range; 3π/4 already points left, so the sign is reset to 1,
    /// e.g. x = -3 gives (-0.707, 0.707).
    /// </summary>
    public static Vector2 getDirectionForProjectile(Vector2 target, float velocity, float g)
    {
        float targetXSign = Mathf.Sign(target.x);

        float angle1 = 0, angle2 = 0, angleToUse;
        if (getAngleForProjectile(target, velocity, g, out angle1, out angle2))
        {
            angleToUse = angle1 > 0 ? angle1 : angle2;
        }
        else
        {
            angleToUse = targetXSign > 0 ? Mathf.PI * 0.25f : Mathf.PI * 0.75f;
            targetXSign = 1;
        }

        return new Vector2(Mathf.Cos(angleToUse) * targetXSign, Mathf.Sin(angleToUse));
    }

    /// <summary>
    /// Same arc choice as above, but returns false (and a zero direction) when no angle reaches
    /// target.
    /// </summary>
    public static bool getDirectionForProjectile(Vector2 target, float velocity, float g, out Vector2 direction)
    {
        float angle1, angle2;
        direction = Vector2.zero;
        if (!getAngleForProjectile(target, velocity, g, out angle1, out angle2))
        {
            return false;
        }

        float angleToUse = angle1 > 0 ? angle1 : angle2;
        direction = new Vector2(Mathf.Cos(angleToUse) * Mathf.Sign(target.x), Mathf.Sin(angleToUse));
        return true;
    }

    /// <summary>
    /// Solves the launch-angle equation using |x| and |gravity|, so both angles describe a
    /// rightward throw and callers reapply the x sign; returns false when the discriminant is zero
    /// or negative, meaning this speed cannot reach the target.
    /// </summary>
    public static bool getAngleForProjectile(Vector2 target, float velocity, float gravity, out float angle1, out float angle2)
    {
        float velocity2 = velocity * velocity;
        float velocity4 = velocity2 * velocity2;

        float deltaX = Mathf.Abs(target.x);
        float deltaY = target.y;
        gravity = Mathf.Abs(gravity);

        angle1 = angle2 = 0;

        float insideSinAcosRoot = velocity4 - (gravity * (gravity * deltaX * deltaX + 2f * deltaY * velocity2));
        if (insideSinAcosRoot <= 0)
        {
            return false;
        }

        insideSinAcosRoot = Mathf.Sqrt(insideSinAcosRoot);
        float divided = gravity * deltaX;

        angle1 = Mathf.Atan((velocity2 + insideSinAcosRoot) / divided);
        angle2 = Mathf.Atan((velocity2 - insideSinAcosRoot) / divided);

        return true;
    }

    /// <summary>
    /// Gravity is added as given, so a downward pull must be negative.
    /// </summary>
    public static Vector2 getProjectilePositionAtTime(Vector2 pos0, Vector2 vel0, float gravity, float time)
    {
        return new Vector2(pos0.x + vel0.x * time, pos0.y + vel0.y * time + 0.5f * gravity * time * time);
    }

    /// <summary>
    /// With negative gravity the height is positive: speed 10 and gravity -20 give 2.5, and
    /// getVelocityNeeded(2.5, -20) returns 10 again.
    /// </summary>
    public static float getMaxHeightForJump(float jumpVelocity, float gravity)
    {
        return -(jumpVelocity * jumpVelocity) / (2f * gravity);
    }

    public static float getVelocityNeeded(float targetHeight, float gravity)
    {
        return Mathf.Sqrt(-2f * gravity * targetHeight);
    }

    public static Vector2 getSmallestLaunchVector(BoxCollider2D collider, float minVelocity, float maxVelocity, Vector2 pos0, Vector2 target, float gravity, int checkLayer)
    {
        float velocityIncrement = (maxVelocity - minVelocity) * 0.1f;
        float maxTimeChecked = 10f;
        float normalTimeIncrement = 0.1f;

        // Samples ten equal speed steps from min to max; each aim is rejected at its first hit
        // that is not a living player, and when max does not exceed min the loop stops after one
        // pass.
        for (float velocity = minVelocity; velocity <= maxVelocity; velocity += velocityIncrement) {
            Vector2 vector = ProjectileUtils.getDirectionForProjectile(target - pos0, velocity, gravity);
            vector *= velocity;

            //step the trajectory to see if there is something on this vectors way that is not the player
            Vector2 prevPos = pos0;
            for (float time = normalTimeIncrement; time < maxTimeChecked; time += normalTimeIncrement)
            {
                Vector2 newPos = ProjectileUtils.getProjectilePositionAtTime(pos0, vector, gravity, time);
                Vector2 betPos = newPos - prevPos;
                float dist = betPos.magnitude;

                // Sweeps the collider's box from the previous sampled point to the next, 0.1 s
                // apart, for up to 10 s of flight.
                RaycastHit2D hit = Physics2D.BoxCast(prevPos + collider.offset, collider.size, 0, betPos / dist, dist, checkLayer);
                if (hit)
                {
                    PlayerController controller = hit.collider.gameObject.GetComponent<PlayerController>();
                    if (controller != null && !controller.isDead())
                    {
                        return vector;
                    }
                    else
                    {
                        break;
                    }
                }

                prevPos = newPos;
            }

            if (velocityIncrement <= 0f)
            {
                break;
            }
        }

        //didn't find a path that was clear of non player objects
        return Vector2.zero;
    }
}
