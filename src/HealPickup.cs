using UnityEngine;

public class HealPickup : MonoBehaviour
{
    [SerializeField] private int healAmount = 1; // Сколько сердец лечит

    private void OnTriggerEnter(Collider other)
    {
        if (!other.CompareTag("Player")) return;

        Health health = other.GetComponent<Health>();
        
        // Лечим только если игрок ранен
        if (health != null && health.CurrentHealth < health.MaxHealth)
        {
            health.Heal(healAmount);
            // Only destroyed when healing happened, so at full health the heart stays in place to
            // be taken later.
            Destroy(gameObject);
        }
        // Если здоровье полное, то сердечко не подберется
    }
}
