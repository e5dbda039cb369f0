using UnityEngine;

/// <summary>
/// Trigger area that raises events while PROJECTILE-layer objects are inside it and when they
/// leave.
/// </summary>
public class AreaOfControl : MonoBehaviour
{
    public delegate void ProjectileCollisionEvent(GameObject projectileGO);
    /// <summary>
    /// Empty default handlers let the events be raised with no subscriber and no null check.
    /// </summary>
    public event ProjectileCollisionEvent OnProjectileCollision = delegate {};

    public delegate void ProjectileEscapeEvent(GameObject projectileGO);
    public event ProjectileEscapeEvent OnProjectileEscape = delegate {};

    /// <summary>
    /// Clearing this stops every trigger callback from raising events.
    /// </summary>
    public bool IsWorking = true;

    #region MonoBehaviour Functions

    /// <summary>
    /// Fires when something enters the AoC collider
    /// </summary>
    /// <param name="coll"></param>
    public void OnTriggerEnter2D(Collider2D coll)
    {
        if (!IsWorking) return;
    }

    /// <summary>
    /// Fires every frame when something stays in AoC collider
    /// </summary>
    /// <param name="coll"></param>
    public void OnTriggerStay2D(Collider2D coll)
    {
        if (!IsWorking) return;

        int layer = coll.gameObject.layer;

        // Raises the collision event every frame a projectile stays inside, not just once on
        // entry.
        if (layer == LayerMask.NameToLayer("PROJECTILE"))
        {
            OnCollisionWithProjectile(coll.gameObject);
        }
    }

    /// <summary>
    /// Fires when something escapes AoC collider
    /// </summary>
    /// <param name="coll"></param>
    protected void OnTriggerExit2D(Collider2D coll)
    {
        if (!IsWorking) return;

        int layer = coll.gameObject.layer;

        if (layer == LayerMask.NameToLayer("PROJECTILE"))
        {
            OnProjectileEscape(coll.gameObject);
        }
    }
    /// <summary>
    /// Called when projectile is inside AOC collider
    /// </summary>
    /// <param name="projectileGO"></param>
    protected void OnCollisionWithProjectile(GameObject projectileGO)
    {
        OnProjectileCollision(projectileGO);
    }
    #endregion
}
