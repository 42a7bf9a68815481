using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;
using static Build;

/// <summary>
/// The scenes, as Unity scene files would hold them, laid out along X. The level: the wall (-8), the
/// Wall Jump mask (-4), the start (0), a crate (5), the one-way platform (10), spikes (15), a heart
/// (20), the bonus HP mask (24), the Dash (28), Double Jump (32) and Language (36) masks, a mover (40),
/// a culled visual (44), a crate (50), the melee enemy on a raised floor (64 to 78), the flying enemy
/// between two hanging blocks (84 to 96), the boss (120), the exit sign (140) and the trigger to the
/// second level (150).
/// </summary>
public static class Level
{
    public static PlayerController Player;
    public static GameObject InventoryMenu, Sword;
    public static GameObject[] Masks;
    public static RadialMenu Menu;
    public static TextMeshProUGUI[] Slots;
    public static Transform HudSlots, HudCoins;
    public static DropdownSample Dropdowns;
    public static TMP_Dropdown Plain, WithPlaceholder;
    public static TextMeshProUGUI DropdownText;

    public static void Register()
    {
        SceneManager.Register("Level1", BuildLevel);
        SceneManager.Register("Level2", () => Common(new Vector3(0, 0)));
        SceneManager.Register("EndGame", () => Add<TextMeshProUGUI>(Object("The End", Vector3.zero), ("text", "Thanks for playing!")));
    }

    static AudioClip Sound(string name) => AudioClip.Create(name, 22050, 1, 44100, false);

    static AnimationClip Clip(float length, params (float time, string function)[] events)
    {
        var clip = new AnimationClip { length = length };
        foreach (var (time, function) in events) clip.AddEvent(new AnimationEvent { time = time, functionName = function });
        return clip;
    }

    static GameObject Solid(string name, Vector3 position, Vector3 size, string tag = "Untagged", string layer = "Default")
    {
        var go = Object(name, position, tag: tag, layer: layer);
        Box(go, size);
        return go;
    }

    static GameObject Pickup(string name, float x)
    {
        var go = Object(name, new Vector3(x, 0), layer: "Ignore Raycast");
        Box(go, new Vector3(0.8f, 1.2f, 2), trigger: true, center: new Vector3(0, 0.6f));
        return go;
    }

    static GameObject Bullet(string name)
    {
        var go = GameObject.Prefab(name);
        Box(go, new Vector3(0.3f, 0.3f, 1), trigger: true);
        Add<Projectile>(go, ("solidLayerMask", LayerMask.GetMask("Default", "Ground")));
        return go;
    }

    static GameObject Hitbox(GameObject owner, Vector3 localPosition, Vector3 size, string target)
    {
        var go = Child(owner, "Hitbox", localPosition);
        Box(go, size, trigger: true);
        Add<DamageDealer>(go, ("targetTag", target), ("destroyOnImpact", false));
        return go;
    }

