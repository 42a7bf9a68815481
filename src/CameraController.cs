using UnityEngine;
using System.Collections;

/// <summary>
/// Follows the player at an offset; FocusOnTarget follows another target for a while, then the
/// player again.
/// </summary>
public class CameraController : MonoBehaviour
{
    [SerializeField] private Transform player;
    [SerializeField] private Vector3 offset = new Vector3(0f, 2f, -10f);

    private Transform _target;
    private Coroutine _focusCoroutine;

    private void Start()
    {
        if (player == null)
        {
            GameObject playerObject = GameObject.FindGameObjectWithTag("Player");
            if (playerObject != null) player = playerObject.transform;
        }
        _target = player;
    }

    private void LateUpdate()
    {
        if (_target != null) transform.position = _target.position + offset;
    }

    public void FocusOnTarget(Transform target, float duration)
    {
        if (_focusCoroutine != null) StopCoroutine(_focusCoroutine);
        _focusCoroutine = StartCoroutine(FocusRoutine(target, duration));
    }

    private IEnumerator FocusRoutine(Transform target, float duration)
    {
        _target = target;
        yield return new WaitForSeconds(duration);
        _target = player;
        _focusCoroutine = null;
    }
}
