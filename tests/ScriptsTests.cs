/*
 * Builds tiny scenes with Build.Scene, Object and Add, passing fields as name and value pairs, in
 * place of the example level. It steps them with Engine.RunFrame to test two groups of scripts:
 * Health with PlayerHealthUI, and RadialMenu with PlayerController and PlayerMaskVisuals.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using Xunit;
using static Build;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class ScriptsTests
{
    /// <summary>
    /// Only active children count as shown; childCount would also count hidden ones.
    /// </summary>
    static int Shown(Transform container) => Enumerable.Range(0, container.childCount).Count(i => container.GetChild(i).gameObject.activeSelf);

    [Fact]
    public void HealthHitsHealsAndMaxHealthShowOnTheHud()
    {
        Health health = null;
        Transform slots = null, coins = null;
        Scene("Hud", () =>
        {
            health = Add<Health>(Object("Player", Vector3.zero, tag: "Player"), ("destroyOnDeath", false));
            var hud = Object("HUD", Vector3.zero);
            slots = Object("Slots", Vector3.zero, hud.transform).transform;
            coins = Object("Coins", Vector3.zero, hud.transform).transform;
            Add<PlayerHealthUI>(hud, ("playerHealth", health), ("backgroundContainer", slots), ("backgroundPrefab", GameObject.Prefab("Slot")),
                ("activeContainer", coins), ("activeCoinPrefab", GameObject.Prefab("Coin")));
        });
        // One frame after the scene is built, the HUD shows 3 coins over 3 slots for the default 3
        // health.
        Engine.RunFrame();
        Assert.Equal((3, 3), (Shown(coins), slots.childCount));

        health.TakeDamage(1, Vector3.zero);
        health.TakeDamage(1, Vector3.zero);
        Engine.RunFrame();
        Assert.Equal(2, Shown(coins));

        // Heal(5) from 1 health stops at the maximum of 3; raising the maximum by one then shows 4
        // coins over 4 slots.
        health.Heal(5);
        Assert.Equal(3, health.CurrentHealth);
        health.IncreaseMaxHealth(1);
        Engine.RunFrame();
        Assert.Equal((4, 4), (Shown(coins), slots.childCount));
    }

    [Fact]
    public void ChoosingAMaskInTheRadialMenuSetsThePlayersAbilities()
    {
        PlayerController player = null;
        RadialMenu menu = null;
        GameObject dashMask = null;
        Scene("Menu", () =>
        {
            var go = Object("Player", Vector3.zero, tag: "Player");
            player = Add<PlayerController>(go);
            dashMask = Object("DashMask", Vector3.up, go.transform);
            Add<PlayerMaskVisuals>(go, ("masks", new System.Collections.Generic.List<PlayerMaskVisuals.MaskBinding>
                { new PlayerMaskVisuals.MaskBinding { type = AbilityType.Dash, maskObject = dashMask } }));
            var items = new[] { AbilityType.Dash, AbilityType.DoubleJump }.Select(a => { var i = ScriptableObject.CreateInstance<ItemData>(); i.ability = a; return i; }).ToArray();
            menu = Add<RadialMenu>(Object("Menu", Vector3.zero), ("allItems", items), ("slotLabels", new TextMeshProUGUI[0]));
            // The player changes its abilities only through this listener, so without it
            // SelectSlot would change nothing on the player.
            menu.OnItemSelected.AddListener(player.OnAbilitySelected);
        });
        Engine.RunFrame();

        // Slot 0 holds the first item added and slot 1 the second. Choosing Dash enables dash,
        // shows its mask and keeps one jump; choosing the other item turns both off and allows two
        // jumps.
        menu.AddItem(1);
        menu.SelectSlot(0);
        Assert.True(player.EnableDash);
        Assert.True(dashMask.activeSelf);
        Assert.Equal(1, player.MaxNumberOfJumps);

        menu.AddItem(2);
        menu.SelectSlot(1);
        Assert.False(player.EnableDash);
        Assert.False(dashMask.activeSelf);
        Assert.Equal(2, player.MaxNumberOfJumps);
    }
}
