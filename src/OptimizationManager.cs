using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Turns registered CullableObjects off beyond cullDistance from the player, and on again within it.
/// </summary>
public class OptimizationManager : MonoBehaviour
{
    public static OptimizationManager Instance { get; private set; }

    [SerializeField] private float cullDistance = 30f;

    private readonly List<CullableObject> _objects = new List<CullableObject>();
    private Transform _player;

    private void Awake()
    {
        Instance = this;
    }

    private void OnDestroy()
    {
        if (Instance == this) Instance = null;
    }

    private void Start()
    {
        GameObject playerObject = GameObject.FindGameObjectWithTag("Player");
        if (playerObject != null) _player = playerObject.transform;
    }

    public void Register(CullableObject obj)
    {
        if (!_objects.Contains(obj)) _objects.Add(obj);
    }

    public void Unregister(CullableObject obj)
    {
        _objects.Remove(obj);
    }

    private void Update()
    {
        if (_player == null) return;

        foreach (CullableObject obj in _objects)
        {
            bool isNear = Vector3.Distance(obj.transform.position, _player.position) <= cullDistance;
            if (obj.gameObject.activeSelf != isNear) obj.gameObject.SetActive(isNear);
        }
    }
}
