/*
 * Removes this pickup when an object tagged Player enters its trigger.
 */
using UnityEngine;

public class LanguageMaskPickup : MonoBehaviour
{
    private void OnTriggerEnter(Collider other)
    {
        if (!other.CompareTag("Player")) return;

        Destroy(gameObject); 
    }
}
