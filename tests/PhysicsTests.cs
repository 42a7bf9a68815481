using UnityEngine;
using Xunit;
using static Build;

public class PhysicsTests
{
    class HitRecorder : MonoBehaviour
    {
        public ControllerColliderHit last;
        void OnControllerColliderHit(ControllerColliderHit hit) => last = hit;
    }

    [Fact]
    public void CharacterControllerLandsStopsAtWallsAndPassesExcludedColliders()
    {
        CharacterController mover = null;
        HitRecorder hits = null;
        Collider platform = null;
        Scene("Moves", () =>
        {
            Box(Object("Ground", new Vector3(0, -0.5f), layer: "Ground"), new Vector3(20, 1, 2));
            Box(Object("Wall", new Vector3(3, 2), tag: "Wall"), new Vector3(1, 4, 2));
            platform = Box(Object("Platform", new Vector3(-3, 3)), new Vector3(2, 0.2f, 2));
            var go = Object("Mover", new Vector3(0, 2), layer: "Player");
            mover = go.AddComponent<CharacterController>();
            mover.center = Vector3.up;
            hits = go.AddComponent<HitRecorder>();
        });
        mover.Move(Vector3.down * 5);
        Assert.True(mover.isGrounded);
        Assert.Equal(0f, mover.transform.position.y, 3);

        mover.Move(Vector3.right * 5);
        Assert.Equal(2f, mover.transform.position.x, 3);
        Assert.Equal("Wall", hits.last.gameObject.name);
        Assert.Equal(-1f, hits.last.normal.x);

        mover.transform.position = new Vector3(-3, 0.5f);
        platform.excludeLayers = LayerMask.GetMask("Player");
        mover.Move(Vector3.up * 3);
        Assert.Equal(3.5f, mover.transform.position.y, 3);
    }
}
