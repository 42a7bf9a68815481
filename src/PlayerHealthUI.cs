/*
 * Shows the player's health as a row of slots: one background item and one coin per point of max
 * HP, with coins past current health hidden. While enabled it listens to Health.OnHealthChanged,
 * and it also refreshes once on enable. The item lists are rebuilt from the prefabs only when
 * their size no longer matches the max.
 */
using UnityEngine;
using System.Collections.Generic;

public class PlayerHealthUI : MonoBehaviour
{
    [Header("Links")]
    [SerializeField] private Health playerHealth;

    [Header("Background (Max HP)")]
    [Tooltip("Контейнер для заднего фона (пустых слотов)")]
    [SerializeField] private Transform backgroundContainer;
    [Tooltip("Префаб задника (темный кружок, пустой слот и т.д.)")]
    [SerializeField] private GameObject backgroundPrefab;

    [Header("Active (Current HP)")]
    [Tooltip("Контейнер для активных монеток")]
    [SerializeField] private Transform activeContainer;
    [Tooltip("Префаб активной монетки (HPcoin)")]
    [SerializeField] private GameObject activeCoinPrefab;

    private List<GameObject> _bgItems = new List<GameObject>();
    private List<GameObject> _activeItems = new List<GameObject>();

    private void OnEnable()
    {
        if (playerHealth != null)
        {
            playerHealth.OnHealthChanged.AddListener(UpdateUI);
            UpdateUI(playerHealth.CurrentHealth, playerHealth.MaxHealth);
        }
    }

    private void OnDisable()
    {
        if (playerHealth != null) playerHealth.OnHealthChanged.RemoveListener(UpdateUI);
    }

    public void UpdateUI(int current, int max)
    {
        // The sizes differ on the first call or after a max-health change. If a prefab or
        // container is missing, its list stays empty, so the rebuild repeats on every update.
        if (_bgItems.Count != max || _activeItems.Count != max)
        {
            RebuildContainers(max);
        }

        for (int i = 0; i < _activeItems.Count; i++)
        {
            // With max 5 and current 3, coins 0 to 2 show and coins 3 and 4 hide; a current of
            // zero or below hides all of them.
            bool shouldBeVisible = i < current;
            if (_activeItems[i].activeSelf != shouldBeVisible)
            {
                _activeItems[i].SetActive(shouldBeVisible);
            }
        }
    }

    private void RebuildContainers(int maxCount)
    {
        // Destroy takes effect at the end of the frame, but the lists are cleared now so only the
        // new items are tracked.
        foreach (var item in _bgItems) if (item != null) Destroy(item);
        foreach (var item in _activeItems) if (item != null) Destroy(item);
        _bgItems.Clear();
        _activeItems.Clear();

        for (int i = 0; i < maxCount; i++)
        {
            if (backgroundPrefab && backgroundContainer)
            {
                GameObject bgObj = Instantiate(backgroundPrefab, backgroundContainer);
                bgObj.name = $"BG_Slot_{i}";
                // Keeps slot i at position i among the container's children so the layout order
                // matches the index.
                bgObj.transform.SetSiblingIndex(i); 
                _bgItems.Add(bgObj);
            }
            
            if (activeCoinPrefab && activeContainer)
            {
                GameObject activeObj = Instantiate(activeCoinPrefab, activeContainer);
                activeObj.name = $"HP_Coin_{i}";
                activeObj.transform.SetSiblingIndex(i); 
                _activeItems.Add(activeObj);
            }
        }
    }
}
