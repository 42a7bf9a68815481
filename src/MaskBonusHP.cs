/*
 * Raises the player's maximum health by heartsToAdd on trigger contact, then removes itself; a
 * colliding object without a Health component leaves the pickup in place.
 */
using UnityEngine;

public class MaskBonusHP : MonoBehaviour
{
    [SerializeField] private int heartsToAdd = 1; // Сколько макс. сердец добавит

    private void OnTriggerEnter(Collider other)
    {
        if (!other.CompareTag("Player")) return;

        Health health = other.GetComponent<Health>();
        if (health != null)
        {
            // Вызываем метод прибавки здоровья
            health.IncreaseMaxHealth(heartsToAdd);
            Destroy(gameObject);
        }
    }
}
