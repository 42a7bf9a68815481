/*
 * Makes a platform solid for the player only from above by adding or removing the player's layer
 * bit in the collider's excludeLayers. Each frame, Update compares the player's feet with the
 * platform top and switches collision to match. DropDown excludes the player for
 * fallThroughDuration and pauses that check so the player can fall through. Only the first
 * PlayerController found in Start is tracked.
 */
using UnityEngine;
using System.Collections;

[RequireComponent(typeof(Collider))]
public class OneWayPlatform : MonoBehaviour
{
    [Tooltip("Время, на которое отключается платформа при спрыгивании (S + Space)")]
    [SerializeField] private float fallThroughDuration = 0.3f;
    
    [Tooltip("Насколько выше платформы должны быть ноги, чтобы она стала твердой.")]
    [SerializeField] private float surfaceOffset = 0.05f; 

    // Хранит ссылку на коллайдер платформы
    private Collider _platformCollider;
    // Хранит ссылку на коллайдер игрока
    private Collider _playerCollider;
    /// <summary>
    /// Holds the single bit of the player's layer, e.g. layer 8 gives 256; it stays 0 if no player
    /// collider was found.
    /// </summary>
    private int _playerLayerMask;
    private bool _isDropping;

    private void Awake()
    {
        _platformCollider = GetComponent<Collider>();
    }

    private void Start()
    {
        PlayerController player = FindFirstObjectByType<PlayerController>();
        if (player != null)
        {
            _playerCollider = player.GetComponent<Collider>();
            
            if (_playerCollider != null)
            {
                // Получаем битовую маску для слоя игрока
                _playerLayerMask = 1 << _playerCollider.gameObject.layer;
            }
        }
        else
        {
            Debug.LogError("[OneWayPlatform] PlayerController не найден!");
        }
    }

    private void Update()
    {
        // While dropping, the per-frame check is paused so it cannot make the platform solid again
        // mid-fall.
        if (_playerCollider == null || _isDropping) return;

        // Динамическое управление коллизией в зависимости от высоты ног
        float playerFootY = _playerCollider.bounds.min.y;
        float platformTopY = _platformCollider.bounds.max.y;

        // With the top at 2.0 and an offset of 0.05, the platform is solid once the feet are at
        // 1.95 or higher, so a player standing slightly sunk into the surface stays supported.
        bool isSolid = playerFootY >= platformTopY - surfaceOffset;
        SetPlatformSolid(isSolid);
    }

    public void DropDown()
    {
        if (!_isDropping)
        {
            StartCoroutine(DisableCollisionRoutine());
        }
    }

    private IEnumerator DisableCollisionRoutine()
    {
        _isDropping = true;
        SetPlatformSolid(false); 
        
        Debug.Log("[Platform] Collision Disabled via excludeLayers for " + gameObject.name);
        
        // Once this ends, the Update check resumes. The feet are then below the top, so the
        // platform stays passable until the player is above it again.
        yield return new WaitForSeconds(fallThroughDuration);
        
        _isDropping = false;
    }

    private void SetPlatformSolid(bool isSolid)
    {
        if (isSolid)
        {
            // Удаляем слой игрока из excludeLayers, включая коллайдер обратно
            _platformCollider.excludeLayers &= ~_playerLayerMask;
        }
        else
        {
            // Добавляем слой игрока в excludeLayers, полностью отключая коллизию с ним
            _platformCollider.excludeLayers |= _playerLayerMask;
        }
    }
}
