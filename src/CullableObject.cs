/*
 * Registers each instance with the OptimizationManager singleton on Start and unregisters it on
 * destroy, whenever that instance exists.
 */
using UnityEngine;

public class CullableObject : MonoBehaviour
{
    private void Start()
    {
        if (OptimizationManager.Instance != null)
        {
            OptimizationManager.Instance.Register(this);
        }
    }

    private void OnDestroy()
    {
        if (OptimizationManager.Instance != null)
        {
            OptimizationManager.Instance.Unregister(this);
        }
    }
}
