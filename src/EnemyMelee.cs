/*
 * Drives a melee enemy on top of EnemyBase. While chasing, it walks horizontally toward the player
 * unless an obstacle or a ledge is ahead. In attack range it starts an animation-driven swing at
 * most once per cooldown. The swing sets _isAttackingBase, which blocks both chasing and new
 * attacks until the animator calls AnimationEvent_FinishAttack. The hitbox and sound are switched
 * by the HitboxOn and HitboxOff events on the attack clip.
 */
using UnityEngine;

[RequireComponent(typeof(AudioSource))] 
public class EnemyMelee : EnemyBase
{
    [Header("Melee Settings")]
    [SerializeField] private float attackCooldown = 2f;
    [SerializeField] private GameObject hitBox; 

    [Header("Audio")] 
    [SerializeField] private AudioClip attackSfx; 

    private float _lastAttackTime;
    private AudioSource _audioSource; 

    protected override void Start()
    {
        base.Start();
        _audioSource = GetComponent<AudioSource>();
        
        // The hitbox starts disabled so it deals no damage before the first HitboxOn event.
        if (hitBox) hitBox.SetActive(false);
    }

    protected override void MoveTowardsPlayer()
    {
        if (_isAttackingBase) return;
        
        FacePlayer();
        
        if (IsObstacleAhead())
        {
            StopMovement();
            return;
        }

        if (stopAtLedges && !IsGroundAhead())
        {
            StopMovement();
            return;
        }

        Vector3 direction = (playerTransform.position - transform.position).normalized;
        // Only X is driven. Y keeps the physics velocity so gravity still applies, and Z is forced
        // to zero.
        rb.linearVelocity = new Vector3(direction.x * moveSpeed, rb.linearVelocity.y, 0);

        if (anim)
        {
            anim.SetFloat("Speed", 1f);
        }
    }

    protected override void IdleBehavior()
    {
        PatrolBehavior();
    }

    protected override void PerformAttack()
    {
        if (_isAttackingBase) return;
        
        FacePlayer();

        // With a cooldown of 2 and the last attack at 10 s, a new swing can start from 12 s.
        // Before that the enemy stands still facing the player.
        if (Time.time >= _lastAttackTime + attackCooldown)
        {
            StartAttack();
        }
        else
        {
            StopMovement();
        }
    }

    private void StartAttack()
    {
        _isAttackingBase = true;
        _lastAttackTime = Time.time;
        
        StopMovement();
        
        if (anim)
        {
            anim.SetFloat("Speed", 0);
            anim.SetBool("IsAttacking", true);
            anim.SetTrigger("Attack");
        }
    }

    public void AnimationEvent_HitboxOn()
    {
        if (hitBox) hitBox.SetActive(true);
        
        if (attackSfx != null && _audioSource != null)
        {
            _audioSource.pitch = Random.Range(0.9f, 1.1f);
            _audioSource.PlayOneShot(attackSfx);
        }
    }

    public void AnimationEvent_HitboxOff()
    {
        if (hitBox) hitBox.SetActive(false);
    }

    /// <summary>
    /// This is the only place in this file that clears _isAttackingBase, so this event must sit at
    /// the end of the attack clip.
    /// </summary>
    public void AnimationEvent_FinishAttack()
    {
        _isAttackingBase = false;
        if (hitBox) hitBox.SetActive(false);
        if (anim) anim.SetBool("IsAttacking", false);
    }
}
