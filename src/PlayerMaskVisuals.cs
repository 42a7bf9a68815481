/*
 * Shows the mask objects bound to a given ability type and hides every other bound mask.
 */
using UnityEngine;
using System.Collections.Generic;

public class PlayerMaskVisuals : MonoBehaviour
{
    [Header("Mask Settings")]
    [SerializeField] private List<MaskBinding> masks = new List<MaskBinding>();
    
    [System.Serializable]
    public struct MaskBinding
    {
        public string name; 
        public AbilityType type; 
        public GameObject maskObject; 
    }

    public void ActivateMask(AbilityType type)
    {
        foreach (var binding in masks)
        {
            if (binding.maskObject)
            {
                // Several bindings may share a type, and all of them become active. Bindings
                // without an object are skipped.
                bool shouldBeActive = (binding.type == type);
                
                if (binding.maskObject.activeSelf != shouldBeActive)
                {
                    binding.maskObject.SetActive(shouldBeActive);
                }
            }
        }
    }
}
