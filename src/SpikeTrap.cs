/*
 * Damages a Player-tagged collider that stays in the trigger, at most once per damageInterval
 * seconds, and swaps in a bloody material after the first hit that lands.
 */
using UnityEngine;

public class SpikeTrap : MonoBehaviour
{
    [Header("Settings")]
    [SerializeField] private int damage = 1;
    [Tooltip("Интервал получения урона (в секундах), пока игрок стоит внутри")]
    [SerializeField] private float damageInterval = 1.0f;

    [Header("Visuals")]
    [Tooltip("Материал, который применится при первом уроне (кровь).")]
    [SerializeField] private Material bloodyMaterial;
    [Tooltip("Если пусто — скрипт найдет MeshRenderer на этом же объекте.")]
    [SerializeField] private MeshRenderer spikeRenderer;

    /// <summary>
    /// Time.time before which further damage is skipped; starting at zero lets the first contact
    /// hit at once.
    /// </summary>
    private float _nextDamageTime;
    private bool _isBloody = false;

    private void Start()
    {
        if (spikeRenderer == null)
        {
            // Falls back to a MeshRenderer on this object; it may still be null, which
            // ApplyBloodyVisual tolerates.
            spikeRenderer = GetComponent<MeshRenderer>();
        }
    }

    private void OnTriggerStay(Collider other)
    {
        if (!other.CompareTag("Player"))
            return;

        if (Time.time < _nextDamageTime)
            return;

        IDamageable damageable = other.GetComponent<IDamageable>();
        if (damageable == null)
        {
            // Searches up the hierarchy for the case where the collider sits on a child of the
            // damageable object.
            damageable = other.GetComponentInParent<IDamageable>();
        }

        if (damageable != null)
        {
            damageable.TakeDamage(damage, transform.position);
            
            _nextDamageTime = Time.time + damageInterval;

            if (!_isBloody)
            {
                ApplyBloodyVisual();
            }
        }
    }

    private void ApplyBloodyVisual()
    {
        if (spikeRenderer != null && bloodyMaterial != null)
        {
            spikeRenderer.material = bloodyMaterial;
            // Set only when the swap happens, so a missing material or renderer lets later hits
            // retry.
            _isBloody = true;
        }
    }
}
