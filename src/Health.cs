/*
 * Tracks hit points and turns incoming damage into events, sounds and death handling. TakeDamage
 * ignores hits while dead and turns them into a block reaction when an attached PlayerController
 * is blocking. It also skips hits during the post-hit invulnerability window; otherwise it lowers
 * health, notifies listeners and either starts invulnerability or calls Die. Heal and
 * IncreaseMaxHealth raise health, capped at the maximum, and every OnHealthChanged call carries
 * the pair (current, max). When an object tagged Player dies, control passes to a
 * SceneTransitionManager, or the active scene reloads as a fallback.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections;

public class Health : MonoBehaviour, IDamageable
{
    [Header("Settings")]
    [SerializeField] private int maxHealth = 3;
    [SerializeField] private float invulnerabilityTime = 1.0f;
    [SerializeField] private bool destroyOnDeath = true;

    [Header("Audio")]
    [SerializeField] private AudioClip takeDamageSfx; 
    [SerializeField] private AudioClip dieSfx;        
    [SerializeField] private AudioClip healSfx;       
    private AudioSource _audioSource; 

    /// <summary>
    /// Serialized for inspection only; Awake overwrites it with maxHealth.
    /// </summary>
    [SerializeField] private int _currentHealth;
    [SerializeField] private bool _isInvulnerable;

    public UnityEvent<int, int> OnHealthChanged; 
    public UnityEvent OnTakeDamage;
    public UnityEvent OnDeath;
    
    private PlayerController _playerController;

    public int MaxHealth => maxHealth;
    public int CurrentHealth => _currentHealth;
    public bool IsDead => _currentHealth <= 0;

    private void Awake()
    {
        _currentHealth = maxHealth;
        _playerController = GetComponent<PlayerController>();
        
        if (maxHealth <= 0)
        {
            Debug.LogError("ОШИБКА! MaxHealth равен 0 или меньше!");
        }

        // Sounds are played from this object's own source, so one is added when none exists.
        if (!TryGetComponent(out _audioSource))
        {
            _audioSource = gameObject.AddComponent<AudioSource>();
        }
    }

    private void Start()
    {
        // Sends the starting value once so listeners that subscribed before Start see the initial
        // health.
        OnHealthChanged?.Invoke(_currentHealth, maxHealth);
    }

    public void TakeDamage(int amount, Vector3 hitPoint)
    {
        if (IsDead) return;

        // Blocking is checked before invulnerability, so a blocked hit triggers the block impact
        // even inside the invulnerability window and never starts that window.
        if (_playerController != null && _playerController.IsBlocking)
        {
            _playerController.TriggerBlockImpact();
            Debug.Log("Bullet/Attack Blocked!");
            return; 
        }

        if (_isInvulnerable) 
        {
            return;
        }

        // There is no lower clamp: a hit of 3 on 1 HP gives -2, which IsDead still counts as dead.
        _currentHealth -= amount;
        
        if (takeDamageSfx && _audioSource)
        {
            _audioSource.pitch = Random.Range(0.9f, 1.1f); 
            _audioSource.PlayOneShot(takeDamageSfx);
        }

        Debug.Log($"{gameObject.name} took {amount} damage. HP: {_currentHealth}");

        OnTakeDamage?.Invoke(); 
        OnHealthChanged?.Invoke(_currentHealth, maxHealth);

        if (_currentHealth <= 0)
        {
            Die();
        }
        else
        {
            if (invulnerabilityTime > 0)
                StartCoroutine(InvulnerabilityRoutine());
        }
    }

    public void Heal(int amount)
    {
        if (IsDead) return;

        _currentHealth += amount;
        // Example: with max 3 and current 1, Heal(5) gives 6, which is cut back to 3.
        if (_currentHealth > maxHealth) _currentHealth = maxHealth;
        
        if (healSfx && _audioSource)
        {
            _audioSource.pitch = Random.Range(0.9f, 1.1f);
            _audioSource.PlayOneShot(healSfx);
        }

        OnHealthChanged?.Invoke(_currentHealth, maxHealth);
    }
    
    public void IncreaseMaxHealth(int amount)
    {
        maxHealth += amount;
        // Max and current rise by the same amount: at 2 of 3, IncreaseMaxHealth(1) gives 3 of 4.
        // Heal does nothing when dead, so a dead object only gains max.
        Heal(amount);
    }

    private void Die()
    {
        // Resets the time scale to 1 so whatever OnDeath and the scene transition start runs at
        // normal time.
        Time.timeScale = 1f;

        OnDeath?.Invoke();
        
        if (dieSfx)
        {
            PlaySoundAtPointWithPitch(dieSfx, transform.position);
        }

        if (gameObject.CompareTag("Player"))
        {
            SceneTransitionManager transitionManager = FindFirstObjectByType<SceneTransitionManager>();
            if (transitionManager != null)
            {
                transitionManager.OnPlayerDeath();
            }
            else
            {
                Debug.LogError("SceneTransitionManager НЕ НАЙДЕН! Аварийная перезагрузка.");
                Invoke(nameof(ForceReload), 3f);
                // A Destroy would cancel the Invoke, so the object stays until the reload.
                return;
            }
        }

        if (destroyOnDeath)
        {
            Destroy(gameObject);
        }
    }
    
    private void PlaySoundAtPointWithPitch(AudioClip clip, Vector3 position)
    {
        // The sound plays from a separate object so it survives the Destroy in Die; that object
        // removes itself 0.1 s after the clip length.
        GameObject tempGO = new GameObject("TempAudio_" + clip.name);
        tempGO.transform.position = position;
        AudioSource aSource = tempGO.AddComponent<AudioSource>();
        
        if (AudioManager.Instance)
        {
            aSource.outputAudioMixerGroup = AudioManager.Instance.GetSFXGroup();
        }

        aSource.clip = clip;
        aSource.spatialBlend = 1.0f;
        aSource.pitch = Random.Range(0.9f, 1.1f);
        aSource.Play();

        Destroy(tempGO, clip.length + 0.1f);
    }

    // Эта функция теперь вызывается только если SceneTransitionManager не найден
    private void ForceReload()
    {
        UnityEngine.SceneManagement.SceneManager.LoadScene(UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
    }

    /// <summary>
    /// Only started after a hit that leaves health above zero; if the object is destroyed, the
    /// coroutine stops with it.
    /// </summary>
    private IEnumerator InvulnerabilityRoutine()
    {
        _isInvulnerable = true;
        yield return new WaitForSeconds(invulnerabilityTime);
        _isInvulnerable = false;
    }
}
