/*
 * Plays the game end to end through the host's text commands. Start sends console output into Log,
 * boots the host and runs "wait 40". Each test then mixes Play commands with direct edits of the
 * level, such as moving the player or enemies or calling TakeDamage, and checks positions, health,
 * active objects, scene names or lines printed to Log. The helpers are internal and static so
 * RuleTests can reuse them through a using static.
 */
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>
/// One test a job of the game, played on the level that example/ builds, through the
/// host's own commands.
/// </summary>
public class JobTests
{
    /// <summary>
    /// Holds everything printed since the last Start; Start replaces it with a fresh writer, so
    /// each test searches only its own output for lines such as "[sound] footstep".
    /// </summary>
    internal static StringWriter Log;

    internal static void Start()
    {
        System.Console.SetOut(Log = new StringWriter());
        Host.Start();
        Play("wait 40");
    }

    internal static void Play(params string[] commands)
    {
        // A command the host refuses (Run returns false) fails the test there, with the command
        // text as the message, and the commands after it are not run.
        foreach (var command in commands) Assert.True(Host.Run(command), command);
    }

    internal static GameObject Find(string name) => Engine.Find(name);
    internal static Transform Player => Level.Player.transform;
    internal static Health PlayerHealth => Level.Player.GetComponent<Health>();
    /// <summary>
    /// The height defaults to 0 and z always becomes 0.
    /// </summary>
    internal static void PlaceAt(float x, float y = 0f) => Player.position = new Vector3(x, y);
    /// <summary>
    /// Find returns null for an unknown name, and calling GetComponent on that null throws a
    /// NullReferenceException.
    /// </summary>
    internal static T Part<T>(string name) => Find(name).GetComponent<T>();

    /// <summary>
    /// Opens the inventory menu, picks the numbered slot and closes the menu, the same steps
    /// MasksAndInventory takes one by one.
    /// </summary>
    internal static void Choose(string slot)
    {
        Play("menu");
        Play("pick " + slot, "close");
    }

    [Fact]
    public void Run()
    {
        Start();
        Play("right 30");
        // A precision of 1 compares values rounded to one decimal place, so 2.96 passes and 3.06
        // (which rounds to 3.1) fails; a yaw of 90 means the player faces +x.
        Assert.Equal(3f, Player.position.x, 1);
        Assert.Equal(90f, Player.eulerAngles.y, 0);
        Assert.Contains("[sound] footstep", Log.ToString());
        Play("left 30");
        Assert.Equal(270f, Player.eulerAngles.y, 0);
        Assert.Equal(0f, Player.position.z);
    }

    [Fact]
    public void Jump()
    {
        Start();
        bool RisesAfterJump()
        {
            Play("wait 25");
            float before = Player.position.y;
            Play("jump");
            return Player.position.y > before;
        }
        // The first jump starts from the ground; RisesAfterJump waits 25 steps and jumps again, so
        // the test expects the next jump to lift the player and the one after it not to.
        Play("jump");
        Assert.True(RisesAfterJump());
        Assert.False(RisesAfterJump());
        Play("wait 120");
        Assert.Equal(0f, Player.position.y, 2);
        Play("jump");
        Assert.True(Player.position.y > 1f);
    }

    [Fact]
    public void Dash()
    {
        Start();
        PlaceAt(26);
        Play("right 30");
        Choose("1");
        float x = Player.position.x;
        Play("dash", "wait 12");
        // A precision of 0 rounds to whole units, so the dash must carry the player about 4 units
        // without leaving the ground; a second dash 12 steps later must add no distance.
        Assert.Equal(x + 4f, Player.position.x, 0);
        Assert.Equal(0f, Player.position.y, 1);
        Play("dash", "wait 12");
        Assert.Equal(x + 4f, Player.position.x, 0);
    }

    [Fact]
    public void WallSlideAndWallJump()
    {
        Start();
        Play("left 40");
        Choose("1");
        // With the slot 1 mask worn the player jumps at the left wall; the next 10 steps must
        // lower it by 0.1 to 2.3 units, so it neither hangs still nor falls further.
        Play("left 40", "jump", "left 20");
        float y = Player.position.y;
        Play("left 10");
        Assert.InRange(y - Player.position.y, 0.1f, 2.3f);
        // Landed, the wall is left behind: a jump in open air pushes nowhere.
        Play("wait 40", "right 30", "jump", "wait 20");
        float x = Player.position.x;
        Play("jump", "wait 5");
        Assert.Equal(x, Player.position.x, 2);
        // Back at the wall, a jump from the slide must push the player right past x -5.
        Play("wait 60", "left 40", "jump", "left 20", "left 10", "jump", "wait 5");
        Assert.True(Player.position.x > -5f);
        // Landed after the push, with the stick released: the player stands still.
        Play("wait 60");
        x = Player.position.x;
        Play("wait 60");
        Assert.Equal(x, Player.position.x, 2);
    }

