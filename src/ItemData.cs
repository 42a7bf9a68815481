using UnityEngine;

/// <summary>
/// An inventory item asset: the ability it gives when chosen in the RadialMenu.
/// </summary>
public class ItemData : ScriptableObject
{
    public AbilityType ability;
}
