using System;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;

/// <summary>
/// The host: loads the level, then turns each typed command into the player's input, runs frames
/// and prints what a player would see.
/// </summary>
public static class Host
{
    const string Usage = "commands: right N, left N, jump, dash, attack, switch, hop, block N, menu, pick K, close, wait N, dropdown A B, click, inspect NAME, quit";

    public static void Main()
    {
        Start();
        Console.WriteLine(Usage);
        Console.WriteLine(Status());
        string line;
        while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
        {
            if (Run(line)) Console.WriteLine(Status());
            else Console.WriteLine(Usage);
        }
    }

    public static void Start()
    {
        Level.Register();
        SceneManager.LoadScene("Level1");
    }

    static InputAction.CallbackContext Context(InputActionPhase phase, object value = null) => new InputAction.CallbackContext(phase, value);

    // As Unity's PlayerInput does: started and performed in the press's frame, canceled when released.
    static void Hold(Action<InputAction.CallbackContext> action, int frames, object value = null)
    {
        action(Context(InputActionPhase.Started, value));
        action(Context(InputActionPhase.Performed, value));
        Engine.RunFrames(frames);
        action(Context(InputActionPhase.Canceled, value is Vector2 ? new Vector2(0, 0) : null));
        Engine.RunFrame();
    }

    // Plays one command; false when it is not one.
    public static bool Run(string line)
    {
        var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        int n = words.Length > 1 && int.TryParse(words[1], out int parsed) ? parsed : -1;
        var player = Level.Player;
        string command = words.FirstOrDefault();
        // What the scene does not hold cannot be played: no player in the end scene, no dropdowns in
        // the second level.
        if ((player == null && command != "wait" && command != "inspect") || (Level.Dropdowns == null && (command == "dropdown" || command == "click")))
        {
            Console.WriteLine("  not in this scene");
            return true;
        }
        switch (command)
        {
            case "right" when n >= 0: Hold(player.Move, n, new Vector2(1, 0)); break;
            case "left" when n >= 0: Hold(player.Move, n, new Vector2(-1, 0)); break;
            case "jump": Hold(player.Jump, 1); break;
            case "dash": Hold(player.Dash, 1); break;
            case "attack": Hold(player.Attack, 1); break;
            case "switch": Hold(player.SwitchWeapon, 1); break;
            case "hop": Hold(player.HopOff, 1); break;
            case "block" when n >= 0: Hold(player.Block, n); break;
            case "wait" when n >= 0: Engine.RunFrames(n); break;
            case "menu":
                Input.PressKey(KeyCode.E);
                Engine.RunFrame();
                for (int i = 0; i < Level.Slots.Length; i++) Console.WriteLine($"  slot {i + 1}: {Level.Slots[i].text}");
                break;
            case "close":
                Input.ReleaseKey(KeyCode.E);
                Engine.RunFrame();
                break;
            case "pick" when n >= 1:
                // The slots can be clicked only while the menu shows.
                if (Level.InventoryMenu.activeInHierarchy) Level.Menu.SelectSlot(n - 1);
                Engine.RunFrame();
                break;
            case "dropdown" when n >= -1 && words.Length == 3 && int.TryParse(words[2], out int second):
                (Level.Plain.value, Level.WithPlaceholder.value) = (n, second);
                break;
            case "click":
                Level.Dropdowns.OnButtonClick();
                Console.WriteLine("  " + Level.DropdownText.text.Replace("\n", " "));
                break;
            case "inspect" when words.Length > 1:
                Console.WriteLine(Inspect(string.Join(' ', words.Skip(1))));
                break;
            default: return false;
        }
        return true;
    }

    static string Inspect(string name)
    {
        var go = Engine.Find(name);
        if (go == null) return $"  no object named {name}";
        var parts = go.GetComponents<Component>().Select(c => c switch
        {
            Behaviour b => $"{c.GetType().Name} {(b.enabled ? "on" : "off")}",
            Collider col => $"{c.GetType().Name} {(col.enabled ? "on" : "off")}",
            Renderer r => $"{c.GetType().Name} {(r.enabled ? "on" : "off")} {r.material?.name}".TrimEnd(),
            Rigidbody rb => rb.isKinematic ? "Rigidbody kinematic" : "Rigidbody",
            _ => c.GetType().Name
        });
        return $"  {go.name} at {go.transform.position} {(go.activeInHierarchy ? "active" : "inactive")}: {string.Join(", ", parts)}";
    }

    public static string Status()
    {
        string scene = SceneManager.GetActiveScene().name;
        if (Level.Player == null || scene == "EndGame") return $"[{scene}] {UnityEngine.Object.FindFirstObjectByType<TMPro.TextMeshProUGUI>()?.text}";
        var player = Level.Player.transform;
        int coins = Enumerable.Range(0, Level.HudCoins.childCount).Count(i => Level.HudCoins.GetChild(i).gameObject.activeSelf);
        return $"[{scene}] player {player.position} {(Level.Player.GetComponent<CharacterController>().isGrounded ? "grounded" : "in the air")}"
            + $" | HP {coins}/{Level.HudSlots.childCount} | {(Level.Sword.activeSelf ? "sword" : "gun")} | menu {(Level.InventoryMenu.activeSelf ? "open" : "closed")}"
            + $" | mask {Level.Masks.FirstOrDefault(m => m.activeSelf)?.name ?? "none"}";
    }
}
