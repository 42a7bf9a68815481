using UnityEngine;

public class DamageDealer : MonoBehaviour
{
    [SerializeField] private int damage = 1;
    [SerializeField] private string targetTag; 
    [SerializeField] private bool destroyOnImpact = true;

    private void OnTriggerEnter(Collider other)
    {
        // 1. Проверка тега (Owner)
        // Если targetTag не пустой, проверяем, совпадает ли тег цели
        if (!string.IsNullOrEmpty(targetTag) && !other.CompareTag(targetTag))
        {
            return;
        }

        // 2. Пробуем найти IDamageable
        // Сначала ищем на самом объекте
        IDamageable target = other.GetComponent<IDamageable>();
        
        // Если не нашли, ищем в родителях (для коллайдеров на дочерних объектах)
        if (target == null)
        {
            // Lets a collider on a child object still damage the IDamageable on its parent.
            target = other.GetComponentInParent<IDamageable>();
        }

        if (target != null)
        {
            target.TakeDamage(damage, transform.position);
            
            if (destroyOnImpact)
            {
                Destroy(gameObject);
            }
        }
        // 3. Если цели нет (например, стена или пол)
        else if (destroyOnImpact)
        {
            // Исчезаем только при попадании в землю
            if (other.gameObject.layer == LayerMask.NameToLayer("Ground") || other.CompareTag("Ground"))
            {
                Destroy(gameObject);
            }
        }
    }
}
