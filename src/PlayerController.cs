/*
 * Drives a side-on character: the Input System callbacks only record input or start actions, and
 * Update applies gravity each frame, then either moves and turns the body or holds it in place
 * horizontally while it attacks on the ground or blocks. The flags for death, attacking, blocking
 * and dashing are shared by every handler and decide which actions may start. A ground attack ends
 * through the AE_ animation event methods or through a timed Invoke fallback. OnAbilitySelected
 * turns on at most one of dash, double jump or wall jump. LateUpdate snaps the body back to the
 * depth it had at Start.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.InputSystem;

[RequireComponent(typeof(CharacterController), typeof(AudioSource))]
public class PlayerController : MonoBehaviour
{
    private CharacterController _characterController;

    [SerializeField] private Animator _animator;

    [Header("Audio SFX")]
    [SerializeField] private AudioClip jumpSfx;
    [SerializeField] private AudioClip doubleJumpSfx;
    [SerializeField] private AudioClip dashSfx;
    [SerializeField] private AudioClip swordAttackSfx;
    [SerializeField] private AudioClip gunShootSfx;
    [SerializeField] private AudioClip switchWeaponSfx;
    [SerializeField] private AudioClip blockImpactSfx;
    [SerializeField] private AudioClip footstepSfx;

    /// <summary>
    /// Seconds between footstep sounds while walking on the ground.
    /// </summary>
    [SerializeField] private float footstepInterval = 0.4f;

    private AudioSource _audioSource;
    private float _footstepTimer;
    private bool _isDead = false;
    private bool _isAttacking = false;
    private bool _isBlocking = false;

    public bool IsAttacking => _isAttacking;
    public bool IsBlocking => _isBlocking;
    
    [SerializeField] private float speed = 6f;
    Vector2 _input;
    /// <summary>
    /// Holds the horizontal factor in x, which is the input or a wall-jump push, and the vertical
    /// velocity in y, which ApplyGravity copies in. ApplyMovement scales the whole vector, vertical
    /// included, by speed and _speedMultiplier.
    /// </summary>
    Vector3 _direction;
    [SerializeField] private float smoothTime = 0.05f;
    /// <summary>
    /// Running state that SmoothDampAngle in ApplyRotation needs between frames.
    /// </summary>
    private float _currentVelocity;
    float _velocity;
    /// <summary>
    /// Scaled by gravityMultiplier, so by default the fall speed grows by 9.81 * 3 = 29.43 per
    /// second.
    /// </summary>
    float _gravity = -9.81f;
    [SerializeField] private float gravityMultiplier = 3.0f;
    [SerializeField] private float jumpPower = 8;
    [SerializeField] private int maxNumberOfJumps = 2;
    /// <summary>
    /// Jumps made since the last landing. WaitForLanding resets it to zero.
    /// </summary>
    int _numberOfJumps = 0;
    
    public int MaxNumberOfJumps
    {
        get => maxNumberOfJumps;
        set => maxNumberOfJumps = value;
    }

    [Header("Dash Settings")]
    [SerializeField] private float dashPower = 20f;
    [SerializeField] private float dashDuration = 0.2f;
    [SerializeField] private float dashCooldown = 1f;
    private bool _canDash = true;
    private bool _isDashing;

    public bool EnableDash { get; set; }

    [Header("Wall Jump Settings")]
    [SerializeField] private float wallJumpForce = 10f;
    [SerializeField] private float wallJumpSideForce = 12f;

    [Header("Wall Slide Settings")]
    [SerializeField] private float wallSlideSpeed = 2f;
    /// <summary>
    /// Set only by OnAbilitySelected. Both wall sliding and wall jumping need it.
    /// </summary>
    private bool _canWallJumpActive;
    private Vector3 _wallNormal;
    private bool _isWallSliding;
    
    [Header("Weapon System")]
    [SerializeField] private WeaponType currentWeapon = WeaponType.Sword;
    [SerializeField] private GameObject swordModel, gunModel;
    [SerializeField] private Collider swordCollider;
    
    [Header("Ranged Weapon")]
    [SerializeField] private GameObject bulletPrefab;
    [SerializeField] private Transform firePoint;
    [SerializeField] private float bulletSpeed = 20f;
    [SerializeField] private int gunDamage = 1;
    
    [Header("Combat Settings")]
    [SerializeField] private bool randomizeAttacks = true;
    [SerializeField] private float attackCooldown = 0.5f;
    
    [Header("Air Combat Balance")]
    [SerializeField, Range(0f, 1f)] private float airShootSlowdownFactor = 0.4f;
    [SerializeField] private float airShootSlowdownDuration = 0.25f;

    private float _speedMultiplier = 1f;
    private Coroutine _airSlowdownCoroutine;

    [Header("Visuals")]
    [SerializeField] private PlayerMaskVisuals maskVisuals;

    private float _lastAttackTime;
    
    /// <summary>
    /// Captured in Start and enforced in LateUpdate.
    /// </summary>
    private float _fixedZPosition;

    private void Awake()
    {
        _characterController = GetComponent<CharacterController>();
        _health = GetComponent<Health>();
        _audioSource = GetComponent<AudioSource>();
        
        if (_animator == null)
        {
            _animator = GetComponentInChildren<Animator>();
        }
        
        if (maskVisuals == null)
        {
            maskVisuals = GetComponent<PlayerMaskVisuals>();
        }

        // The blade stays harmless until AE_EnableDamage turns it on.
        if (swordCollider != null)
        {
            swordCollider.enabled = false;
        }
    }

    private void Start()
    {
        _fixedZPosition = transform.position.z;
        if (_animator != null)
        {
            // Notes which optional parameters exist, so UpdateAnimationParams sets only those and
            // Unity logs no warnings about missing parameters.
            foreach (AnimatorControllerParameter param in _animator.parameters)
            {
                if (param.name == "IsWallSliding") _hasIsWallSlidingParam = true;
                if (param.name == "VerticalVelocity") _hasVerticalVelocityParam = true;
            }
        }
        UpdateWeaponVisuals();
    }

    [Header("Inventory")]
    [SerializeField] private GameObject InventoryMenu;
    private bool isMenuOpen = false;
    
    private Health _health;

    private void Update() 
    {
        // Runs before the death check, so a dead body keeps falling with gravity.
        ApplyGravity();

        if (_isDead)
        {
            _characterController.Move(new Vector3(0, _velocity, 0) * Time.deltaTime);
            return;
        }

        // Leaving the ground ends a block at once.
        if (_isBlocking && !IsGrounded())
        {
            _isBlocking = false;
            if (_animator) _animator.SetBool("IsBlocking", false);
        }

        // The lock applies only on the ground. If the body walks off a ledge mid-swing, movement
        // comes back while _isAttacking is still true.
        bool isAttackLocked = _isAttacking && IsGrounded();

        // A dash fits neither branch, because PerformDash moves the controller itself.
        if (!isAttackLocked && !_isDashing && !_isBlocking)
        {
            ApplyRotation();
            ApplyMovement();
            HandleFootsteps();
        }
        else if (isAttackLocked || _isBlocking)
        {
             _characterController.Move(new Vector3(0, _velocity, 0) * Time.deltaTime);
        }

        HandleInventoryInput();
        UpdateAnimationParams();
    }

    private void HandleFootsteps()
    {
        // Steps count down only while grounded, moving and not sliding on a wall.
        if (IsGrounded() && _input.magnitude > 0.1f && !_isWallSliding)
        {
            _footstepTimer -= Time.deltaTime;
            if (_footstepTimer <= 0f)
            {
                PlaySound(footstepSfx, 0.3f);
                _footstepTimer = footstepInterval;
            }
        }
        else
        {
            // Any pause primes the timer, so the first step sounds 0.1 s after movement resumes.
            _footstepTimer = 0.1f; 
        }
    }

    private void PlaySound(AudioClip clip, float volume = 1f)
    {
        if (clip != null && _audioSource != null)
        {
            // Pitch is set on the shared source before every sound, so each clip varies by up to
            // 10 percent.
            _audioSource.pitch = Random.Range(0.9f, 1.1f);
            _audioSource.PlayOneShot(clip, volume);
        }
    }

    private bool _hasIsWallSlidingParam;
    private bool _hasVerticalVelocityParam;

    private void UpdateAnimationParams()
    {
        if (_animator == null) return;
        
        // Reports zero speed during a locked ground attack or a block, so the walk animation stops
        // while the body holds still.
        float animSpeed = (_isAttacking && IsGrounded()) || _isBlocking ? 0f : Mathf.Abs(_input.x);
        _animator.SetFloat("Speed", animSpeed);
        _animator.SetBool("IsGrounded", IsGrounded());
        if (_hasIsWallSlidingParam) _animator.SetBool("IsWallSliding", _isWallSliding);
        if (_hasVerticalVelocityParam) _animator.SetFloat("VerticalVelocity", _velocity);
    }

    public void SwitchWeapon(InputAction.CallbackContext context)
    {
        if (_isDead || _isAttacking || _isDashing || _isBlocking) return;

        if (context.started)
        {
            // Flips between the two weapons on the press phase only.
            currentWeapon = currentWeapon == WeaponType.Sword ? WeaponType.Gun : WeaponType.Sword;
            PlaySound(switchWeaponSfx, 1f);
            UpdateWeaponVisuals();
        }
    }

    private void UpdateWeaponVisuals()
    {
        if (swordModel != null) swordModel.SetActive(currentWeapon == WeaponType.Sword);
        if (gunModel != null) gunModel.SetActive(currentWeapon == WeaponType.Gun);
        
        if (_animator != null) 
        {
            _animator.SetInteger("WeaponID", (int)currentWeapon);
            _animator.ResetTrigger("Attack");
            _animator.ResetTrigger("Shoot");
        }
    }

    public void Attack(InputAction.CallbackContext context)
    {
        if (_isDead || _isDashing || _isBlocking) return;
        if (_isAttacking) return; 

        // Example: an attack at t = 2.0 with a cooldown of 0.5 allows the next one from t = 2.5.
        if (context.started && Time.time >= _lastAttackTime + attackCooldown)
        {
            if (currentWeapon == WeaponType.Sword)
            {
                // A sword press in the air does nothing and uses none of the cooldown.
                if (!IsGrounded()) return;
                StartGroundAttack();
            }
            else if (currentWeapon == WeaponType.Gun)
            {
                if (IsGrounded()) StartGroundAttack();
                else PerformAirShoot();
            }
        }
    }

    private void StartGroundAttack()
    {
        _isAttacking = true;
        _lastAttackTime = Time.time;

        if (_animator != null)
        {
            _animator.ResetTrigger("Attack");
            _animator.ResetTrigger("Shoot");
            _animator.SetBool("IsAttacking", true);
        }

        if (currentWeapon == WeaponType.Sword)
        {
            if (_animator != null)
            {
                // The integer overload of Random.Range excludes its upper bound, so this picks 1
                // or 2.
                int attackType = randomizeAttacks ? Random.Range(1, 3) : 1;
                _animator.SetInteger("AttackType", attackType);
                _animator.SetTrigger("Attack");
            }
            PlaySound(swordAttackSfx, 1f);
            
            CancelInvoke(nameof(ForceStopAttack));
            // Ends the attack after one second if AE_FinishAttack never fires. Cancelling first
            // keeps only one fallback pending.
            Invoke(nameof(ForceStopAttack), 1.0f);
        }

        else
        {
            // A ground shot spawns no bullet here; AE_EnableDamage spawns it when the animation
            // event fires.
            if (_animator != null)
            {
                _animator.SetTrigger("Shoot");
            }
            
            CancelInvoke(nameof(ForceStopAttack));
            Invoke(nameof(ForceStopAttack), 0.5f);
        }
    }

    /// <summary>
    /// Leaves _isAttacking unset, so shooting in the air fires at once and never locks movement.
    /// </summary>
    private void PerformAirShoot()
    {
        _lastAttackTime = Time.time;
        SpawnProjectile();
        PlaySound(gunShootSfx, 1f);
        
        if (_animator != null)
        {
            _animator.SetTrigger("Shoot");
        }

        // Restarting the coroutine makes the slowdown last a full period from the latest shot.
        if (_airSlowdownCoroutine != null) StopCoroutine(_airSlowdownCoroutine);
        _airSlowdownCoroutine = StartCoroutine(AirSlowdownRoutine());
    }

    private IEnumerator AirSlowdownRoutine()
    {
        _speedMultiplier = airShootSlowdownFactor;
        yield return new WaitForSeconds(airShootSlowdownDuration);
        _speedMultiplier = 1f;
        _airSlowdownCoroutine = null;
    }

    public void AE_FinishAttack()
    {
        ForceStopAttack();
    }

    private void ForceStopAttack()
    {
        // Stops a pending fallback so it cannot cut short a later attack.
        CancelInvoke(nameof(ForceStopAttack));
        _isAttacking = false;
        
        if (swordCollider != null) swordCollider.enabled = false;
        
        if (_animator != null)
        {
            _animator.SetBool("IsAttacking", false);
            _animator.ResetTrigger("Attack");
            _animator.ResetTrigger("Shoot");
        }
    }

    public void AE_EnableDamage()
    {
        if (currentWeapon == WeaponType.Sword)
        {
            if (swordCollider != null) swordCollider.enabled = true;
        }
        else if (currentWeapon == WeaponType.Gun)
        {
            // Spawns only during a ground attack, so a late animation event after the attack ends
            // fires nothing.
            if (_isAttacking) 
            {
                SpawnProjectile();
                PlaySound(gunShootSfx, 1f);
            }
        }
    }

    public void AE_DisableDamage()
    {
        if (swordCollider != null) swordCollider.enabled = false;
    }

    private void SpawnProjectile()
    {
        if (bulletPrefab == null || firePoint == null) return;

        GameObject obj = Instantiate(bulletPrefab, firePoint.position, Quaternion.identity);
        Projectile proj = obj.GetComponent<Projectile>();
        
        if (proj != null)
        {
            // ApplyRotation turns toward 90 or -90 degrees, and eulerAngles reports -90 as 270, so
            // 90 fires right and 270 fires left.
            Vector3 dir = transform.eulerAngles.y > 0 && transform.eulerAngles.y < 180 ? Vector3.right : Vector3.left;
            proj.Initialize(dir, bulletSpeed, gunDamage, "Enemy");
        }
    }

    public void Block(InputAction.CallbackContext context)
    {
        // Any state that forbids blocking also ends a block already in progress, whatever phase
        // the callback is in.
        if (_isDead || _isAttacking || _isDashing || currentWeapon != WeaponType.Sword)
        {
            if (_isBlocking)
            {
                _isBlocking = false;
                if (_animator) _animator.SetBool("IsBlocking", false);
            }
            return;
        }

        // A block starts on the performed phase, only on the ground, and ends on cancel.
        if (context.performed)
        {
            if (IsGrounded())
            {
                _isBlocking = true;
                if (_animator) _animator.SetBool("IsBlocking", true);
            }
        }
        else if (context.canceled)
        {
            _isBlocking = false;
            if (_animator) _animator.SetBool("IsBlocking", false);
        }
    }

    /// <summary>
    /// Plays the reaction without checking _isBlocking.
    /// </summary>
    public void TriggerBlockImpact()
    {
        if (_animator) _animator.SetTrigger("BlockImpact");
        PlaySound(blockImpactSfx, 1f);
    }

    public void Move(InputAction.CallbackContext context)
    {
        // Overwrites _direction.x on every callback, which also replaces any wall-jump push still
        // in effect.
        _input = context.ReadValue<Vector2>();
        _direction = new Vector3(_input.x, 0, 0);
    }

    public void Jump(InputAction.CallbackContext context)
    {
        if (_isDead || _isAttacking || _isBlocking) return;
        if (!context.started) return;

        // A wall jump ignores and leaves unchanged the jump count. Clearing _wallNormal means the
        // body must touch a wall again before the next wall jump.
        if (_canWallJumpActive && !IsGrounded() && Mathf.Abs(_wallNormal.x) > 0.1f)
        {
            _velocity = wallJumpForce;
            // Example: a wall to the right has a normal x of -1, so the push becomes -12 and
            // points away from the wall. ApplyMovement then eases it back toward the input.
            _direction.x = _wallNormal.x * wallJumpSideForce;
            _wallNormal = Vector3.zero;
            if (_animator) _animator.SetTrigger("Jump");
            PlaySound(doubleJumpSfx != null ? doubleJumpSfx : jumpSfx, 1f);
            return;
        }

        // With a maximum of 2, a ground jump makes the count 1, an air jump makes it 2, and a
        // third press is refused. On the ground a jump is always allowed.
        if (!IsGrounded() && _numberOfJumps >= maxNumberOfJumps) return;

        // After walking off a ledge the count is still 0, so the first air jump counts as 1 and
        // starts the landing watch.
        if (_numberOfJumps == 0)
        {
            StartCoroutine(WaitForLanding());
        }

        _numberOfJumps++;
        _velocity = jumpPower;
        if (_animator) _animator.SetTrigger("Jump");
        PlaySound(_numberOfJumps == 1 ? jumpSfx : (doubleJumpSfx != null ? doubleJumpSfx : jumpSfx), 1f);
    }
    
    public void Dash(InputAction.CallbackContext context)
    {
        // EnableDash stays false until OnAbilitySelected picks Dash.
        if (!EnableDash || _isDead || _isAttacking || _isBlocking) return;
        if (context.started && _canDash)
        {
            StartCoroutine(PerformDash());
        }
    }

    private IEnumerator PerformDash()
    {
        _canDash = false;
        _isDashing = true;
        PlaySound(dashSfx, 1f);
        
        // ApplyGravity returns early while _isDashing is true, so the dash stays level, with no
        // rise or fall.
        _velocity = 0f; 
        _direction.y = 0f;

        float originalAnimSpeed = 1f;
        if (_animator != null) 
        {
            originalAnimSpeed = _animator.speed;
            // Freezes the current animation pose for the length of the dash.
            _animator.speed = 0f; 
        }

        // With a direction of magnitude above 0.1, the dash follows the input side. Otherwise it
        // follows the facing, which after ApplyRotation points along plus or minus x.
        Vector3 dashDir = (_direction.sqrMagnitude > 0.01f ? new Vector3(_direction.x, 0, _direction.z).normalized : transform.forward);

        float startTime = Time.time;
        // By default the dash covers about 20 * 0.2 = 4 units.
        while (Time.time < startTime + dashDuration)
        {
            _characterController.Move(dashDir * dashPower * Time.deltaTime);
            yield return null;
        }

        _isDashing = false;
        
        if (_animator != null)
        {
            _animator.speed = originalAnimSpeed; 
        }

        // The cooldown counts from the end of the dash, so dashes start at least 1.2 s apart by
        // default.
        yield return new WaitForSeconds(dashCooldown);
        _canDash = true;
    }

    private void ApplyGravity() 
    {
        if (_isDashing) return; 

        // On landing, a small downward speed keeps the controller touching the ground so
        // isGrounded stays true. Horizontal motion goes back to the raw input, which drops any
        // wall-jump push.
        if (IsGrounded() && _velocity < 0)
        {
            _velocity = -2f;
            _isWallSliding = false; 
            _wallNormal = Vector3.zero;
            _direction.x = _input.x;
        }
        else
        {
            CheckWallSlide();
            if (_isWallSliding)
            {
                // Mathf.Max caps the fall at -wallSlideSpeed, so by default it never falls faster
                // than -2 before speed scaling.
                _velocity = Mathf.Max(_velocity + _gravity * gravityMultiplier * Time.deltaTime, -wallSlideSpeed);
            }
            else
            {
                _velocity += _gravity * gravityMultiplier * Time.deltaTime;
            }
        }
        _direction.y = _velocity;
    }

    private void CheckWallSlide()
    {
        // Sliding needs the wall-jump ability, no ground contact, a wall normal with a sideways
        // part and a downward velocity.
        if (_canWallJumpActive && !IsGrounded() && Mathf.Abs(_wallNormal.x) > 0.1f && _velocity < 0)
        {
            _isWallSliding = true;
        }
        else
        {
            _isWallSliding = false;
        }
    }

    private void ApplyRotation()
    {
        // Near-zero input keeps the last facing.
        if (Mathf.Abs(_direction.x) < 0.01f) return;

        float targetAngle = _direction.x > 0 ? 90f : -90f;
        float angle = Mathf.SmoothDampAngle(transform.eulerAngles.y, targetAngle, ref _currentVelocity, smoothTime);
        transform.rotation = Quaternion.Euler(0f, angle, 0f);
    }
    
    private void ApplyMovement() 
    {
        _characterController.Move(_direction * speed * _speedMultiplier * Time.deltaTime);

        // On the ground, ApplyGravity sets horizontal speed back to the input.
        if (!_isWallSliding && Mathf.Abs(_direction.x) > 0.01f && !IsGrounded())
        {
             // Air control: at 60 fps the blend factor is about 0.083, so a push of -12 with no
             // input shrinks to about -11 in one frame.
             _direction.x = Mathf.Lerp(_direction.x, _input.x, Time.deltaTime * 5f); 
        }
    }

    private void HandleInventoryInput()
    {
        // Reads the legacy Input class: the menu stays open only while E is held.
        if (Input.GetKeyDown(KeyCode.E)) 
        {
            SetMenuState(true);
        }
        else if (Input.GetKeyUp(KeyCode.E)) 
        {
            SetMenuState(false);
        }
    }

    private void SetMenuState(bool open)
    {
        isMenuOpen = open;
        if (InventoryMenu != null) InventoryMenu.SetActive(open);

        // The cursor is free while the menu is open and locked to the view otherwise.
        Cursor.visible = open;
        Cursor.lockState = open ? CursorLockMode.None : CursorLockMode.Locked;
    }

    /// <summary>
    /// Accepts any UnityEngine.Object and ignores anything that is not ItemData.
    /// </summary>
    public void OnAbilitySelected(UnityEngine.Object itemObj)
    {
        ItemData selectedItem = itemObj as ItemData;
        if (selectedItem == null) return;

        // Resets all three abilities first, so at most one stays active. Any other ability value
        // leaves a single jump and neither dash nor wall jump.
        EnableDash = false;
        maxNumberOfJumps = 1; 
        _canWallJumpActive = false;

        switch (selectedItem.ability)
        {
            case AbilityType.Dash:
                EnableDash = true;
                break;
            case AbilityType.DoubleJump:
                maxNumberOfJumps = 2;
                break;
            case AbilityType.WallJump:
                _canWallJumpActive = true;
                break;
        }

        if (maskVisuals != null)
        {
            maskVisuals.ActivateMask(selectedItem.ability);
        }
    }
    
    private void OnControllerColliderHit(ControllerColliderHit hit)
    {
        // A wall normal is recorded only when touching in the air. A wall jump or a landing clears it.
        if (!IsGrounded() && hit.gameObject.CompareTag("Wall"))
        {
            _wallNormal = hit.normal;
        }
    }

    public void HopOff(InputAction.CallbackContext context)
    {
        if (!context.started) return;
        
        if (!IsGrounded()) return;
        
        // Casts 2 units down from just above the pivot, skipping the player's own layer.
        Vector3 origin = transform.position + Vector3.up * 0.1f; 
        int playerLayer = gameObject.layer;

        // Example: on layer 8 the mask is every bit except bit 8.
        int layerMask = ~(1 << playerLayer); 
        
        if (Physics.Raycast(origin, Vector3.down, out RaycastHit hit, 2.0f, layerMask))
        {
            OneWayPlatform platform = hit.collider.GetComponent<OneWayPlatform>();
            if (platform != null)
            {
                platform.DropDown();
                // A strong downward start carries the body through the platform.
                _velocity = -8f;
            }
        }
    }

    private IEnumerator WaitForLanding()
    {
        // Waits to leave the ground first, because a jump press happens while still grounded.
        yield return new WaitUntil(() => !IsGrounded());
        yield return new WaitUntil(IsGrounded);
        _numberOfJumps = 0;
    }
    
    private bool IsGrounded()
    {
        // Reflects the collisions of the most recent Move call, so checks made before this frame's
        // Move see last frame's result.
        return _characterController.isGrounded;
    }

    public void Die()
    {
        // Repeated calls do nothing after the first.
        if (_isDead) return;
        
        _isDead = true;
        _isBlocking = false;
        _isAttacking = false;
        
        if (swordCollider != null) swordCollider.enabled = false;
        
        if (_animator != null)
        {
            // Restores normal playback in case death came during a dash, which sets the speed to
            // zero.
            _animator.speed = 1f;
            _animator.SetTrigger("Die");
        }
    }
    public Vector2 GetMoveInput() => _input;

    private void LateUpdate()
    {
        // Runs after all of the frame's movement and corrects any drift in depth larger than
        // 0.001.
        if (Mathf.Abs(transform.position.z - _fixedZPosition) > 0.001f)
        {
            Vector3 fixedPos = transform.position;
            fixedPos.z = _fixedZPosition;
            transform.position = fixedPos;
        }
    }
}
