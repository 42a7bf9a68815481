/*
 * Moves a spawned projectile in a straight line and applies damage on trigger contact. A spawner
 * calls Initialize to set the direction, speed, damage and the tag the projectile may hurt; this
 * also schedules self-destruction after lifeTime. OnTriggerEnter damages a target with that tag
 * through IDamageable, or stops on anything in solidLayerMask. Hit then spawns the effect and
 * sound and, when destroyOnImpact is set, destroys the projectile.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody), typeof(Collider))]
public class Projectile : MonoBehaviour
{
    [Header("Base Settings")]
    [SerializeField] private float lifeTime = 5f;
    [SerializeField] private bool destroyOnImpact = true;

    [Header("Collision")]
    [SerializeField] private LayerMask solidLayerMask;
    [SerializeField] private GameObject hitEffectPrefab;

    [Header("Audio")]
    [SerializeField] private AudioClip hitSfx;

    private Rigidbody _rb;
    private int _damage;
    private string _targetTag;
    private bool _hasHit;

    private void Awake()
    {
        _rb = GetComponent<Rigidbody>();
        // No gravity and frozen rotation keep the velocity set in Initialize constant along a
        // straight path.
        _rb.useGravity = false; 
        _rb.isKinematic = false;
        _rb.constraints = RigidbodyConstraints.FreezeRotation;
    }

    public void Initialize(Vector3 direction, float speed, int damage, string targetTag)
    {
        _damage = damage;
        _targetTag = targetTag;
        
        Destroy(gameObject, lifeTime);

        // A zero direction stays zero, so the projectile stays in place and keeps its spawn
        // rotation.
        direction.Normalize();
        _rb.linearVelocity = direction * speed;
        
        if (direction != Vector3.zero)
            transform.rotation = Quaternion.LookRotation(direction);
    }

    private void OnTriggerEnter(Collider other)
    {
        if (_hasHit) return;

        if (other.CompareTag(_targetTag))
        {
            // The damageable component may sit on a parent of the hit collider, such as a body
            // behind a child hitbox.
            IDamageable damageable = other.GetComponent<IDamageable>();
            
            if (damageable == null)
            {
                damageable = other.GetComponentInParent<IDamageable>();
            }

            // A collider with the target tag but no IDamageable is ignored and not tested against
            // the solid mask, so the projectile flies on.
            if (damageable != null)
            {
                damageable.TakeDamage(_damage, transform.position);
                Hit();
            }
        }
        else if (IsInLayerMask(other.gameObject.layer, solidLayerMask))
        {
            Hit();
        }
    }

    private void Hit()
    {
        // Latched only when the projectile is destroyed; one that passes through keeps hitting.
        _hasHit = destroyOnImpact;

        if (hitEffectPrefab)
        {
            Instantiate(hitEffectPrefab, transform.position, Quaternion.identity);
        }

        if (hitSfx)
        {
            PlaySoundAtPointWithPitch(hitSfx, transform.position);
        }

        if (destroyOnImpact)
        {
            Destroy(gameObject);
        }
    }

    private void PlaySoundAtPointWithPitch(AudioClip clip, Vector3 position)
    {
        // A separate object lets the sound outlive the destroyed projectile; unlike the one in
        // Health, it gets no mixer group.
        GameObject tempGO = new GameObject("TempAudio_" + clip.name);
        tempGO.transform.position = position;
        AudioSource aSource = tempGO.AddComponent<AudioSource>();

        aSource.clip = clip;
        aSource.spatialBlend = 1.0f;
        aSource.pitch = Random.Range(0.9f, 1.1f);
        aSource.Play();

        Destroy(tempGO, clip.length + 0.1f);
    }
    
    private bool IsInLayerMask(int layer, LayerMask mask)
    {
        // Example: mask 0b0101 with layer 2 gives bit 4, which is already set, so the result is
        // true. Layer 1 adds bit 2 and changes the value, so the result is false.
        return mask.value == (mask.value | (1 << layer));
    }
}
