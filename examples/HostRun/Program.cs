// The start: does the loader's and the game's part and no more. It creates the plug-in as the
// loader does, fills ObjectDB with a few food items, spawns the local player, then reads one typed
// command a line from standard input and prints what comes back. "help" lists the commands.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using BepInEx;
using UnityEngine;
using VikingLib.Prefabs;
using VikingLib.Stats;
using VikingLib.UI.Hub;
using VikingNutrition;
using VikingNutrition.Config;
using VikingNutrition.Core;

// Set this before the plug-in exists, because BaseUnityPlugin's constructor builds the settings
// file path from Paths.ConfigPath and the plug-in's GUID. Here that is BepInEx/config under the
// working directory.
Paths.ConfigPath = Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config");
var loader = new GameObject("BepInEx_Manager");
// This object owns the plug-in; the "wait" and "hotkey" commands drive it by sending Update to
// this object.
var plugin = loader.AddComponent<Plugin>();
// These singletons are set by hand before any command reads them; "hotkey" reports
// InventoryGui.IsVisible after pressing the hub key.
InventoryGui.instance = new GameObject("InventoryGui").AddComponent<InventoryGui>();
Chat.instance = new GameObject("Chat").AddComponent<Chat>();
// SerpentStew's display name is the token "$item_serpentstew", so this word is what lets it read
// as "Serpent Stew".
Localization.instance.AddWord("item_serpentstew", "Serpent Stew");

// The game's item database: its prefab copy is filled, then copied into the live one.
var prefabs = new GameObject("ObjectDB (prefab)").AddComponent<ObjectDB>();
// Item takes the prefab name, display name, health, stamina, eitr, regen and burn time. CookedMeat
// therefore gives 30 health, 10 stamina, no eitr and regen 2, and lasts 1200 seconds.
prefabs.m_items.AddRange(new[]
{
    Item("CookedMeat", "Cooked meat", 30, 10, 0, 2, 1200),
    Item("SerpentStew", "$item_serpentstew", 80, 26, 0, 4, 1800),
    Item("FishCooked", "Cooked fish", 45, 15, 0, 2, 1200),
    Item("DeerStew", "Deer stew", 45, 15, 0, 3, 1500),
    Item("QueensJam", "Queens jam", 14, 40, 0, 2, 1200),
    Item("Raspberry", "Raspberries", 7, 20, 0, 1, 600),
    Item("FeastMeadows", "Whole roasted Meadow boar", 35, 35, 0, 3, 3000),
    Item("ModdedHoneyBread", "Honey bread", 40, 40, 0, 3, 1800),
});
var db = new GameObject("ObjectDB").AddComponent<ObjectDB>();
db.CopyOtherDB(prefabs);
// This is raised on the live copy after it is filled, so whatever is registered with
// PrefabModifierRegistry receives the database with all items in it.
PrefabModifierRegistry.RaiseObjectDBReady(db);

var player = Spawn();
System.Console.WriteLine("Player spawned. Type 'help' for the commands.");
// Holds the bytes of the last "save", kept in memory only; it stays null until then, which "load"
// checks.
byte[] saved = null;

