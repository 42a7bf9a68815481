/*
 * Shared AI for side-view enemies whose helpers drive the Rigidbody along X, with the Health
 * component's death event wired to OnEnemyDied. Update makes one decision per frame. It does
 * nothing while dead or without a player, and stands still while a subclass has an attack running.
 * It attacks within attackRange when the player is inside detectionRange and not hidden behind
 * vision layers, chases when the player is visible but farther, and otherwise falls back to the
 * subclass idle behaviour. Subclasses supply the three abstract hooks and reuse the facing,
 * raycast, distance and patrol helpers, all of which read isFacingRight.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody), typeof(Health))]
public abstract class EnemyBase : MonoBehaviour
{
    [Header("Base AI Settings")]
    [SerializeField] protected float moveSpeed = 3f;
    [SerializeField] protected float detectionRange = 10f;
    /// <summary>
    /// Subclasses may rewrite this at runtime; BossEnemy swaps it between its melee and ranged
    /// ranges.
    /// </summary>
    [SerializeField] protected float attackRange = 1.5f;
    
    /// <summary>
    /// Line of sight aims at the player's position raised by this much, not at the player's pivot.
    /// </summary>
    [SerializeField] protected float playerHeightOffset = 1f;
    [Header("Vision Settings")]
    [SerializeField] protected LayerMask visionBlockLayers;

    [Header("Ledge & Wall Detection")]
    [SerializeField] protected bool stopAtLedges = true;
    /// <summary>
    /// The ledge probe is a ray that starts ledgeCheckX ahead and 0.5 up, cast ledgeCheckY down.
    /// With 0.5 and 1 it finds ground down to 0.5 below the enemy's pivot.
    /// </summary>
    [SerializeField] protected float ledgeCheckX = 0.5f;
    [SerializeField] protected float ledgeCheckY = 1f;
    [SerializeField] protected LayerMask groundLayer;
    
    // Слои препятствий (Стены, части Босса и т.д.)
    [Tooltip("Layers that count as obstacles (Ground, Walls, other Enemies)")]
    [SerializeField] protected LayerMask obstacleLayers; 
    /// <summary>
    /// Length of the forward ray that IsObstacleAhead casts from 0.5 above the pivot.
    /// </summary>
    [SerializeField] protected float wallCheckDistance = 0.6f;

    [Header("Patrol Settings")]
    [SerializeField] protected bool enablePatrol = false;
    /// <summary>
    /// Patrol alternates waits and walks, each lasting a random number of seconds drawn from these
    /// ranges.
    /// </summary>
    [SerializeField] protected float minIdleTime = 1f;
    [SerializeField] protected float maxIdleTime = 3f;
    [SerializeField] protected float minWalkTime = 1f;
    [SerializeField] protected float maxWalkTime = 3f;

    [Header("References")]
    [SerializeField] protected Transform playerCheckPoint;
    
    protected Transform playerTransform;
    protected Rigidbody rb;
    protected Animator anim;
    protected Health health;

    protected bool isFacingRight = true; 
    protected bool isDead = false;
    /// <summary>
    /// Set by subclasses while an attack plays. Update then only stops movement, so no chase or new
    /// attack starts until it is cleared.
    /// </summary>
    protected bool _isAttackingBase = false; 

    /// <summary>
    /// Patrol state: the seconds left in the current phase, and whether that phase is a wait or a
    /// walk.
    /// </summary>
    private float _patrolTimer;
    private bool _isPatrolWaiting;

    protected abstract void MoveTowardsPlayer();
    protected abstract void PerformAttack();
    protected abstract void IdleBehavior();

    protected virtual void Start()
    {
        rb = GetComponent<Rigidbody>();
        health = GetComponent<Health>();
        anim = GetComponentInChildren<Animator>();

        // An empty mask means nothing was set in the Inspector, so named default layers are used
        // instead.
        if (groundLayer == 0)
            groundLayer = LayerMask.GetMask("Default", "Ground");

        if (visionBlockLayers == 0)
            visionBlockLayers = LayerMask.GetMask("Default", "Ground");
            
        // Если слой препятствий не задан, ставим стандартный (Ground + Enemy + Default)
        if (obstacleLayers == 0)
            obstacleLayers = LayerMask.GetMask("Default", "Ground", "Enemy");

        // The player is looked up only once, here. If none is tagged yet, playerTransform stays
        // null and Update returns every frame.
        GameObject player = GameObject.FindGameObjectWithTag("Player");
        if (player != null) playerTransform = player.transform;

        if (health != null)
        {
            health.OnDeath.AddListener(OnEnemyDied);
        }

        // Patrol begins with a wait of random length.
        _isPatrolWaiting = true;
        _patrolTimer = Random.Range(minIdleTime, maxIdleTime);
        
        // Applies the serialized facing as a rotation right away.
        SetFacingDirection(isFacingRight); 
    }

    protected virtual void Update()
    {
        if (isDead || playerTransform == null) return;

        // Checked before any distance or vision work, so an attack in progress freezes horizontal
        // movement every frame.
        if (_isAttackingBase)
        {
            StopMovement();
            return;
        }

        float distance = GetDistanceToPlayer();

        // The cheap distance test runs first, and the raycast only when the player is within
        // detectionRange.
        bool canSeePlayer = (distance <= detectionRange && HasLineOfSight());

        if (canSeePlayer)
        {
            // attackRange is tested only after sight, so a player within attackRange but behind a
            // vision-blocking layer makes the enemy idle instead.
            if (distance <= attackRange)
            {
                PerformAttack();
            }
            else
            {
                MoveTowardsPlayer();
            }
        }
        else
        {
            IdleBehavior();
        }
    }
    
    protected void FacePlayer()
    {
        if (playerTransform == null) return;
        
        bool lookRight = playerTransform.position.x > transform.position.x;
        SetFacingDirection(lookRight);
    }
    
    protected void FaceAwayFromPlayer()
    {
        if (playerTransform == null) return;
        
        bool isPlayerRight = playerTransform.position.x > transform.position.x;
        SetFacingDirection(!isPlayerRight);
    }
    
    private void SetFacingDirection(bool lookRight)
    {
        isFacingRight = lookRight;
        
        // A yaw of +90 or -90 degrees turns the local forward axis (+Z) onto +X or -X, matching
        // the isFacingRight flag that every directional probe reads.
        float rotationY = lookRight ? 90f : -90f;
        transform.rotation = Quaternion.Euler(0, rotationY, 0);
    }

    protected bool HasLineOfSight()
    {
        if (playerTransform == null) return false;

        // The ray's length equals the distance to the raised target point, so only blockers
        // between the two points count.
        Vector3 startPos = (playerCheckPoint != null) ? playerCheckPoint.position : transform.position + Vector3.up;
        Vector3 targetPos = playerTransform.position + Vector3.up * playerHeightOffset; 
        Vector3 direction = targetPos - startPos;
        float distanceToTarget = direction.magnitude;

        if (Physics.Raycast(startPos, direction, out RaycastHit hit, distanceToTarget, visionBlockLayers))
        {
            Debug.DrawLine(startPos, hit.point, Color.red);
            return false;
        }

        Debug.DrawLine(startPos, targetPos, Color.green);
        return true;
    }

    protected bool IsGroundAhead()
    {
        float dirX = isFacingRight ? 1f : -1f;
        
        Vector3 checkPos = transform.position + new Vector3(dirX * ledgeCheckX, 0.5f, 0f); 
        
        bool isGroundDetected = Physics.Raycast(checkPos, Vector3.down, ledgeCheckY, groundLayer);
        return isGroundDetected;
    }

    /// <summary>
    /// Проверяет, есть ли что-то впереди (стена, пол или другой враг)
    /// </summary>
    protected bool IsObstacleAhead()
    {
        Vector3 origin = transform.position + Vector3.up * 0.5f;
        Vector3 direction = isFacingRight ? Vector3.right : Vector3.left;

        bool isObstacleDetected = Physics.Raycast(origin, direction, wallCheckDistance, obstacleLayers);
        
        if (isObstacleDetected) Debug.DrawRay(origin, direction * wallCheckDistance, Color.red);

        return isObstacleDetected;
    }

    protected void StopMovement()
    {
        // Only horizontal velocity is cleared; the Y component is kept so a fall continues.
        rb.linearVelocity = new Vector3(0f, rb.linearVelocity.y, 0f);
        if (anim) anim.SetFloat("Speed", 0f);
    }

    protected float GetDistanceToPlayer()
    {
        // With no player the distance is float.MaxValue, which fails every range comparison.
        if (playerTransform == null) return float.MaxValue;
        // Measured from playerCheckPoint when it is set, so detectionRange and attackRange are
        // spheres around that point, as the gizmos draw them.
        float dist = (playerCheckPoint != null) 
            ? Vector3.Distance(playerCheckPoint.position, playerTransform.position)
            : Vector3.Distance(transform.position, playerTransform.position);
        return dist;
    }

    protected void PatrolBehavior()
    {
        // With patrol off the enemy stands still and the timers are not advanced.
        if (!enablePatrol)
        {
            StopMovement();
            return;
        }

        _patrolTimer -= Time.deltaTime;

        if (_isPatrolWaiting)
        {
            StopMovement();

            if (_patrolTimer <= 0f)
            {
                _isPatrolWaiting = false;
                _patrolTimer = Random.Range(minWalkTime, maxWalkTime);
                
                // Random.value above 0.5 picks right, giving a roughly even chance of each
                // direction.
                bool shouldFaceRight = Random.value > 0.5f;
                SetFacingDirection(shouldFaceRight);

                // If the new direction is blocked, the enemy turns back and starts walking that
                // way next frame. The walking branch turns it again if that side is also blocked.
                if (IsObstacleAhead() || (stopAtLedges && !IsGroundAhead()))
                {
                    SetFacingDirection(!shouldFaceRight);
                    return; 
                }
            }
        }
        else
        {
            // A walking enemy turns at an edge or wall and still moves this frame, in the new
            // direction.
            bool shouldTurn = (stopAtLedges && !IsGroundAhead()) || IsObstacleAhead();

            if (shouldTurn)
            {
                SetFacingDirection(!isFacingRight);
            }

            float dirX = isFacingRight ? 1f : -1f;
                rb.linearVelocity = new Vector3(dirX * moveSpeed, rb.linearVelocity.y, 0f);
            
            if (anim) anim.SetFloat("Speed", 1f);

            // When the walk time runs out, a new wait of fresh random length begins.
            if (_patrolTimer <= 0f)
            {
                _isPatrolWaiting = true;
                _patrolTimer = Random.Range(minIdleTime, maxIdleTime);
            }
        }
    }

    protected virtual void OnEnemyDied()
    {
        // Keeps death handling to a single run even if the event fires twice.
        if (isDead) return;
        isDead = true;

        rb.linearVelocity = Vector3.zero;
        // Once the body is kinematic and every collider under the object is disabled, it no longer
        // reacts to physics or contacts.
        rb.isKinematic = true;

        Collider[] colliders = GetComponentsInChildren<Collider>();
        foreach (Collider col in colliders)
        {
            col.enabled = false;
        }

        if (health != null) health.enabled = false;

        if (anim) 
        {
            anim.SetTrigger("Die");
            anim.SetFloat("Speed", 0f);
        }

        // Disabling the component stops Update, so the AI does nothing more after death.
        enabled = false;
    }

    protected virtual void OnDrawGizmosSelected()
    {
        // The detection and attack spheres use the same origin as GetDistanceToPlayer. The magenta
        // and red lines show the ledge and wall rays for the current facing.
        Vector3 origin = (playerCheckPoint != null) ? playerCheckPoint.position : transform.position;
        Gizmos.color = Color.yellow;
        Gizmos.DrawWireSphere(origin, detectionRange);
        Gizmos.color = Color.red;
        Gizmos.DrawWireSphere(origin, attackRange);

        // Ledge Check
        float dirX = isFacingRight ? 1f : -1f;
        Vector3 ledgeCheckPos = transform.position + new Vector3(dirX * ledgeCheckX, 0.5f, 0f);
        Gizmos.color = Color.magenta;
        Gizmos.DrawLine(ledgeCheckPos, ledgeCheckPos + (Vector3.down * ledgeCheckY));

        // Wall Check
        Vector3 wallOrigin = transform.position + Vector3.up * 0.5f;
        Gizmos.color = Color.red;
        Gizmos.DrawLine(wallOrigin, wallOrigin + (isFacingRight ? Vector3.right : Vector3.left) * wallCheckDistance);
    }
}
