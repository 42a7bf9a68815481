using UnityEngine;

/// <summary>
/// Anything that hits can hurt: Health, and whatever Projectile, DamageDealer and SpikeTrap find on
/// a collider or its parents.
/// </summary>
public interface IDamageable
{
    void TakeDamage(int amount, Vector3 hitPoint);
}
