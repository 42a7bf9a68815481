using System.Collections;
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class EnemyFlying : EnemyBase
{
    [Header("Flying Settings")]
    [SerializeField] private float normalSpeed = 3f;
    [SerializeField] private float aggroSpeed = 6f;
    
    [Header("Aggro Zone (Box)")]
    [SerializeField] private Vector3 detectionSize = new Vector3(8f, 6f, 2f);
    [SerializeField] private Vector3 detectionOffset = Vector3.zero; 

    [Header("Audio")]
    [SerializeField] private AudioClip aggroSfx;
    
    [Header("Death Effect")]
    [SerializeField] private float spinSpeed = 720f;
    [SerializeField] private float shrinkDuration = 1f;

    // Variables
    private bool _isAggro = false;
    private AudioSource _audioSource;

    protected override void Start()
    {
        base.Start();
        
        _audioSource = GetComponent<AudioSource>();

        // Setup Physics
        rb.useGravity = false; 
        // Freeze Y position and all rotations
        rb.constraints = RigidbodyConstraints.FreezePositionY | RigidbodyConstraints.FreezeRotation;
    }

    /// <summary>
    /// Replaces the base loop entirely: no line of sight, no attacks, and patrol goes on even when
    /// no player exists.
    /// </summary>
    protected override void Update()
    {
        if (isDead) return;

        // 1. Check Aggro Zone
        CheckAggro();

        // 2. Handle Flight
        HandleMovement();
    }

    private void CheckAggro()
    {
        Collider[] hits = Physics.OverlapBox(transform.position + detectionOffset, detectionSize / 2, Quaternion.identity);
        
        bool playerInside = false;
        foreach (Collider hit in hits)
        {
            if (hit.CompareTag("Player"))
            {
                playerInside = true;
                break;
            }
        }

        // Агрессия сработала
        if (playerInside && !_isAggro)
        {
            PlayAggroSound();
        }

        _isAggro = playerInside;
    }

    private void PlayAggroSound()
    {
        if (aggroSfx != null && _audioSource != null)
        {
            _audioSource.pitch = Random.Range(0.9f, 1.1f);
            _audioSource.PlayOneShot(aggroSfx);
        }
    }

    private void HandleMovement()
    {
        // 1. Проверка препятствий
        if (IsWallAhead())
        {
            Flip();
        }

        // 2. Выбор скорости
        float targetSpeed = _isAggro ? aggroSpeed : normalSpeed;
        
        // 3. Движение по оси X
        float direction = isFacingRight ? 1f : -1f;
        // Y is forced to 0 every frame, so the flyer keeps only horizontal motion.
        rb.linearVelocity = new Vector3(direction * targetSpeed, 0f, 0f); 
        
        if (anim) anim.SetFloat("Speed", _isAggro ? 2f : 1f);
    }

    private bool IsWallAhead()
    {
        // Основная точка проверки (центр тела)
        Vector3 origin = transform.position;
        
        // Направляем луч по оси X (вправо или влево)
        Vector3 dir = isFacingRight ? Vector3.right : Vector3.left;

        // Walls and other enemies are found with obstacleLayers, as EnemyBase.IsObstacleAhead does.
        return Physics.Raycast(origin, dir, wallCheckDistance, obstacleLayers);
    }
    
    private void Flip()
    {
        // Меняем состояние
        isFacingRight = !isFacingRight;

        // Вращаем на 90 или -90 градусов по Y.
        float angle = isFacingRight ? 90f : -90f;
        
        // Применяем вращение
        transform.rotation = Quaternion.Euler(0f, angle, 0f);
    }

    #region Stubs & Overrides
    protected override void MoveTowardsPlayer() { }
    protected override void PerformAttack() { }
    protected override void IdleBehavior() { }

    protected override void OnEnemyDied()
    {
        // isDead is set before any other step, so a second death event returns here.
        if (isDead) return; // Защита от двойного вызова

        // 1. Отключаем скрипт врага
        isDead = true; // Помечаем, что мертв
        enabled = false;
        
        if (health != null) health.enabled = false;
        
        // 2. Отключаем все Коллайдеры (чтобы труп не толкался и не бил игрока)
        Collider[] cols = GetComponentsInChildren<Collider>();
        foreach (var col in cols) col.enabled = false;

        // 3. Включаем Физику Гравитации
        rb.useGravity = true;
        rb.isKinematic = false;     // Убеждаемся, что физика активна
        rb.constraints = RigidbodyConstraints.None; // Разрешаем падать и переворачиваться
        
        // 4. Задаем начальный импульс
        // Если оставить rb.linearVelocity = Vector3.zero, он упадет за 0.2 секунды.
        // Чтобы была "летучая" анимация, замедляем его по горизонтали и подкидываем вверх.
        Vector3 fallForce = rb.linearVelocity;
        fallForce.x *= 0.5f; // Замедляем движение горизонтали
        // Up velocity of 1 gives a short lift before gravity takes over.
        fallForce.y = 1f;    // Даем небольшой подскок вверх перед падением
        rb.linearVelocity = fallForce;

        // 5. Запускаем эффекты (Вращение/Сжатие)
        StartCoroutine(DeathEffectRoutine());
    }

    private IEnumerator DeathEffectRoutine()
    {
        float timer = 0f;
        Vector3 initialScale = transform.localScale;

        // Добавляем кувырки в воздухе (чтобы вращение было видно даже при падении)
        rb.AddTorque(Random.insideUnitSphere * 10f, ForceMode.Impulse);

        while (timer < shrinkDuration)
        {
            timer += Time.deltaTime;
            // t goes from 0 to 1 over shrinkDuration; a zero duration skips the loop and destroys
            // the object at once.
            float t = timer / shrinkDuration;

            // Вращаем тушку по оси Z
            transform.Rotate(0f, 0f, spinSpeed * Time.deltaTime);
            
            // Сдуваемся
            transform.localScale = Vector3.Lerp(initialScale, Vector3.zero, t);
            yield return null;
        }
        
        Destroy(gameObject);
    }
    #endregion
    
    protected override void OnDrawGizmosSelected()
    {
        Gizmos.color = _isAggro ? Color.red : Color.green;
        Gizmos.DrawWireCube(transform.position + detectionOffset, detectionSize);
        
        // Debug wall check
        Gizmos.color = Color.cyan;
        Vector3 dir = isFacingRight ? Vector3.right : Vector3.left;
        Gizmos.DrawLine(transform.position, transform.position + dir * wallCheckDistance);
    }
}
