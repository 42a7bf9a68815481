/*
 * Drives a boss that switches between a gun and a sword depending on how far away the player is,
 * on top of the chase, line-of-sight and patrol logic of EnemyBase. Each frame, while no attack is
 * running, UpdateBossMode picks the mode with hysteresis, and SetMode rewrites attackRange, the
 * visible weapon model and the animator's WeaponID. The base Update then calls PerformAttack or
 * MoveTowardsPlayer. PerformAttack applies the per-mode cooldown and starts the attack animation,
 * whose events switch the sword hitbox, fire the projectile and end the attack. A three-second
 * watchdog clears the attack flag if the finishing event never arrives.
 */
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class BossEnemy : EnemyBase
{
    [Header("--- VISUALS (Models) ---")]
    
    [Tooltip("Сюда перетащи объект МЕЧА в руке босса")]
    [SerializeField] private GameObject swordModel;
    
    [Tooltip("Сюда перетащи объект ПИСТОЛЕТА в руке босса")]
    [SerializeField] private GameObject gunModel;

    [Tooltip("Сюда перетащи объект МАСКИ на голове босса (она исчезнет при смерти)")] 
    [SerializeField] private GameObject headMaskVisual;
    
    [Header("--- LOOT / DROP ---")]
    [Tooltip("Перетащи сюда объект ВЫПАДАЮЩЕЙ маски (префаб подбора). Он будет отсоединен и включен при смерти.")] 
    [SerializeField] private GameObject dropItem; 

    /// <summary>
    /// Sword damage volume. It stays inactive except between the HitboxOn and HitboxOff animation
    /// events, and every attack reset turns it off again.
    /// </summary>
    [SerializeField] private GameObject hitBox;
    [SerializeField] private AudioClip meleeAttackSfx;

    [SerializeField] private GameObject projectilePrefab; 
    [SerializeField] private Transform firePoint;
    [SerializeField] private AudioClip shootSfx;

    [Header("--- BOSS LOGIC ---")]
    [Tooltip("Дистанция, ближе которой босс достает меч")]
    [SerializeField] private float switchDistance = 6f;
    
    [Tooltip("Запас дистанции (гистерезис)")]
    [SerializeField] private float switchBuffer = 1.5f; 

    [Header("--- MELEE SETTINGS ---")]
    [Tooltip("Дистанция удара мечом (1.5)")]
    [SerializeField] private float meleeRangeThreshold = 1.5f;
    [SerializeField] private float meleeAttackCooldown = 1.5f;

    [Header("--- RANGED SETTINGS ---")]
    [Tooltip("Дистанция стрельбы (15)")]
    [SerializeField] private float rangedRangeThreshold = 15f;
    [SerializeField] private float bulletSpeed = 12f;
    [SerializeField] private int bulletDamage = 1; 
    /// <summary>
    /// Shots per second. PerformAttack spaces shots by 1 / rate, so 1.5 gives about 0.67 s between
    /// shots.
    /// </summary>
    [SerializeField] private float rangedFireRate = 1.5f;

    [Tooltip("Дистанция отступления (4)")]
    [SerializeField] private float retreatDistance = 4f;

    private BossMode _currentMode;
    /// <summary>
    /// _lastMeleeTime holds when the last swing began, while _nextRangedTime holds the earliest
    /// time of the next shot. Both start at 0, so the first shot is possible at once and the first
    /// swing only after meleeAttackCooldown seconds of game time.
    /// </summary>
    private float _lastMeleeTime;
    private float _nextRangedTime;
    /// <summary>
    /// Latched between frames so that, from 4 to 5 units away, the boss keeps its last decision to
    /// retreat or approach.
    /// </summary>
    private bool _isRetreating;
    
    // Кэшируем аудио источник
    private AudioSource _audioSource;

    private enum BossMode { Ranged, Melee }

    // Значения параметра аниматора WeaponID
    // 0 = Melee, 1 = Ranged
    private const int WEAPON_MELEE = 0;
    private const int WEAPON_RANGED = 1;
    private const float ATTACK_WATCHDOG_TIME = 3f; // Таймаут атаки

    protected override void Start()
    {
        base.Start();
        _audioSource = GetComponent<AudioSource>();
        
        // The hitbox starts off, so the sword deals no damage until an attack's event enables it.
        if (hitBox) hitBox.SetActive(false); 
        
        // The loot pickup waits hidden under the boss until death detaches and shows it.
        if (dropItem != null) dropItem.SetActive(false);
        if (headMaskVisual != null) headMaskVisual.SetActive(true);

        // Called after base.Start so the animator is already cached. The boss therefore begins
        // with the gun and the 15-unit ranged attackRange.
        SetMode(BossMode.Ranged);
    }

    protected override void Update()
    {
        if (isDead || playerTransform == null) return;

        // The mode is not re-evaluated mid-attack, because SetMode resets the attack and would cut
        // a swing or shot short. This also keeps the mode fixed for the animation events.
        if (!_isAttackingBase)
        {
            UpdateBossMode();
        }

        base.Update();
    }

    protected override void OnEnemyDied()
    {
        // Checked before base.OnEnemyDied sets isDead, so the drop happens only on the first death
        // call. Unparenting the drop first also keeps it out of the base method's pass that
        // disables all child colliders.
        if (!isDead)
        {
            if (dropItem != null)
            {
                dropItem.transform.SetParent(null); 
                dropItem.SetActive(true);
            }
            if (headMaskVisual != null) headMaskVisual.SetActive(false);
        }

        base.OnEnemyDied();
    }

    private void UpdateBossMode()
    {
        float distance = GetDistanceToPlayer();

        if (_currentMode == BossMode.Melee)
        {
            if (distance > switchDistance + switchBuffer)
            {
                SetMode(BossMode.Ranged);
            }
        }
        else 
        {
            if (distance <= switchDistance)
            {
                SetMode(BossMode.Melee);
            }
        }
    }

    private void SetMode(BossMode newMode)
    {
        // Any running attack is cancelled first, so a hitbox or pending watchdog from the old
        // weapon cannot carry over.
        ForceResetAttack(); 
        _currentMode = newMode;

        if (newMode == BossMode.Melee)
        {
            attackRange = meleeRangeThreshold;
        }
        else 
        {
            attackRange = rangedRangeThreshold;
        }

        UpdateWeaponVisuals(newMode);

        // Используем числовой ID вместо строки для надежности
        if (anim)
        {
            anim.SetInteger("WeaponID", (newMode == BossMode.Melee) ? WEAPON_MELEE : WEAPON_RANGED);
        }
    }

    private void UpdateWeaponVisuals(BossMode mode)
    {
        if (swordModel != null) swordModel.SetActive(mode == BossMode.Melee);
        if (gunModel != null) gunModel.SetActive(mode == BossMode.Ranged);
    }

    protected override void MoveTowardsPlayer()
    {
        if (_isAttackingBase)
        {
            StopMovement();
            return;
        }

        FacePlayer();

        // When a wall or an edge is ahead, the boss stands still facing the player instead of
        // moving.
        if (IsObstacleAhead() || (stopAtLedges && !IsGroundAhead()))
        {
            StopMovement();
            return;
        }

        if (_currentMode == BossMode.Melee)
        {
            MoveToPlayerSimple();
        }
        else
        {
            HandleRangedMovement();
        }
    }

    protected override void PerformAttack()
    {
        if (_isAttackingBase) return;

        FacePlayer();
        // This is reached only with the player within attackRange. The boss halts and turns here
        // even during cooldown, when no new attack starts.
        StopMovement(); 

        bool shouldAttack = false;

        if (_currentMode == BossMode.Melee)
        {
            if (Time.time >= _lastMeleeTime + meleeAttackCooldown)
            {
                shouldAttack = true;
                _lastMeleeTime = Time.time;
            }
        }
        else
        {
            if (Time.time >= _nextRangedTime)
            {
                shouldAttack = true;
                _nextRangedTime = Time.time + 1f / rangedFireRate;
            }
        }

        if (shouldAttack)
        {
            StartAttackAnimation();
        }
    }
    
    protected override void IdleBehavior()
    {
        // Without a visible player the boss uses the shared patrol, which only stands still unless
        // enablePatrol is set.
        PatrolBehavior();
    }

    private void MoveToPlayerSimple()
    {
        // Only the sign of the X difference matters, and at equal X the boss moves left. The
        // vertical velocity is kept and Z is set to 0.
        float dirX = (playerTransform.position.x - transform.position.x) > 0 ? 1 : -1;
        rb.linearVelocity = new Vector3(dirX * moveSpeed, rb.linearVelocity.y, 0);
        
        if (anim) anim.SetFloat("Speed", 1f);
    }

    private void HandleRangedMovement()
    {
        float distance = GetDistanceToPlayer();

        if (distance < retreatDistance)
        {
            _isRetreating = true;
        }
        else if (distance > retreatDistance + 1f)
        {
            _isRetreating = false;
        }

        if (_isRetreating)
        {
            FaceAwayFromPlayer();
            
            // Facing was flipped just before this check, so the wall and ledge probes look in the
            // retreat direction.
            if (IsObstacleAhead() || (stopAtLedges && !IsGroundAhead()))
            {
                StopMovement();
                return;
            }
            else
            {
                float dirX = (transform.position.x - playerTransform.position.x) > 0 ? 1 : -1;
                rb.linearVelocity = new Vector3(dirX * moveSpeed, rb.linearVelocity.y, 0);
            }
        }
        else
        {
            MoveToPlayerSimple();
        }

        if (anim) anim.SetFloat("Speed", 1f);
    }

    private void StartAttackAnimation()
    {
        _isAttackingBase = true;

        CancelInvoke(nameof(ForceResetAttack));
        // Restarting the watchdog gives each attack a fresh 3-second limit. If
        // AnimationEvent_FinishAttack fires first, ForceResetAttack cancels the pending call.
        Invoke(nameof(ForceResetAttack), ATTACK_WATCHDOG_TIME);

        if (anim)
        {
            anim.SetFloat("Speed", 0f);
            anim.SetBool("IsAttacking", true);
            anim.SetTrigger("Attack");
        }
    }

    /// <summary>
    /// Public so animation events or other scripts can end an attack. Calling it when no attack is
    /// running just sets the same flags again.
    /// </summary>
    public void ForceResetAttack()
    {
        _isAttackingBase = false;
        
        if (hitBox) hitBox.SetActive(false);

        if (anim)
        {
            anim.SetBool("IsAttacking", false);
            anim.ResetTrigger("Attack"); 
        }

        CancelInvoke(nameof(ForceResetAttack));
    }

    // --- ANIMATION EVENTS ---

    public void AnimationEvent_HitboxOn()
    {
        // An event from the melee clip does nothing while the boss holds the gun.
        if (_currentMode == BossMode.Melee && hitBox != null)
        {
            hitBox.SetActive(true);
            
            if (meleeAttackSfx)
            {
                // Pitch is randomized between 0.9 and 1.1 per play so repeated swings do not sound
                // identical. It stays set for later sounds on this source.
                _audioSource.pitch = Random.Range(0.9f, 1.1f);
                _audioSource.PlayOneShot(meleeAttackSfx);
            }
        }
    }

    public void AnimationEvent_HitboxOff()
    {
        if (hitBox) hitBox.SetActive(false);
    }

    public void AnimationEvent_Shoot()
    {
        if (_currentMode == BossMode.Ranged)
        {
            ShootProjectile();
            
            if (shootSfx)
            {
                _audioSource.pitch = Random.Range(0.9f, 1.1f);
                _audioSource.PlayOneShot(shootSfx);
            }
        }
    }

    public void AnimationEvent_FinishAttack()
    {
        ForceResetAttack();
    }

    private void ShootProjectile()
    {
        if (!projectilePrefab || !firePoint) return;

        // Spawned without rotation. The direction comes from isFacingRight, which PerformAttack
        // turned toward the player before the animation started.
        GameObject bulletObj = Instantiate(projectilePrefab, firePoint.position, Quaternion.identity);
        Projectile bulletScript = bulletObj.GetComponent<Projectile>();

        if (bulletScript != null)
        {
            Vector3 dir = isFacingRight ? Vector3.right : Vector3.left;
            bulletScript.Initialize(dir, bulletSpeed, bulletDamage, "Player");
        }
    }

    protected override void OnDrawGizmosSelected()
    {
        base.OnDrawGizmosSelected();

        Gizmos.color = Color.red;
        Gizmos.DrawWireSphere(transform.position, switchDistance);

        Gizmos.color = Color.yellow;
        Gizmos.DrawWireSphere(transform.position, switchDistance + switchBuffer);

        Gizmos.color = Color.magenta;
        // Drawn with the current attackRange, so the sphere shows 1.5 or 15 depending on the mode
        // when selected. The red and yellow spheres mark the two edges of the switch band.
        Gizmos.DrawWireSphere(transform.position, attackRange);
    }
}