    /// <summary>
    /// Puts the player at x 69.5 and EnemyMelee at x 71, both at height 1 and 1.5 units apart, and
    /// returns the enemy's Health for Sword, Gun and Block.
    /// </summary>
    internal static Health NextToMeleeEnemy()
    {
        PlaceAt(69.5f, 1f);
        Find("EnemyMelee").transform.position = new Vector3(71, 1);
        return Part<Health>("EnemyMelee");
    }

    [Fact]
    public void Sword()
    {
        Start();
        var enemy = NextToMeleeEnemy();
        Play("attack", "wait 40");
        // One swing leaves the enemy at 1 health, and 40 steps later the sword's collider is off
        // again.
        Assert.Equal(1, enemy.CurrentHealth);
        Assert.False(Part<Collider>("Sword").enabled);
    }

    [Fact]
    public void Gun()
    {
        Start();
        Play("switch");
        Assert.True(Find("Gun").activeSelf);
        Assert.False(Find("Sword").activeSelf);
        var enemy = NextToMeleeEnemy();
        // From x 67, 4 units from the enemy, the attack still takes one health and no
        // Bullet(Clone) remains 30 steps later; right after a jump and an attack a bullet does
        // exist.
        PlaceAt(67f, 1f);
        Play("attack", "wait 30");
        Assert.Equal(1, enemy.CurrentHealth);
        Assert.Null(Find("Bullet(Clone)"));
        Play("jump", "attack");
        Assert.NotNull(Find("Bullet(Clone)"));
    }

    [Fact]
    public void Block()
    {
        Start();
        NextToMeleeEnemy();
        Play("block 120");
        Assert.Contains("Bullet/Attack Blocked!", Log.ToString());
        Assert.Contains("[sound] block impact", Log.ToString());
        // Blocking for 120 steps beside the enemy keeps all 3 health and prints both the block
        // message and the block sound.
        Assert.Equal(3, PlayerHealth.CurrentHealth);
    }

    [Fact]
    public void OneWayPlatform()
    {
        Start();
        Play("right 100", "jump", "wait 60");
        // Running right and jumping leaves the player on the one-way platform at y 2.75; "hop"
        // must drop it through to the ground.
        Assert.Equal(2.75f, Player.position.y, 2);
        Play("hop", "wait 30");
        Assert.Equal(0f, Player.position.y, 2);
    }

    [Fact]
    public void MasksAndInventory()
    {
        Start();
        PlaceAt(26);
        Play("right 30", "menu");
        Assert.Contains("slot 1: Dash Mask", Log.ToString());
        Assert.True(Level.InventoryMenu.activeSelf && Cursor.visible);
        Play("pick 1", "close");
        Assert.True(Level.Player.EnableDash);
        Assert.True(Find("Dash Mask").activeSelf);
        Assert.False(Level.InventoryMenu.activeSelf);
    }

    [Fact]
    public void HealthAndHud()
    {
        Start();
        Play("right 160");
        // Host.Status holds the HUD text: the walk first costs one health, the next stretch
        // restores it and the last raises the maximum to 4.
        Assert.Contains("HP 2/3", Host.Status());
        Play("right 50");
        Assert.Contains("HP 3/3", Host.Status());
        Play("right 50");
        Assert.Contains("HP 4/4", Host.Status());
    }

    [Fact]
    public void PlayerDeathReloadsTheLevel()
    {
        Start();
        var player = Level.Player;
        // TakeDamage(3) empties the default 3 health. "right 10" must then leave x at 0, and 60
        // steps later the old player reference reads as null while Level.Player has full health
        // again.
        PlayerHealth.TakeDamage(3, Vector3.zero);
        Play("right 10");
        Assert.Equal(0f, Player.position.x, 2);
        Play("wait 60");
        Assert.True(player == null);
        Assert.Equal(3, PlayerHealth.CurrentHealth);
    }

    [Fact]
    public void MeleeEnemy()
    {
        Start();
        var enemy = Find("EnemyMelee").transform;
        float x = enemy.position.x;
        // Left alone EnemyMelee must move; with the player 5 units to its left it must close in
        // past x 70 and hurt the player. Two damage then kills it, making its Rigidbody kinematic
        // and disabling its collider and script.
        Play("wait 240");
        Assert.NotEqual(x, enemy.position.x);
        PlaceAt(66f, 1f);
        enemy.position = new Vector3(71, 1);
        Play("wait 30");
        Assert.True(enemy.position.x < 70f);
        Play("wait 120");
        Assert.True(PlayerHealth.CurrentHealth < 3);
        Part<Health>("EnemyMelee").TakeDamage(2, Vector3.zero);
        Play("wait 1");
        Assert.True(Part<Rigidbody>("EnemyMelee").isKinematic);
        Assert.False(Part<Collider>("EnemyMelee").enabled || Part<EnemyMelee>("EnemyMelee").enabled);
    }

