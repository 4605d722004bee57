/*
 * Stands in for the mod loader and the game around the plug-in in xunit tests. The constructor
 * points the config path at a fresh temp folder, adds Plugin to a loader object and builds a live
 * ObjectDB of four test foods. It fills that database by copying a prefab database and raising the
 * ObjectDB-ready event, then spawns a local player. Tests then drive everything through Eat, Wait,
 * Digest, Set and PressKey, which act on the player or send "Update" to the loader object the way
 * a frame would. Parallel runs are switched off because each host writes statics such as
 * Player.m_localPlayer and InventoryGui.instance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using BepInEx;
using UnityEngine;
using VikingLib.Prefabs;
using VikingNutrition;
using Xunit;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace VikingNutrition.Tests
{
    /// <summary>
    /// Does what the loader and the game do around the plug-in: creates it, fills ObjectDB,
    /// spawns the local player and lets time pass. Disposing destroys the plug-in.
    /// </summary>
    public sealed class GameHost : IDisposable
    {
        /// <summary>
        /// A GUID makes the folder unique per host, so each test gets its own config file, and
        /// Dispose deletes the folder.
        /// </summary>
        public readonly string ConfigDir = Path.Combine(Path.GetTempPath(), "vn-tests-" + Guid.NewGuid().ToString("N"));
        public readonly GameObject Loader = new GameObject("BepInEx_Manager");
        public readonly Plugin Plugin;
        public readonly ObjectDB Db;
        public Player Player;

        public GameHost()
        {
            // Must come before AddComponent<Plugin>, because the plug-in writes its config file
            // under this path as soon as it starts.
            Paths.ConfigPath = ConfigDir;
            Plugin = Loader.AddComponent<Plugin>();
            InventoryGui.instance = new GameObject("InventoryGui").AddComponent<InventoryGui>();
            var prefabs = new GameObject("ObjectDB (prefab)").AddComponent<ObjectDB>();
            prefabs.m_items.AddRange(new[]
            {
                Item("CookedMeat", 30, 10, 1200),
                Item("SerpentStew", 80, 26, 1800),
                Item("QueensJam", 14, 40, 1200),
                Item("ModdedHoneyBread", 40, 40, 1800),
            });
            // The live database gets its foods through CopyOtherDB and then the ready event, the
            // same two routes the plug-in is tested to watch.
            Db = new GameObject("ObjectDB").AddComponent<ObjectDB>();
            Db.CopyOtherDB(prefabs);
            PrefabModifierRegistry.RaiseObjectDBReady(Db);
            Player = Spawn();
        }

        /// <summary>
        /// The drop prefab points back at its own object so lookups by prefab find it; regen is
        /// fixed at 2, and the 64x64 icon is what the hub portal test expects.
        /// </summary>
        public static GameObject Item(string prefab, float health, float stamina, float burnTime)
        {
            var go = new GameObject(prefab);
            var drop = go.AddComponent<ItemDrop>();
            drop.m_itemData.m_dropPrefab = go;
            var shared = drop.m_itemData.m_shared;
            shared.m_name = prefab;
            shared.m_food = health;
            shared.m_foodStamina = stamina;
            shared.m_foodRegen = 2f;
            shared.m_foodBurnTime = burnTime;
            shared.m_icons = new[] { new Sprite(prefab, 64, 64) };
            return go;
        }

        public ItemDrop.ItemData Food(string prefab) => Db.GetItemPrefab(prefab).GetComponent<ItemDrop>().m_itemData;

        /// <summary>A new local player, loaded from custom data (a saved character) and spawned.</summary>
        public Player Spawn(Dictionary<string, string> customData = null)
        {
            Player = new GameObject("Player").AddComponent<Player>();
            Player.m_localPlayer = Player;
            if (customData != null)
                Player.m_customData = customData;
            Player.OnSpawned(false);
            return Player;
        }

        public bool Eat(string prefab) => Player.EatFood(Food(prefab));

        /// <summary>Lets time pass in one-second frames: the game's UpdateFood, then Plugin.Update.</summary>
        public void Wait(float seconds)
        {
            // Runs in one-second frames, with the remainder as the last frame, e.g. Wait(2.5)
            // ticks 1, 1, then 0.5.
            for (float left = seconds; left > 0f; left -= 1f)
            {
                Player.Tick(Math.Min(1f, left));
                // The game tick comes first, so Plugin.Update sees food timers already advanced
                // for that frame.
                Loader.SendMessage("Update");
            }
        }

        /// <summary>Eats a food and waits until it is past the default 50% digestion gate.</summary>
        public void Digest(string prefab)
        {
            Assert.True(Eat(prefab));
            // Half the burn time plus one second, e.g. SerpentStew 1800 s gives 901 s.
            Wait(Food(prefab).m_shared.m_foodBurnTime / 2f + 1f);
        }

        public void Set(string section, string key, string value)
        {
            // Asserting the lookup makes a mistyped section or key fail the test instead of
            // silently changing nothing.
            Assert.True(Plugin.Config.TryGetEntry(section, key, out var entry));
            entry.SetSerializedValue(value);
        }

        public void PressKey(KeyCode key)
        {
            // The key stays down for one Update only; EndFrame releases it before the next press.
            Input.PressKey(key);
            Loader.SendMessage("Update");
            Input.EndFrame();
        }

        /// <summary>
        /// Only the plug-in is destroyed; Player keeps its object, so tests can still read stats
        /// after disposal.
        /// </summary>
        public void Dispose()
        {
            UnityEngine.Object.Destroy(Plugin);
            Player.m_localPlayer = null;
            if (Directory.Exists(ConfigDir))
                Directory.Delete(ConfigDir, true);
        }
    }
}