    // What every level holds: ground, the player with all its parts, the HUD with the inventory,
    // the camera and the managers.
    static void Common(Vector3 start)
    {
        Solid("Ground", new Vector3(90, -0.5f), new Vector3(220, 1, 4), "Ground", "Ground");

        var player = Object("Player", start, tag: "Player", layer: "Player");
        var controller = player.AddComponent<CharacterController>();
        controller.center = Vector3.up;
        var animator = player.AddComponent<Animator>();
        animator.SetClip("Attack", Clip(0.6f, (0.2f, "AE_EnableDamage"), (0.4f, "AE_DisableDamage"), (0.5f, "AE_FinishAttack")));
        animator.SetClip("Shoot", Clip(0.4f, (0.1f, "AE_EnableDamage"), (0.3f, "AE_FinishAttack")));
        Sword = Child(player, "Sword", new Vector3(0, 1, 0.8f));
        var swordCollider = Box(Sword, new Vector3(1.4f, 1, 1), trigger: true);
        Add<DamageDealer>(Sword, ("targetTag", "Enemy"), ("destroyOnImpact", false));
        var gun = Child(player, "Gun", new Vector3(0, 1, 0.6f));
        var masks = new[] { AbilityType.Dash, AbilityType.DoubleJump, AbilityType.WallJump }
            .Select(a => new PlayerMaskVisuals.MaskBinding { name = a + " Mask", type = a, maskObject = Child(player, a + " Mask", new Vector3(0, 1.8f, 0.3f), false) }).ToList();
        Masks = masks.Select(m => m.maskObject).ToArray();
        Add<PlayerMaskVisuals>(player, ("masks", masks));
        Player = Add<PlayerController>(player, ("swordModel", Sword), ("gunModel", gun), ("swordCollider", swordCollider),
            ("bulletPrefab", Bullet("Bullet")), ("firePoint", Child(player, "FirePoint", new Vector3(0, 1, 1)).transform),
            ("jumpSfx", Sound("jump")), ("doubleJumpSfx", Sound("double jump")), ("dashSfx", Sound("dash")),
            ("swordAttackSfx", Sound("sword swing")), ("gunShootSfx", Sound("gun shot")), ("switchWeaponSfx", Sound("weapon switch")),
            ("blockImpactSfx", Sound("block impact")), ("footstepSfx", Sound("footstep")));
        var health = Add<Health>(player, ("destroyOnDeath", false), ("takeDamageSfx", Sound("hurt")), ("dieSfx", Sound("death")), ("healSfx", Sound("heal")));
        health.OnDeath.AddListener(Player.Die);
        player.transform.rotation = Quaternion.Euler(0, 90, 0);

        var hud = Object("HUD", Vector3.zero, layer: "UI");
        HudSlots = Child(hud, "Slots", Vector3.zero).transform;
        HudCoins = Child(hud, "Coins", Vector3.zero).transform;
        Add<PlayerHealthUI>(hud, ("playerHealth", health), ("backgroundContainer", HudSlots), ("backgroundPrefab", GameObject.Prefab("Slot")),
            ("activeContainer", HudCoins), ("activeCoinPrefab", GameObject.Prefab("Coin")));
        InventoryMenu = Child(hud, "InventoryMenu", Vector3.zero, false);
        Slots = Enumerable.Range(1, 3).Select(i => Add<TextMeshProUGUI>(Child(InventoryMenu, "Slot " + i, Vector3.zero))).ToArray();
        Set(Player, "InventoryMenu", InventoryMenu);
        var items = new[] { ("Dash Mask", AbilityType.Dash), ("Double Jump Mask", AbilityType.DoubleJump), ("Wall Jump Mask", AbilityType.WallJump) }
            .Select(i => { var item = ScriptableObject.CreateInstance<ItemData>(); (item.name, item.ability) = i; return item; }).ToArray();
        Menu = Add<RadialMenu>(hud, ("allItems", items), ("slotLabels", Slots));
        Menu.OnItemSelected.AddListener(Player.OnAbilitySelected);

        var camera = Object("Main Camera", start + new Vector3(0, 2, -10));
        camera.AddComponent<Camera>();
        Add<CameraController>(camera, ("player", player.transform));
        Add<SceneTransitionManager>(Object("SceneTransitionManager", Vector3.zero));
        Add<AudioManager>(Object("AudioManager", Vector3.zero), ("sfxGroup", new AudioMixerGroup { name = "SFX" }));
    }