    [Fact]
    public void FlyingEnemy()
    {
        Start();
        var flyer = Part<Rigidbody>("EnemyFlying");
        // Abs lets the patrol go either way at 3; with the player under it the flyer must speed up
        // to 6 while staying at height 3, and one damage makes it sink, shrink and then vanish.
        Assert.Equal(3f, Mathf.Abs(flyer.linearVelocity.x), 1);
        PlaceAt(flyer.transform.position.x);
        Play("wait 2");
        Assert.Equal(6f, Mathf.Abs(flyer.linearVelocity.x), 1);
        Assert.Equal(3f, flyer.transform.position.y, 2);
        Assert.Contains("[sound] flyer screech", Log.ToString());
        Part<Health>("EnemyFlying").TakeDamage(1, Vector3.zero);
        Play("wait 40");
        Assert.True(flyer.transform.position.y < 3f && flyer.transform.localScale.x < 1f);
        Play("wait 30");
        Assert.Null(Find("EnemyFlying"));
    }

    /// <summary>
    /// Places the player fromBoss units to the left of BossEnemy at height 0; with the boss at x
    /// 80, Distance(12) gives x 68.
    /// </summary>
    internal static void Distance(float fromBoss) => PlaceAt(Find("BossEnemy").transform.position.x - fromBoss);

    [Fact]
    public void Boss()
    {
        Start();
        // At 12 units the boss must shoot, and at 4 it must hold the sword and not the gun.
        // Killing it must hide HeadMask and leave the wall-jump mask active as a root object.
        Distance(12);
        Play("wait 60");
        Assert.Contains("[sound] boss shot", Log.ToString());
        Assert.NotNull(Find("BossBullet(Clone)"));
        Distance(4);
        Play("wait 2");
        Assert.True(Find("BossSword").activeSelf && !Find("BossGun").activeSelf);
        Play("wait 120");
        Assert.Contains("[sound] boss swing", Log.ToString());
        Part<Health>("BossEnemy").TakeDamage(3, Vector3.zero);
        var drop = Find("MaskWallJump (Boss Drop)");
        Assert.False(Find("HeadMask").activeSelf);
        Assert.True(drop.activeSelf && drop.transform.parent == null);
    }

    [Fact]
    public void SpikeTrap()
    {
        Start();
        PlaceAt(15);
        Play("wait 5");
        // The first touch at x 15 costs one health and swaps the trap's material; staying 130 more
        // steps costs only one more.
        Assert.Equal(2, PlayerHealth.CurrentHealth);
        Assert.Equal("Bloody Spikes", Part<MeshRenderer>("SpikeTrap").material.name);
        Play("wait 130");
        Assert.Equal(1, PlayerHealth.CurrentHealth);
    }

    [Fact]
    public void LevelTrigger()
    {
        Start();
        PlaceAt(147);
        Play("right 30", "wait 60");
        Assert.Equal("Level2", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void WallJumpMaskHintAndEndGame()
    {
        Start();
        Part<Health>("BossEnemy").TakeDamage(3, Vector3.zero);
        Play("wait 2");
        PlaceAt(Find("MaskWallJump (Boss Drop)").transform.position.x);
        Play("wait 30");
        // Standing on the dropped mask moves the camera to x 140, and 40 steps later EndGame is
        // the active scene.
        Assert.Equal(140f, Find("Main Camera").transform.position.x, 1);
        Play("wait 40");
        Assert.Equal("EndGame", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void LanguageMaskPickup()
    {
        Start();
        PlaceAt(34);
        Play("right 30");
        Assert.Null(Find("LanguageMaskPickup"));
    }

    [Fact]
    public void UniversalMover()
    {
        Start();
        var mover = Find("UniversalMover").transform;
        Vector3 start = mover.position;
        float yaw = mover.eulerAngles.y;
        Play("wait 30");
        // DeltaAngle gives the signed shortest turn, so a yaw going from 350 to 35 still counts as
        // 45; the mover must also move, but by less than 1 unit.
        Assert.Equal(45f, Mathf.DeltaAngle(yaw, mover.eulerAngles.y), 0);
        Assert.NotEqual(start, mover.position);
        Assert.InRange(Vector3.Distance(start, mover.position), 0f, 1f);
    }

    [Fact]
    public void SmartVisualCuller()
    {
        Start();
        PlaceAt(44);
        Play("wait 2");
        Assert.True(Part<Animator>("SmartVisualCuller").enabled && Part<UniversalMover>("SmartVisualCuller").enabled);
        PlaceAt(0);
        Play("wait 2");
        // Near x 44 the culler must run both its Animator and its mover; with the player back at 0
        // it must turn both off.
        Assert.False(Part<Animator>("SmartVisualCuller").enabled || Part<UniversalMover>("SmartVisualCuller").enabled);
    }

    [Fact]
    public void CullableObjects()
    {
        Start();
        Assert.True(Find("Crate A").activeSelf && !Find("Crate B").activeSelf);
        PlaceAt(45);
        Play("wait 2");
        Assert.True(!Find("Crate A").activeSelf && Find("Crate B").activeSelf);
    }

    [Fact]
    public void DropdownSample()
    {
        Start();
        Play("dropdown 2 1", "click");
        // "click" submits the two dropdown values; with -1 as the second value the sample must
        // print the selection error.
        Assert.Contains("Selected values: 2 - 1", Log.ToString());
        Play("dropdown 0 -1", "click");
        Assert.Contains("Error: Please make a selection", Log.ToString());
    }
}
