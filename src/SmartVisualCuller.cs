using UnityEngine;

/// <summary>
/// Disables animation and listed visual scripts while the renderer is off-screen; these callbacks
/// need a Renderer on this same object.
/// </summary>
public class SmartVisualCuller : MonoBehaviour
{
    [Header("Heavy Components")]
    [Tooltip("Аниматор, который нужно выключать вне экрана")]
    [SerializeField] private Animator anim;

    [Tooltip("Любые другие скрипты, которые нужны только для визуала (например, эффекты следов)")]
    [SerializeField] private MonoBehaviour[] visualScripts;

    private void Start()
    {
        // Автопоиск аниматора, если не назначен
        if (anim == null) anim = GetComponentInChildren<Animator>();
    }

    // Срабатывает, когда враг попал в поле зрения любой камеры
    private void OnBecameVisible()
    {
        // Включаем компоненты
        if (anim != null) anim.enabled = true;
        
        // visualScripts must be assigned in the inspector; a null array throws here.
        foreach (var script in visualScripts)
        {
            if (script != null) script.enabled = true;
        }
        
        // Скрипты логики (EnemyBase) мы не трогаем, они продолжают работать
    }

    // Срабатывает, когда враг ушел из поля зрения
    private void OnBecameInvisible()
    {
        // Отключаем компоненты
        if (anim != null) anim.enabled = false;
        
        foreach (var script in visualScripts)
        {
            if (script != null) script.enabled = false;
        }
    }
}
