using UnityEngine;
using UnityEngine.Events;
using TMPro;
using System.Collections.Generic;

/// <summary>
/// The inventory's ring of slots. AddItem puts the item for a pickup's id into the next slot;
/// choosing a slot hands its ItemData to OnItemSelected (PlayerController.OnAbilitySelected).
/// </summary>
public class RadialMenu : MonoBehaviour
{
    [Tooltip("Every item that can be picked up; an item's id is its ability")]
    [SerializeField] private ItemData[] allItems;
    [Tooltip("Slot labels, in order")]
    [SerializeField] private TextMeshProUGUI[] slotLabels;

    public UnityEvent<Object> OnItemSelected;

    private readonly List<ItemData> _items = new List<ItemData>();

    public void AddItem(int itemId)
    {
        ItemData item = System.Array.Find(allItems, i => i != null && (int)i.ability == itemId);
        if (item == null || _items.Contains(item)) return;

        _items.Add(item);
        for (int i = 0; i < slotLabels.Length; i++)
        {
            slotLabels[i].text = i < _items.Count ? _items[i].name : "";
        }
    }

    public void SelectSlot(int index)
    {
        if (index >= 0 && index < _items.Count)
        {
            OnItemSelected.Invoke(_items[index]);
        }
    }
}
