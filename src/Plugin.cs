/*
 * Wires the nutrition mod into the game and its shared hub over the plugin's lifetime. Awake loads
 * the config, the food and achievement data, a priority-0 food modifier, the hub tab, the event
 * hooks and the Harmony patches. Update polls the hotkey each frame and opens, switches or closes
 * the "nutrition" hub tab. HandleConfigChanged keeps the tab registration and the local player's
 * modifiers in step with the settings. OnDestroy undoes most of this, and
 * _openedInventoryForHotkey carries state between separate hotkey presses.
 */
using System.Collections.Generic;
using BepInEx;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;
using VikingLib.Prefabs;
using VikingLib.Stats;
using VikingLib.UI.Hub;
using VikingLib.UI.Hub.Core;
using VikingNutrition.Achievements;
using VikingNutrition.Config;
using VikingNutrition.Core;
using VikingNutrition.Data;
using VikingNutrition.UI;

namespace VikingNutrition
{
    /// <summary>
    /// VikingNutrition plugin entry point.
    /// Nutrition stat modifier engine, achievements and hub UI tab.
    /// </summary>
    [BepInPlugin(ModGuid, ModName, ModVersion)]
    [BepInDependency("com.vallerex.vikinglib", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("com.jotunn.jotunn", BepInDependency.DependencyFlags.HardDependency)]
    public sealed class Plugin : BaseUnityPlugin
    {
        public const string ModGuid = "com.vallerex.vikingnutrition";
        public const string ModName = "VikingNutrition";
        public const string ModVersion = "0.1.1";

        /// <summary>
        /// Assigned in Awake, so it is null before the plugin has woken.
        /// </summary>
        public static ManualLogSource Log { get; private set; }

        private Harmony? _harmony;
        private NutritionFoodBaseModifier? _foodBaseModifier;
        private NutritionHubTab? _nutritionHubTab;
        /// <summary>
        /// True only when a hotkey press opened the inventory, so a later hotkey close hides the
        /// inventory it opened and leaves alone one the player opened.
        /// </summary>
        private bool _openedInventoryForHotkey;

        private void Awake()
        {
            Log = Logger;

            // Must run before anything reads ModConfig, including SyncHubTabRegistration below,
            // which reads Enabled.Value.
            ModConfig.Init(Config);
            ModConfig.OnConfigChanged += HandleConfigChanged;

            FoodCatalog.Initialize();

            AchievementManager.Initialize();

            // Register nutrition food base modifier at priority 0.
            _foodBaseModifier = new NutritionFoodBaseModifier();
            FoodModifierRegistry.Register(_foodBaseModifier, 0);

            _nutritionHubTab = new NutritionHubTab();
            // Runs after the tab exists, because SyncHubTabRegistration returns early while
            // _nutritionHubTab is null.
            SyncHubTabRegistration();

            // Integrate with the Survival Core hub's character panel vital breakdown hook.
            CharacterStatsHubTab.OnCollectVitalSources += HandleCollectVitalSources;

            // Populate the catalog once ObjectDB is ready (server or world load).
            PrefabModifierRegistry.OnObjectDBReady += FoodCatalog.ScanObjectDB;

            _harmony = new Harmony(ModGuid);
            _harmony.PatchAll();

            Log.LogInfo($"[{ModName}] v{ModVersion} initialized ({FoodCatalog.Count} curated foods, {AchievementCatalog.Count} achievements loaded).");
        }

        private void Update()
        {
            // The null checks skip the frame when the config entries are not bound.
            if (ModConfig.Enabled == null || !ModConfig.Enabled.Value)
                return;

            if (ModConfig.HubHotkey == null)
                return;

            KeyCode key = ModConfig.HubHotkey.Value;
            // KeyCode.None turns the hotkey off, and GetKeyDown is true only on the frame the key
            // goes down, so holding it does not toggle repeatedly.
            if (key == KeyCode.None || !Input.GetKeyDown(key))
                return;

            if (Player.m_localPlayer == null)
                return;

            // Ignores the key while chat, the console or a text field has input, or while the menu
            // or map is open, so typing the key does not toggle the hub.
            if (Chat.instance != null && Chat.instance.HasFocus())
                return;

            if (Console.IsVisible() || TextInput.IsVisible())
                return;

            if (Menu.IsVisible() || Minimap.IsOpen())
                return;

            // On the nutrition tab the hub closes, on any other tab it switches to nutrition, and
            // when the hub is closed it opens on nutrition.
            if (VikingHubRegistry.IsOpen)
            {
                if (string.Equals(VikingHubRegistry.ActiveTabId, NutritionHubTab.TabId, System.StringComparison.OrdinalIgnoreCase))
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
                    VikingHubRegistry.SwitchTab(NutritionHubTab.TabId);
                }
            }
            else
            {
                // Shows the inventory first when it is hidden, and sets the flag so the closing
                // press can hide it again.
                if (!InventoryGui.IsVisible() && InventoryGui.instance != null)
                {
                    InventoryGui.instance.Show(null, 1);
                    _openedInventoryForHotkey = true;
                }
                else
                {
                    // The player already had the inventory open, so the flag is cleared and
                    // closing the tab keeps it open.
                    _openedInventoryForHotkey = false;
                }
                VikingHubRegistry.OpenHub(NutritionHubTab.TabId);
            }
        }

        private void OnDestroy()
        {
            // Handlers are detached first, so they are not called while the objects they use are
            // being torn down.
            CharacterStatsHubTab.OnCollectVitalSources -= HandleCollectVitalSources;

            ModConfig.OnConfigChanged -= HandleConfigChanged;

            // The tab is unregistered before it is disposed.
            VikingHubRegistry.UnregisterTab(NutritionHubTab.TabId);
            _nutritionHubTab?.Dispose();
            _nutritionHubTab = null;

            // Shut down achievement systems
            AchievementManager.Shutdown();

            if (_foodBaseModifier != null)
            {
                FoodModifierRegistry.Unregister(_foodBaseModifier);
                _foodBaseModifier = null;
            }

            if (Player.m_localPlayer != null)
            {
                // Removes the nutrition modifiers already applied to a player who is still loaded.
                NutritionManager.ClearAllNutritionModifiers(Player.m_localPlayer);
            }

            _harmony?.UnpatchAll(ModGuid);
            _harmony = null;
        }

        private void SyncHubTabRegistration()
        {
            if (_nutritionHubTab == null)
                return;

            // Uses the same TabId that Update and OnDestroy use.
            if (ModConfig.Enabled.Value)
                VikingHubRegistry.RegisterTab(_nutritionHubTab);
            else
                VikingHubRegistry.UnregisterTab(NutritionHubTab.TabId);
        }

        /// <summary>
        /// Adds one "Nourishment" line to a vital's breakdown. It sums the live echo values for
        /// that vital (only when echoes are enabled) and the nutrition bonus for the matching stat.
        /// For example, echoes of 3.2 and 1.5 Health plus a granular 2 give 6.7, shown as "+7 HP".
        /// </summary>
        private static void HandleCollectVitalSources(Player player, string vitalKey,
            List<StatBreakdownEntry> entries)
        {
            if (player == null || !ModConfig.Enabled.Value)
                return;

            // ── Food Echoes ─────────────────────────────────────────
            float echoTotal = 0f;
            const string sourceLabel = "Nourishment";
            IReadOnlyList<LongTermEchoEntry> echoes = NutritionManager.GetActiveEchoes(player);

            // ── Granular Nutrition Modifiers ────────────────────────
            Dictionary<CharacterStatType, float> nutritionGranular = new Dictionary<CharacterStatType, float>();
            Dictionary<CharacterStatType, float> achievementsGranular = new Dictionary<CharacterStatType, float>();
            AchievementManager.CollectActiveBonuses(player, nutritionGranular, achievementsGranular);

            string unit;
            // Chooses the unit and which echo field to sum. Keys other than Health, Stamina and
            // Eitr return without adding anything.
            switch (vitalKey)
            {
                case "Health":
                    unit = "HP";
                    if (ModConfig.EnableLongHorizonEchoes.Value)
                        for (int i = 0; i < echoes.Count; i++) echoTotal += echoes[i].LiveHealth;
                    break;
                case "Stamina":
                    unit = "pts";
                    if (ModConfig.EnableLongHorizonEchoes.Value)
                        for (int i = 0; i < echoes.Count; i++) echoTotal += echoes[i].LiveStamina;
                    break;
                case "Eitr":
                    unit = "pts";
                    if (ModConfig.EnableLongHorizonEchoes.Value)
                        for (int i = 0; i < echoes.Count; i++) echoTotal += echoes[i].LiveEitr;
                    break;
                default:
                    return;
            }

            CharacterStatType mappedType;
            switch (vitalKey)
            {
                case "Health": mappedType = CharacterStatType.MaxHealth; break;
                case "Stamina": mappedType = CharacterStatType.MaxStamina; break;
                case "Eitr": mappedType = CharacterStatType.MaxEitr; break;
                default: return;
            }

            if (nutritionGranular.TryGetValue(mappedType, out float granularVal))
                echoTotal += granularVal;

            // Totals under 0.05, including negatives, add no line, so the panel shows no "+0"
            // entries.
            if (echoTotal < 0.05f)
                return;

            entries.Add(new StatBreakdownEntry(
                sourceLabel,
                $"+{echoTotal:F0} {unit}",
                "positive"));
        }

        /// <summary>
        /// Re-applies the settings when any config value changes. It syncs the tab registration,
        /// forces a nutrition refresh on the local player, and then either evaluates achievements
        /// without forcing, when the mod and achievements are both enabled, or clears the
        /// achievement modifiers.
        /// </summary>
        private void HandleConfigChanged()
        {
            SyncHubTabRegistration();

            Player player = Player.m_localPlayer;
            if (player != null)
            {
                NutritionManager.ForceRefresh(player);
                if (ModConfig.Enabled.Value && ModConfig.EnableAchievements.Value)
                {
                    AchievementManager.EvaluatePlayer(player, force: false);
                }
                else
                {
                    AchievementManager.ClearModifiers(player);
                }
            }

            // Redraws the open hub's active tab so it shows the new settings at once.
            if (VikingHubRegistry.IsOpen)
            {
                VikingHubRegistry.RefreshActiveTab();
            }
        }
    }
}