string line;
// The loop ends when input ends, so commands can be piped in from a file.
while ((line = System.Console.ReadLine()) != null)
{
    // Splits the line into words, keeping a quoted part as one word without its quotes: set
    // General "Hub hotkey" F5 gives set, General, Hub hotkey and F5. A blank line gives no words
    // and is skipped.
    var words = Regex.Matches(line, "\"([^\"]*)\"|(\\S+)").Select(m => m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Value).ToArray();
    if (words.Length == 0)
        continue;
    // Echoing the trimmed command keeps piped output readable as a transcript.
    System.Console.WriteLine("> " + line.Trim());
    // Only the command word is matched without regard to case; arguments are passed on as typed.
    switch (words[0].ToLowerInvariant())
    {
        case "help":
            System.Console.WriteLine("eat <food> | wait <seconds> | hotkey | hub | portal | click <chip> | tooltip <food> | breakdown <Health|Stamina|Eitr> | stat <stat> | save | load | die | set <section> <key> <value> | quit");
            break;
        // The when guards send a command that lacks its arguments to default, which reports
        // missing arguments.
        case "eat" when words.Length > 1:
            // Food prints its own message for an unknown name and returns null, so nothing more is
            // printed here.
            if (Food(words[1]) is ItemDrop.ItemData food)
                System.Console.WriteLine(player.EatFood(food) ? $"Ate {words[1]}. Meals: {string.Join(", ", player.GetFoods().Select(f => f.m_name))}" : $"Could not eat {words[1]}.");
            break;
        // A time that does not parse also falls to default. Time moves in steps of at most one
        // second, each advancing the clock, ticking the player and sending Update. For example,
        // wait 2.5 runs steps of 1, 1 and 0.5, while zero or a negative time runs no step.
        case "wait" when words.Length > 1 && float.TryParse(words[1], out var seconds):
            for (float left = seconds; left > 0f; left -= 1f)
            {
                float dt = Math.Min(1f, left);
                Time.Advance(dt);
                player.Tick(dt);
                loader.SendMessage("Update");
            }
            System.Console.WriteLine($"{seconds} s passed. Meals: {string.Join(", ", player.GetFoods().Select(f => $"{f.m_name} {f.m_time:0}s"))}");
            break;
        case "hotkey":
            // The configured hub key is pressed for one Update only, and the frame is ended after
            // it.
            Input.PressKey(ModConfig.HubHotkey.Value);
            loader.SendMessage("Update");
            Input.EndFrame();
            System.Console.WriteLine(VikingHubRegistry.IsOpen ? $"Hub open on '{VikingHubRegistry.ActiveTabId}'." : "Hub closed.");
            System.Console.WriteLine(InventoryGui.IsVisible() ? "Inventory shown." : "Inventory hidden.");
            break;
        case "hub":
            // RenderActiveView gives null while the hub is closed.
            System.Console.WriteLine(VikingHubRegistry.RenderActiveView() ?? "The hub is closed.");
            break;
        case "portal":
            System.Console.WriteLine(VikingHubRegistry.RenderPortal());
            break;
        case "click" when words.Length > 1:
            System.Console.WriteLine(VikingHubRegistry.Click(words[1]) ? $"Clicked '{words[1]}'." : $"No chip '{words[1]}' in the open view.");
            break;
        case "tooltip" when words.Length > 1:
            if (Food(words[1]) is ItemDrop.ItemData item)
                System.Console.WriteLine(ItemDrop.ItemData.GetTooltip(item, 1, false, 0f));
            break;
        case "breakdown" when words.Length > 1:
            // The maximum vitals print first, so the extra sources below can be read against them.
            System.Console.WriteLine($"Max health {player.m_maxHealth:0.#}, max stamina {player.m_maxStamina:0.#}, max eitr {player.m_maxEitr:0.#}");
            // words[1] is passed on as typed; help names Health, Stamina and Eitr.
            var entries = CharacterStatsHubTab.CollectVitalBreakdown(player, words[1]);
            System.Console.WriteLine(entries.Count == 0 ? $"{words[1]}: no extra sources." : string.Join("\n", entries.Select(e => $"{words[1]}: {e.Label} {e.Value}")));
            break;
        case "stat" when words.Length > 1:
            // Stat names match without regard to case. Enum.TryParse also accepts a number, even
            // one that names no value.
            System.Console.WriteLine(Enum.TryParse<CharacterStatType>(words[1], true, out var stat) ? $"{stat} = {CharacterStatManager.GetStat(player, stat):0.####}" : $"Unknown stat '{words[1]}'.");
            break;
        case "save":
            var pkg = new ZPackage();
            // The player writes itself into a package and only its bytes are kept, so later
            // changes to the player do not reach the save.
            player.Save(pkg);
            saved = pkg.GetArray();
            System.Console.WriteLine($"Saved the player ({saved.Length} bytes). Nourishment: {Echoes()}");
            break;
        case "load":
            if (saved == null)
            {
                System.Console.WriteLine("Nothing saved yet.");
                break;
            }
            // As on logging in again: a fresh player object is loaded from the save and spawned.
            player = Spawn(saved);
            System.Console.WriteLine($"Loaded the player. Meals: {string.Join(", ", player.GetFoods().Select(f => $"{f.m_name} {f.m_time:0}s"))}. Nourishment: {Echoes()}");
            break;
        case "die":
            // Echoes() reads from Player.m_localPlayer, so this prints the dead player's
            // nourishment.
            player.Die();
            System.Console.WriteLine($"The player died. Nourishment: {Echoes()}");
            break;
        // Section and key match without regard to case. The value is parsed as the setting's type;
        // text that does not parse leaves the old value and prints a warning. The printed line
        // shows the value actually held, clamped to its range where one is set.
        case "set" when words.Length > 3:
            if (plugin.Config.TryGetEntry(words[1], words[2], out var entry))
            {
                entry.SetSerializedValue(words[3]);
                System.Console.WriteLine($"[{entry.Section}] {entry.Key} = {entry.GetSerializedValue()}");
            }
            else
                System.Console.WriteLine($"No setting '{words[2]}' in section '{words[1]}'.");
            break;
        case "quit":
            // Destroying the plug-in and returning ends the program; end of input instead just
            // leaves the loop without destroying it.
            UnityEngine.Object.Destroy(plugin);
            System.Console.WriteLine("Plug-in destroyed.");
            return;
        default:
            System.Console.WriteLine($"Unknown command '{words[0]}', or arguments missing. Type 'help'.");
            break;
    }
}

