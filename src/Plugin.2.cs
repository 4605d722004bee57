/*
 * Boots the nutrition mod and ties it to the shared hub UI. Awake binds config, loads the food and
 * achievement catalogs, registers a food modifier, registers the hub tab according to the Enabled
 * setting, subscribes to the vital-breakdown event and applies Harmony patches. Each frame, Update
 * toggles the nutrition tab from a hotkey, showing the inventory first when it is hidden and
 * remembering that so a later close hides it again. Config changes re-sync the tab, refresh the
 * local player's nutrition and re-evaluate or clear achievement bonuses. OnDestroy undoes the
 * subscriptions, registrations, player modifiers and patches.
 */
using System;
using System.Collections.Generic;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;
using VikingLib.Stats;
using VikingLib.UI.Hub;
using VikingLib.UI.Hub.Core;
using VikingNutrition.Achievements;
using VikingNutrition.Config;
using VikingNutrition.Core;
using VikingNutrition.Data;

namespace VikingNutrition
{
    /// <summary>
    /// Both dependencies are hard, so BepInEx skips loading this plugin unless both are installed.
    /// </summary>
    [BepInPlugin(ModGuid, ModName, ModVersion)]
    [BepInDependency("com.vallerex.vikinglib", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("com.jotunn.jotunn", BepInDependency.DependencyFlags.HardDependency)]
    public sealed class Plugin : BaseUnityPlugin
    {
        /// <summary>
        /// Also used as the Harmony instance id, so UnpatchSelf in OnDestroy removes only patches
        /// made under this id.
        /// </summary>
        public const string ModGuid = "com.vallerex.vikingnutrition";
        public const string ModName = "VikingNutrition";
        public const string ModVersion = "0.1.0";

        private Harmony? _harmony;
        private NutritionFoodBaseModifier? _foodBaseModifier;
        private UI.NutritionHubTab? _nutritionHubTab;
        /// <summary>
        /// True only when the hotkey itself opened the inventory, so closing the hub by hotkey
        /// hides the inventory only in that case.
        /// </summary>
        private bool _openedInventoryForHotkey;
        /// <summary>
        /// Holds null until Awake assigns it.
        /// </summary>
        public static ManualLogSource Log { get; private set; } = null!;

        private void Awake()
        {
            Log = Logger;
            // Must run before the subscription and before SyncHubTabRegistration, which reads
            // ModConfig.Enabled.Value.
            ModConfig.Init(Config);
            ModConfig.OnConfigChanged += HandleConfigChanged;

            FoodCatalog.Initialize();
            AchievementManager.Initialize();

            // Kept in a field so OnDestroy can unregister this same instance.
            _foodBaseModifier = new NutritionFoodBaseModifier();
            FoodModifierRegistry.Register(_foodBaseModifier, priority: 0);

            _nutritionHubTab = new UI.NutritionHubTab();
            SyncHubTabRegistration();
            CharacterStatsHubTab.OnCollectVitalSources += HandleCollectVitalSources;

            _harmony = new Harmony(ModGuid);
            _harmony.PatchAll();
            Log.LogInfo($"[{ModName}] v{ModVersion} initialized ({FoodCatalog.Count} curated foods, {AchievementCatalog.Count} achievements loaded).");
        }

        private void Update()
        {
            // Returns quietly if the config entries are not bound yet or the mod is off.
            if (ModConfig.Enabled == null || !ModConfig.Enabled.Value)
            {
                return;
            }

            if (ModConfig.HubHotkey == null)
            {
                return;
            }

            KeyCode hub = ModConfig.HubHotkey.Value;
            // KeyCode.None switches the hotkey off; GetKeyDown is true only on the frame the key
            // goes down, so holding it toggles once.
            if (hub == KeyCode.None || !Input.GetKeyDown(hub))
            {
                return;
            }

            if (Player.m_localPlayer == null)
            {
                return;
            }

            // Ignores the key while chat, console or a text field takes typing, or a menu or the
            // map is open, so typed text does not toggle the hub.
            if (Chat.instance != null && Chat.instance.HasFocus())
            {
                return;
            }

            if (Console.IsVisible() || TextInput.IsVisible())
            {
                return;
            }

            if (Menu.IsVisible() || Minimap.IsOpen())
            {
                return;
            }

            // Three cases: hub open on the nutrition tab closes it, hub open on another tab
            // switches to nutrition, hub closed opens it on nutrition.
            if (VikingHubRegistry.IsOpen)
            {
                if (string.Equals(VikingHubRegistry.ActiveTabId, "nutrition", StringComparison.OrdinalIgnoreCase))
                {
                    VikingHubRegistry.CloseHub();
                    if (_openedInventoryForHotkey)
                    {
                        _openedInventoryForHotkey = false;
                        InventoryGui.instance?.Hide();
                    }
                }
                else
                {
                    VikingHubRegistry.SwitchTab("nutrition");
                }
            }
            else
            {
                // If the player already had the inventory open, the flag stays false so closing
                // the hub leaves their inventory visible.
                if (!InventoryGui.IsVisible() && InventoryGui.instance != null)
                {
                    InventoryGui.instance!.Show(null!, 1);
                    _openedInventoryForHotkey = true;
                }
                else
                {
                    _openedInventoryForHotkey = false;
                }

                VikingHubRegistry.OpenHub("nutrition");
            }
        }

        private void OnDestroy()
        {
            // Unsubscribes first so no handler runs against the tab or modifier being torn down
            // below.
            CharacterStatsHubTab.OnCollectVitalSources -= HandleCollectVitalSources;
            ModConfig.OnConfigChanged -= HandleConfigChanged;

            VikingHubRegistry.UnregisterTab("nutrition");
            _nutritionHubTab?.Dispose();
            _nutritionHubTab = null;

            AchievementManager.Shutdown();

            if (_foodBaseModifier != null)
            {
                FoodModifierRegistry.Unregister(_foodBaseModifier);
                _foodBaseModifier = null;
            }

            // Removes nutrition modifiers from the local player so they do not linger after
            // unload; with no player loaded there is nothing to clear.
            if (Player.m_localPlayer != null)
            {
                NutritionManager.ClearAllNutritionModifiers(Player.m_localPlayer);
            }

            _harmony?.UnpatchSelf();
            _harmony = null;
        }

        /// <summary>
        /// Called from Awake and on every config change so the tab appears or disappears as Enabled
        /// is toggled.
        /// </summary>
        private void SyncHubTabRegistration()
        {
            if (_nutritionHubTab == null)
            {
                return;
            }

            if (ModConfig.Enabled.Value)
            {
                VikingHubRegistry.RegisterTab(_nutritionHubTab);
            }
            else
            {
                VikingHubRegistry.UnregisterTab("nutrition");
            }
        }

        /// <summary>
        /// Adds at most one "Nourishment" entry for the Health, Stamina or Eitr key; any other key
        /// adds nothing. The total is the echoes' live values for that vital, counted only when
        /// long-horizon echoes are on, plus any achievement display bonus. Example for Health:
        /// echoes of 3.2 and 1.5 plus an achievement bonus of 5 give 9.7, shown as "+10 HP".
        /// </summary>
        private static void HandleCollectVitalSources(Player player, string vitalKey, List<StatBreakdownEntry> entries)
        {
            if (player == null || !ModConfig.Enabled.Value)
            {
                return;
            }

            float liveAdd = 0f;
            IReadOnlyList<LongTermEchoEntry> echoes = NutritionManager.GetActiveEchoes(player);
            var displayModifiers = new Dictionary<CharacterStatType, float>();
            var unrestedModifiers = new Dictionary<CharacterStatType, float>();
            AchievementManager.CollectActiveBonuses(player, displayModifiers, unrestedModifiers);

            switch (vitalKey)
            {
                case "Health":
                {
                    string unit = "HP";
                    if (ModConfig.EnableLongHorizonEchoes.Value)
                    {
                        for (int i = 0; i < echoes.Count; i++)
                        {
                            liveAdd += echoes[i].LiveHealth;
                        }
                    }

                    if (displayModifiers.TryGetValue(CharacterStatType.Health, out float achHp))
                    {
                        liveAdd += achHp;
                    }

                    // Totals under 0.05, zero and negatives add no entry; F0 rounds, so a total of
                    // 0.3 still shows as "+0 HP".
                    if (liveAdd >= 0.05f)
                    {
                        entries.Add(new StatBreakdownEntry("Nourishment", $"+{liveAdd:F0} {unit}", "positive"));
                    }

                    break;
                }
                case "Stamina":
                {
                    string unit = "pts";
                    if (ModConfig.EnableLongHorizonEchoes.Value)
                    {
                        for (int i = 0; i < echoes.Count; i++)
                        {
                            liveAdd += echoes[i].LiveStamina;
                        }
                    }

                    if (displayModifiers.TryGetValue(CharacterStatType.Stamina, out float achSt))
                    {
                        liveAdd += achSt;
                    }

                    if (liveAdd >= 0.05f)
                    {
                        entries.Add(new StatBreakdownEntry("Nourishment", $"+{liveAdd:F0} {unit}", "positive"));
                    }

                    break;
                }
                case "Eitr":
                {
                    string unit = "pts";
                    if (ModConfig.EnableLongHorizonEchoes.Value)
                    {
                        for (int i = 0; i < echoes.Count; i++)
                        {
                            liveAdd += echoes[i].LiveEitr;
                        }
                    }

                    if (displayModifiers.TryGetValue(CharacterStatType.Eitr, out float achEt))
                    {
                        liveAdd += achEt;
                    }

                    if (liveAdd >= 0.05f)
                    {
                        entries.Add(new StatBreakdownEntry("Nourishment", $"+{liveAdd:F0} {unit}", "positive"));
                    }

                    break;
                }
            }
        }

        /// <summary>
        /// Runs on each config change; keeps the tab registration, the player's nutrition and the
        /// achievement bonuses in line with the new settings.
        /// </summary>
        private void HandleConfigChanged()
        {
            SyncHubTabRegistration();
            Player? player = Player.m_localPlayer;
            if (player != null)
            {
                NutritionManager.ForceRefresh(player);
                // Bonuses are re-evaluated without messages only when both the mod and
                // achievements are on; otherwise the achievement modifiers are removed.
                if (ModConfig.Enabled.Value && ModConfig.EnableAchievements.Value)
                {
                    AchievementManager.EvaluatePlayer(player, showMessages: false);
                }
                else
                {
                    AchievementManager.ClearModifiers(player);
                }
            }

            // Redraws an open hub so the visible tab reflects the new values at once.
            if (VikingHubRegistry.IsOpen)
            {
                VikingHubRegistry.RefreshActiveTab();
            }
        }
    }
}
