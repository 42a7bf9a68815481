using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;
using static Build;

public class PhysicsTests
{
    class HitRecorder : MonoBehaviour
    {
        public ControllerColliderHit last;
        void OnControllerColliderHit(ControllerColliderHit hit) => last = hit;
    }

    static GameObject Ground(float x, float width) => Box(Object("Ground", new Vector3(x, -0.5f), layer: "Ground"), new Vector3(width, 1, 2)).gameObject;

    [Fact]
    public void CharacterControllerLandsStopsAtWallsAndPassesExcludedColliders()
    {
        CharacterController mover = null;
        HitRecorder hits = null;
        Collider platform = null;
        Scene("Moves", () =>
        {
            Ground(0, 20);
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

    static InputAction.CallbackContext Press => new InputAction.CallbackContext(InputActionPhase.Started);

    [Fact]
    public void PlayerJumpsUpToMaxNumberOfJumpsAndAgainAfterLanding()
    {
        PlayerController player = null;
        Scene("Jumps", () =>
        {
            Ground(0, 20);
            var go = Object("Player", Vector3.zero, tag: "Player", layer: "Player");
            player = Add<PlayerController>(go);
            go.GetComponent<CharacterController>().center = Vector3.up;
            Add<Health>(go, ("destroyOnDeath", false));
        });
        Engine.RunFrames(5);
        float Height() => player.transform.position.y;
        bool RisesAfterJump()
        {
            Engine.RunFrames(25);
            float before = Height();
            player.Jump(Press);
            Engine.RunFrame();
            return Height() > before;
        }

        player.Jump(Press);
        Assert.True(RisesAfterJump());
        Assert.False(RisesAfterJump());

        Engine.RunFrames(120);
        Assert.Equal(0f, Height(), 2);
        player.Jump(Press);
        Engine.RunFrames(10);
        Assert.True(Height() > 1f);
    }

    [Fact]
    public void ProjectileHurtsItsTargetOnceAndIsDestroyed()
    {
        Projectile bullet = null;
        Health enemy = null;
        Scene("Shot", () =>
        {
            var target = Object("Enemy", new Vector3(4, 0), tag: "Enemy", layer: "Enemy");
            Box(target, Vector3.one);
            enemy = Add<Health>(target, ("maxHealth", 3), ("invulnerabilityTime", 0f));
            var go = Object("Bullet", Vector3.zero);
            Box(go, new Vector3(0.2f, 0.2f, 0.2f), trigger: true);
            bullet = Add<Projectile>(go);
        });
        bullet.Initialize(Vector3.right, 20f, 1, "Enemy");
        Engine.RunFrames(30);
        Assert.Equal(2, enemy.CurrentHealth);
        Assert.True(bullet == null);
    }
}
