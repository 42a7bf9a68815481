/*
 * Covers the edge cases behind the JobTests jobs and reuses that class's Start, Play and placement
 * helpers through using static. The cases are actions refused in the wrong state, a blocked hit,
 * pickups that stay in the level, the boss's weapon switch distance, the flyer turning back, and a
 * reload after the transition manager is gone.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using Xunit;
using static JobTests;

/// <summary>
/// The rules and branches the jobs rest on, each on its own path through the level.
/// </summary>
public class RuleTests
{
    [Fact]
    public void AttacksAndAbilitiesRefusedInTheirWrongState()
    {
        Start();
        // An attack right after a jump must not swing, and a dash with no mask worn must neither
        // move the player nor play its sound.
        Play("jump", "attack", "wait 30");
        Assert.DoesNotContain("[sound] sword swing", Log.ToString());

        Play("wait 60", "dash", "wait 12");
        Assert.Equal(0f, Player.position.x, 2);
        Assert.DoesNotContain("[sound] dash", Log.ToString());
    }

    [Fact]
    public void BlockedHitTakesNoHealthAndStartsNoInvulnerability()
    {
        Start();
        // Block is called directly with a Performed context and then a Canceled one, so only the
        // first hit is absorbed; the second hit landing at once shows the block started no
        // invulnerability.
        Level.Player.Block(new InputAction.CallbackContext(InputActionPhase.Performed));
        PlayerHealth.TakeDamage(1, Vector3.zero);
        Assert.Equal(3, PlayerHealth.CurrentHealth);
        Level.Player.Block(new InputAction.CallbackContext(InputActionPhase.Canceled));
        PlayerHealth.TakeDamage(1, Vector3.zero);
        Assert.Equal(2, PlayerHealth.CurrentHealth);
    }

    [Fact]
    public void PickupsThatStay()
    {
        Start();
        PlaceAt(18);
        Play("right 30");
        Assert.NotNull(Find("HealPickup"));

        Object.Destroy(Level.Menu);
        Play("right 80");
        Assert.NotNull(Find("MaskDash"));
        PlaceAt(-2);
        Play("left 30");
        Assert.Null(Find("MaskWallJump"));
    }

    [Fact]
    public void BossKeepsTheSwordUntilPastTheBuffer()
    {
        Start();
        Distance(4);
        Play("wait 2");
        // At 7 units the boss keeps the sword for 200 steps; only at 9 does the gun come back.
        Distance(7);
        Play("wait 200");
        Assert.True(Find("BossSword").activeSelf);
        Distance(9);
        Play("wait 60");
        Assert.True(Find("BossGun").activeSelf);
    }

    [Fact]
    public void FlyerTurnsBackBeforeAnotherEnemy()
    {
        Start();
        Find("BossEnemy").transform.position = new Vector3(87, 0);
        Play("wait 360");
        Assert.True(Find("EnemyFlying").transform.position.x > 89f);
    }

    [Fact]
    public void DeathWithoutTransitionManagerStillReloads()
    {
        Start();
        Object.Destroy(Find("SceneTransitionManager"));
        // Build.Set sets destroyOnDeath to true on the player's Health; with
        // SceneTransitionManager destroyed, Level1 must still reload with a full-health player.
        Build.Set(PlayerHealth, "destroyOnDeath", true);
        Play("wait 1");
        PlayerHealth.TakeDamage(3, Vector3.zero);
        Play("wait 190");
        Assert.Equal(3, PlayerHealth.CurrentHealth);
        Assert.Equal("Level1", SceneManager.GetActiveScene().name);
    }
}