// Reads the echoes of Player.m_localPlayer, which Spawn updates, so after "load" it follows the
// new player.
static string Echoes() =>
    string.Join(", ", NutritionManager.GetActiveEchoes(Player.m_localPlayer).Select(e => $"{e.PrefabName} {e.RemainingTime:0}s left"));

static GameObject Item(string prefab, string name, float health, float stamina, float eitr, float regen, float burnTime)
{
    var go = new GameObject(prefab);
    var drop = go.AddComponent<ItemDrop>();
    // The item data points back at its own prefab object.
    drop.m_itemData.m_dropPrefab = go;
    var shared = drop.m_itemData.m_shared;
    shared.m_name = name;
    shared.m_food = health;
    shared.m_foodStamina = stamina;
    shared.m_foodEitr = eitr;
    shared.m_foodRegen = regen;
    shared.m_foodBurnTime = burnTime;
    // One 64 by 64 sprite named after the prefab serves as the icon.
    shared.m_icons = new[] { new Sprite(prefab, 64, 64) };
    return go;
}

static ItemDrop.ItemData Food(string prefab)
{
    // The lookup is by prefab name, such as CookedMeat, not by display name. A missing prefab and
    // a prefab without an ItemDrop both give null.
    var item = ObjectDB.instance.GetItemPrefab(prefab)?.GetComponent<ItemDrop>()?.m_itemData;
    if (item == null)
        System.Console.WriteLine($"Unknown food '{prefab}'. Known: {string.Join(", ", ObjectDB.instance.m_items.Select(i => i.name))}");
    return item;
}

static Player Spawn(byte[] save = null)
{
    // Each call makes a new player object. Player.m_localPlayer points at it before Load and
    // OnSpawned run.
    var spawned = new GameObject("Player").AddComponent<Player>();
    Player.m_localPlayer = spawned;
    if (save != null)
        spawned.Load(new ZPackage(save));
    spawned.OnSpawned(false);
    return spawned;
}