    static void BuildLevel()
    {
        Common(Vector3.zero);
        Solid("Wall", new Vector3(-8, 6), new Vector3(1, 12, 4), "Wall");
        Add<MaskWallJump>(Pickup("MaskWallJump", -4), ("pickupSfx", Sound("mask pickup")));
        Solid("OneWayPlatform", new Vector3(10, 2.5f), new Vector3(4, 0.5f, 4)).AddComponent<OneWayPlatform>();
        var spikes = Object("SpikeTrap", new Vector3(15, 0));
        Box(spikes, new Vector3(1, 0.5f, 2), trigger: true, center: new Vector3(0, 0.25f));
        spikes.AddComponent<MeshRenderer>().material = new Material("Spikes");
        Add<SpikeTrap>(spikes, ("bloodyMaterial", new Material("Bloody Spikes")));
        Pickup("HealPickup", 20).AddComponent<HealPickup>();
        Pickup("MaskBonusHP", 24).AddComponent<MaskBonusHP>();
        Add<MaskDash>(Pickup("MaskDash", 28), ("pickupSfx", Sound("mask pickup")));
        Add<MaskDoubleJump>(Pickup("MaskDoubleJump", 32), ("pickupSfx", Sound("mask pickup")));
        Pickup("LanguageMaskPickup", 36).AddComponent<LanguageMaskPickup>();

        Add<UniversalMover>(Object("UniversalMover", new Vector3(40, 3)), ("rotateSpeed", new Vector3(0, 90, 0)));
        var culled = Object("SmartVisualCuller", new Vector3(44, 1));
        culled.AddComponent<MeshRenderer>();
        culled.AddComponent<Animator>();
        var bob = Add<UniversalMover>(culled, ("movementType", UniversalMover.MoveType.LinearPingPong));
        Add<SmartVisualCuller>(culled, ("visualScripts", new MonoBehaviour[] { bob }));
        Object("Crate A", new Vector3(5, 0)).AddComponent<CullableObject>();
        Object("Crate B", new Vector3(50, 0)).AddComponent<CullableObject>();

        Solid("RaisedFloor", new Vector3(71, 0.5f), new Vector3(14, 1, 4), "Ground", "Ground");
        var melee = Enemy("EnemyMelee", new Vector3(71, 1), new Vector3(1, 2, 1), 2);
        melee.GetComponent<Animator>().SetClip("Attack", Clip(0.8f, (0.3f, "AnimationEvent_HitboxOn"), (0.5f, "AnimationEvent_HitboxOff"), (0.7f, "AnimationEvent_FinishAttack")));
        Add<EnemyMelee>(melee, ("enablePatrol", true), ("hitBox", Hitbox(melee, new Vector3(0, 1, 0.9f), new Vector3(1.2f, 1, 1), "Player")),
            ("attackSfx", Sound("enemy swing")));

        Solid("HangingBlock A", new Vector3(84, 3.5f), new Vector3(1, 2, 4));
        Solid("HangingBlock B", new Vector3(96, 3.5f), new Vector3(1, 2, 4));
        var flyer = Enemy("EnemyFlying", new Vector3(90, 3), new Vector3(1, 1, 1), 1);
        flyer.GetComponent<BoxCollider>().center = Vector3.zero;
        Add<EnemyFlying>(flyer, ("aggroSfx", Sound("flyer screech")));

        var boss = Enemy("BossEnemy", new Vector3(120, 0), new Vector3(1.5f, 3, 1), 3);
        boss.GetComponent<Animator>().SetClip("Attack", Clip(0.8f, (0.2f, "AnimationEvent_Shoot"), (0.3f, "AnimationEvent_HitboxOn"),
            (0.5f, "AnimationEvent_HitboxOff"), (0.7f, "AnimationEvent_FinishAttack")));
        var drop = Child(boss, "MaskWallJump (Boss Drop)", new Vector3(0, 0, -1.5f));
        Box(drop, new Vector3(0.8f, 1.2f, 2), trigger: true, center: new Vector3(0, 0.6f));
        var hint = Object("ExitSign", new Vector3(140, 3));
        Add<MaskWallJump>(drop, ("hintObject", hint.transform), ("triggerEndGame", true), ("pickupSfx", Sound("mask pickup")));
        Add<BossEnemy>(boss, ("detectionRange", 16f), ("rangedFireRate", 0.5f), ("swordModel", Child(boss, "BossSword", new Vector3(0, 1.5f, 0.8f))),
            ("gunModel", Child(boss, "BossGun", new Vector3(0, 1.5f, 0.8f))), ("headMaskVisual", Child(boss, "HeadMask", new Vector3(0, 3, 0))),
            ("dropItem", drop), ("hitBox", Hitbox(boss, new Vector3(0, 1.5f, 1.2f), new Vector3(1.5f, 1, 1), "Player")),
            ("projectilePrefab", Bullet("BossBullet")), ("firePoint", Child(boss, "BossFirePoint", new Vector3(0, 1.5f, 1)).transform),
            ("shootSfx", Sound("boss shot")), ("meleeAttackSfx", Sound("boss swing")));

        var exit = Object("LevelTrigger", new Vector3(150, 0));
        Box(exit, new Vector3(1, 4, 2), trigger: true, center: new Vector3(0, 2));
        Add<LevelTrigger>(exit, ("sceneToLoad", "Level2"));

        var panel = Object("DropdownPanel", Vector3.zero, layer: "UI");
        DropdownText = Add<TextMeshProUGUI>(Child(panel, "Result", Vector3.zero));
        Plain = Add<TMP_Dropdown>(Child(panel, "Dropdown", Vector3.zero));
        WithPlaceholder = Add<TMP_Dropdown>(Child(panel, "Dropdown (Placeholder)", Vector3.zero), ("value", -1));
        Dropdowns = Add<DropdownSample>(panel, ("text", DropdownText), ("dropdownWithoutPlaceholder", Plain), ("dropdownWithPlaceholder", WithPlaceholder));
        Add<OptimizationManager>(Object("OptimizationManager", Vector3.zero));
    }

    static GameObject Enemy(string name, Vector3 position, Vector3 size, int health)
    {
        var go = Object(name, position, tag: "Enemy", layer: "Enemy");
        Box(go, size, center: new Vector3(0, size.y / 2));
        go.AddComponent<Rigidbody>().constraints = RigidbodyConstraints.FreezeRotation;
        go.AddComponent<Animator>();
        Add<Health>(go, ("maxHealth", health), ("destroyOnDeath", false));
        return go;
    }
}
