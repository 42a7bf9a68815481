/*
 * Spins an object at a constant rate and oscillates its local position around its starting point
 * along moveOffset, either as a sine wave or a linear ping-pong. Start records the initial local
 * position and converts a phase fraction into a time offset. Update then rotates the object each
 * frame, and ApplyMovement rebuilds the position from that stored start, so offsets never
 * accumulate. In the editor, a gizmo shows the travel range.
 */
using UnityEngine;

// this script rotates and moves an object
public class UniversalMover : MonoBehaviour
{
public bool randomInitialRotation;

    [Header("Rotation")]
    [Tooltip("Скорость вращения (градусы в секунду)")]
    public Vector3 rotateSpeed = Vector3.zero; 
    [Tooltip("Space.Self - вращать вокруг себя, Space.World - вокруг мировых осей")]
    public Space rotationSpace = Space.Self;

    [Header("Movement")]
    public MoveType movementType = MoveType.SineWave;
    public SpaceMode movementSpace; 
    [Tooltip("Смещение от начальной точки")]
    public Vector3 moveOffset = new Vector3(0f, 0.5f, 0f);
    public float moveSpeed = 1f;

    [Header("Phase / Timing")]
    [Range(0f, 1f)]
    public float startPhase = 0f; 
    public bool randomizeStartPhase = false; 

    private Vector3 _startLocalPosition;
    private Quaternion _startLocalRotation;
    private float _timeOffset;

    public enum MoveType
    {
        None = 0,
        SineWave = 1,
        LinearPingPong = 2
    }

    public enum SpaceMode
    {
        Parent = 0,
        Self = 1
    }

    private void Start()
    {
        _startLocalPosition = transform.localPosition;
        _startLocalRotation = transform.localRotation;

        float phaseShift = randomizeStartPhase ? Random.value : startPhase;
        
        // Phase is a 0–1 fraction of one cycle. A sine wave repeats every 2π, while PingPong(t, 1)
        // returns after 2 units, so phase 0.25 gives an offset of π/2 or 0.5.
        if (movementType == MoveType.SineWave)
            _timeOffset = phaseShift * Mathf.PI * 2f;
        else
            _timeOffset = phaseShift * 2f; 

        if (randomInitialRotation)
        {
            transform.localRotation = Random.rotation;
        }
    }

    // Update is called once per frame
    private void Update()
    {
        if (rotateSpeed != Vector3.zero)
        {
            transform.Rotate(rotateSpeed * Time.deltaTime, rotationSpace);
        }

        if (movementType != MoveType.None)
        {
            ApplyMovement();
        }
    }

    private void ApplyMovement()
    {
        float t = (Time.time * moveSpeed) + _timeOffset;
        
        Vector3 targetOffset = Vector3.zero;

        switch (movementType)
        {
            case MoveType.SineWave:
                float sineval = Mathf.Sin(t);
                targetOffset = moveOffset * sineval;
                break;
                
            case MoveType.LinearPingPong:
                // PingPong bounces t between 0 and 1, and this remaps the result to -1..1 so the
                // motion spans ±moveOffset like the sine; for example, t=0.25 gives -0.5.
                float linearVal = Mathf.PingPong(t, 1f); 
                linearVal = (linearVal * 2f) - 1f;
                targetOffset = moveOffset * linearVal;
                break;
        }

        Vector3 finalLocalOffset;
        
        if (movementSpace == SpaceMode.Parent)
        {
            finalLocalOffset = targetOffset;
        }
        else 
        {
            // Uses the current local rotation, so with a nonzero rotateSpeed the offset axis turns
            // along with the spin.
            finalLocalOffset = (transform.localRotation) * targetOffset;
        }

        transform.localPosition = _startLocalPosition + finalLocalOffset;
    }

    private void OnDrawGizmosSelected()
    {
        if (movementType == MoveType.None || moveOffset == Vector3.zero)
            return;

        // Draws from the current position rather than the recorded start, so the line is centered
        // wherever the object sits in the editor.
        Vector3 startPos = transform.position;

        Gizmos.color = Color.cyan;

        Vector3 gizmoOffset = moveOffset;

        if (movementSpace == SpaceMode.Self)
        {
            gizmoOffset = transform.rotation * moveOffset;
        }
        else
        {
            // Without a parent, the offset is drawn along world axes, which matches an unrotated
            // parent space.
            if (transform.parent != null)
            {
                 gizmoOffset = transform.parent.rotation * moveOffset;
            }
        }

        Gizmos.DrawLine(startPos - gizmoOffset, startPos + gizmoOffset);
        Gizmos.DrawWireSphere(startPos + gizmoOffset, 0.1f);
        Gizmos.DrawWireSphere(startPos - gizmoOffset, 0.1f);
    }
}
