/*
 * Each test builds a fresh GameHost and drives the plug-in only through game-like calls: eating,
 * waiting, dying, saving and loading, pressing keys and changing config entries. The tests then
 * check the visible results: stat values from CharacterStatManager, the vital breakdown, tooltip
 * text, hub rendering and Harmony patch info. Settings are changed by section title and key, so
 * the section constants must match the config sections exactly. Several expected numbers come from
 * the test foods defined in GameHost, e.g. SerpentStew's 80 health, 26 stamina and 1800 s burn
 * time.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using HarmonyLib;
using UnityEngine;
using VikingLib.Stats;
using VikingLib.UI.Hub;
using VikingLib.UI.Hub.Core;
using VikingNutrition.Achievements;
using VikingNutrition.Core;
using VikingNutrition.Data;
using Xunit;

namespace VikingNutrition.Tests
{
    /// <summary>One test per job of the plug-in, through Plugin and the patched game methods.</summary>
    public class JobTests
    {
        /// <summary>
        /// Section titles carry their numeric prefix; host.Set fails the test if one does not
        /// match.
        /// </summary>
        private const string General = "01 - General";
        private const string Biomes = "02 - Biome Scaling";
        private const string LongHorizon = "04 - Long Horizon";
        private const string Achievements = "05 - Achievements";

        /// <summary>
        /// A stat of 1 means no modifier is applied, which is what the tests check after a meal
        /// ends or the plug-in is switched off.
        /// </summary>
        private static float Stat(GameHost host, CharacterStatType stat) => CharacterStatManager.GetStat(host.Player, stat);

        [Fact]
        public void Start_binds_settings_registers_the_tab_and_patches_the_game()
        {
            using var host = new GameHost();

            // The config file is written during start-up into the host's own temp folder.
            Assert.True(File.Exists(Path.Combine(host.ConfigDir, "com.vallerex.vikingnutrition.cfg")));
            Assert.True(VikingHubRegistry.IsRegistered("nutrition"));
            // The same 32 appears in the hub heading "Achievements (1/32)".
            Assert.Equal(32, AchievementCatalog.Count);
            // Patch info is non-null only if something patched EatFood.
            Assert.NotNull(Harmony.GetPatchInfo(AccessTools.Method(typeof(Player), nameof(Player.EatFood))));
        }

        [Fact]
        public void Catalog_classifies_modded_food_when_ObjectDB_is_copied_or_ready()
        {
            using var host = new GameHost();
            // Two routes are covered: a mod database copied into the live one, and a separate
            // database announced through the ready event. Neither item is in the host's own foods.
            var other = new GameObject("ObjectDB (mod)").AddComponent<ObjectDB>();
            other.m_items.Add(GameHost.Item("TestWolfJerkyRation", 30, 20, 1200));
            host.Db.CopyOtherDB(other);
            var ready = new GameObject("ObjectDB (ready)").AddComponent<ObjectDB>();
            ready.m_items.Add(GameHost.Item("TestFishStewReady", 40, 20, 1200));
            VikingLib.Prefabs.PrefabModifierRegistry.RaiseObjectDBReady(ready);

            Assert.True(FoodCatalog.TryGetProfile("TestWolfJerkyRation", out var jerky));
            Assert.True(jerky.IsJerky);
            Assert.True(FoodCatalog.TryGetProfile("TestFishStewReady", out var stew));
            // Masking to the two flags checks that both are set while allowing any other
            // categories.
            Assert.Equal(FoodCategoryFlags.Fish | FoodCategoryFlags.SoupStew, stew.Categories & (FoodCategoryFlags.Fish | FoodCategoryFlags.SoupStew));
        }

        [Fact]
        public void Overrides_file_is_written_then_its_entries_change_profiles()
        {
            using var host = new GameHost();
            string file = Path.Combine(host.ConfigDir, FoodOverrideStore.FileName);
            // The finally block deletes the file and reloads, so later tests see unmodified
            // profiles.
            try
            {
                // With no file present, the first reload writes one that contains an "Overrides"
                // key.
                FoodCatalog.ReloadOverrides();
                Assert.Contains("\"Overrides\"", File.ReadAllText(file));

                // One entry for CookedMeat moves it to Plains and sets its signature to "None",
                // which clears the stat (checked as null below).
                File.WriteAllText(file, "{\"Overrides\":[{\"PrefabName\":\"CookedMeat\",\"Biome\":\"Plains\",\"SignatureStat\":\"None\",\"BaseMultiplierOverride\":-1,\"SignatureValue\":-1,\"LongTermStrength\":-1,\"LongTermDurationMultiplier\":-1}]}");
                FoodCatalog.ReloadOverrides();

                Assert.True(FoodCatalog.TryGetProfile("CookedMeat", out var meat));
                Assert.Equal(FoodBiomeTier.Plains, meat.Biome);
                Assert.Null(meat.SignatureStat);
            }
            finally
            {
                File.Delete(file);
                FoodCatalog.ReloadOverrides();
            }
        }

        [Fact]
        public void Food_base_values_are_trimmed_by_the_biome_multiplier()
        {
            using var host = new GameHost();
            // SerpentStew is in the Ocean tier, so a 0.5 multiplier halves both values: 80 to 40
            // health and 26 to 13 stamina.
            host.Set(Biomes, "OceanMultiplier", "0.5");

            FoodModifierRegistry.EvaluateBaseValues(host.Food("SerpentStew"), out var health, out var stamina, out _, out _);
            Assert.Equal(40f, health, 3);
            Assert.Equal(13f, stamina, 3);

            // With the trim off, the 0.5 multiplier is still set but health comes back unscaled at
            // 80.
            host.Set(Biomes, "EnableBiomeTrim", "false");
            FoodModifierRegistry.EvaluateBaseValues(host.Food("SerpentStew"), out health, out _, out _, out _);
            Assert.Equal(80f, health, 3);
        }

        [Fact]
        public void Eating_gives_the_signature_stat_until_the_meal_is_removed()
        {
            using var host = new GameHost();

            Assert.True(host.Eat("SerpentStew"));
            // The signature stat is GatherTools, and max health rises above the base of 25 that
            // returns once the meal is gone.
            Assert.True(Stat(host, CharacterStatType.GatherTools) > 1.05f);
            Assert.True(host.Player.m_maxHealth > 25f);

            // Both RemoveOneFood and ClearFood must take the signature back to 1; a missed hook
            // would leave the modifier applied.
            Assert.True(host.Player.RemoveOneFood());
            Assert.Equal(1f, Stat(host, CharacterStatType.GatherTools), 4);
            Assert.Equal(25f, host.Player.m_maxHealth, 3);

            host.Eat("SerpentStew");
            host.Player.ClearFood();
            Assert.Equal(1f, Stat(host, CharacterStatType.GatherTools), 4);
        }

        [Fact]
        public void Digestion_locks_the_meal_in_and_leaves_a_fading_echo()
        {
            using var host = new GameHost();
            var digested = new List<string>();
            // A named local handler is needed so it can be removed in finally; the event is
            // static, and a leftover handler would run in later tests.
            void OnDigested(Player player, string prefab, FoodProfile profile) => digested.Add(prefab);
            NutritionManager.OnMealDigested += OnDigested;
            try
            {
                host.Digest("SerpentStew");
            }
            finally
            {
                NutritionManager.OnMealDigested -= OnDigested;
            }

            // Exactly one event for one meal, with the prefab name as the argument.
            Assert.Equal(new[] { "SerpentStew" }, digested);
            Assert.Equal(1, NutritionManager.GetDigestedCount(host.Player, "SerpentStew"));
            var echo = Assert.Single(NutritionManager.GetActiveEchoes(host.Player));
            // The same echo object is read again after the wait, so LiveHealth changes over time
            // on that object.
            float health = echo.LiveHealth;
            Assert.True(health > 0f);

            host.Wait(3000);
            Assert.True(echo.LiveHealth < health);
        }

        [Fact]
        public void Death_cuts_the_echo_time_by_the_loss_percent()
        {
            using var host = new GameHost();
            // A 0.25 loss leaves 75% of the echo time, e.g. 1000 s becomes 750 s, compared to 2
            // decimals.
            host.Set(LongHorizon, "DeathDurationLossPercent", "0.25");
            host.Digest("SerpentStew");
            var echo = NutritionManager.GetActiveEchoes(host.Player)[0];
            float before = echo.RemainingTime;

            host.Player.Die();

            Assert.Equal(before * 0.75f, echo.RemainingTime, 2);
            // Death also empties the active food list, while the echo survives.
            Assert.Empty(host.Player.GetFoods());
        }

        [Fact]
        public void Saved_player_comes_back_with_echoes_and_counts()
        {
            using var host = new GameHost();
            host.Digest("SerpentStew");
            // The player is saved into a ZPackage and loaded into a new Player object. That object
            // becomes both the local player and host.Player, so later host calls and Dispose act
            // on it.
            var pkg = new ZPackage();
            host.Player.Save(pkg);

            var loaded = new GameObject("Player").AddComponent<Player>();
            Player.m_localPlayer = host.Player = loaded;
            loaded.Load(new ZPackage(pkg.GetArray()));

            Assert.Equal(1, NutritionManager.GetDigestedCount(loaded, "SerpentStew"));
            Assert.Single(NutritionManager.GetActiveEchoes(loaded));
            // The meal that was still active at save time keeps its echo-locked flag after load.
            Assert.True(NutritionManager.GetActiveMeals(loaded)[0].IsEchoLocked);
        }

        [Fact]
        public void Tooltip_shows_the_signature_and_servings_eaten()
        {
            using var host = new GameHost();
            // A local function renders the tooltip again on each call, so it reflects the current
            // count.
            string Tooltip() => ItemDrop.ItemData.GetTooltip(host.Food("SerpentStew"), 1, false, 0f);

            Assert.Contains("Signature:", Tooltip());
            // Before any digestion the count is 0 with the "New Dish" tag; after one digestion the
            // 1 is followed by markup, hence the "<".
            Assert.Contains("Servings Eaten: 0 (New Dish)", Tooltip());
            host.Digest("SerpentStew");
            Assert.Contains("Servings Eaten: 1<", Tooltip());
        }

        [Fact]
        public void Vital_breakdown_gets_a_nourishment_line()
        {
            using var host = new GameHost();
            // No nourishment line exists until an echo is present.
            Assert.Empty(CharacterStatsHubTab.CollectVitalBreakdown(host.Player, "Health"));

            host.Digest("SerpentStew");

            var entry = Assert.Single(CharacterStatsHubTab.CollectVitalBreakdown(host.Player, "Health"));
            Assert.Equal("Nourishment", entry.Label);
            Assert.EndsWith(" HP", entry.Value);
        }

        [Fact]
        public void Achievement_unlocks_gives_its_bonus_and_loses_it_when_switched_off()
        {
            using var host = new GameHost();
            // A 0.25 scale makes two digestions of SerpentStew enough for "Leviathan's Table",
            // whose bonus is a 4% swim skill modifier (1.04).
            host.Set(Achievements, "AchievementRequirementScale", "0.25");
            host.Digest("SerpentStew");
            host.Digest("SerpentStew");

            Assert.Equal(1, AchievementManager.GetUnlockedCount(host.Player));
            Assert.Contains(host.Player.m_messages, m => m.StartsWith("Achievement unlocked: Leviathan's Table"));
            Assert.Equal(1.04f, Stat(host, CharacterStatType.SwimSkillModifier), 4);
            VikingHubRegistry.OpenHub("nutrition");
            Assert.Contains("Achievements (1/32)", VikingHubRegistry.RenderActiveView());

            // Switching achievements off takes the bonus away at once, with no extra frame needed.
            host.Set(Achievements, "EnableAchievements", "false");
            Assert.Equal(1f, Stat(host, CharacterStatType.SwimSkillModifier), 4);
        }

        [Fact]
        public void Hub_tab_gives_portal_ledger_and_filtered_achievements()
        {
            using var host = new GameHost();
            host.Eat("CookedMeat");
            VikingHubRegistry.OpenHub("nutrition");

            // One meal out of three slots, and the test food's 64x64 icon shows in the portal.
            Assert.Contains("1/3 Active Meals", VikingHubRegistry.RenderPortal());
            Assert.Contains("(icon 64x64)", VikingHubRegistry.RenderPortal());
            Assert.Contains("== Active Meals [1/3] ==", VikingHubRegistry.RenderActiveView());

            // Click returns true when the id matches a control; the "iconic" filter keeps
            // Leviathan's Table and hides Meadows Forager.
            Assert.True(VikingHubRegistry.Click("achievements"));
            Assert.True(VikingHubRegistry.Click("iconic"));
            string view = VikingHubRegistry.RenderActiveView();
            Assert.Contains("Leviathan's Table", view);
            Assert.DoesNotContain("Meadows Forager", view);
        }

        /// <summary>
        /// A minimal second tab, used only to check that the hotkey switches back to nutrition.
        /// </summary>
        private sealed class OtherTab : IStructuredHubTab
        {
            public string Id => "other";
            public string DisplayName => "Other";
            public int SortOrder => 1;
            public Sprite HubIcon => null;
            public HubPortalSummary GetPortalSummary() => new HubPortalSummary("", null, "", null);
            public HubView BuildView(HubViewContext ctx) => new HubView();
            public void OnShow() { }
            public void OnHide() { }
            public void OnRefresh() { }
        }

        [Fact]
        public void Hotkey_opens_switches_and_closes_the_nutrition_tab()
        {
            using var host = new GameHost();
            // With F7 bound, the presses below open the hub on the nutrition tab, switch back to
            // it from another tab, and then close it.
            host.Set(General, "HubHotkey", "F7");

            host.PressKey(KeyCode.F7);
            Assert.Equal("nutrition", VikingHubRegistry.ActiveTabId);
            Assert.True(InventoryGui.IsVisible());

            // The extra tab is unregistered before the closing press, so it does not stay
            // registered for other tests.
            VikingHubRegistry.RegisterTab(new OtherTab());
            VikingHubRegistry.SwitchTab("other");
            host.PressKey(KeyCode.F7);
            Assert.Equal("nutrition", VikingHubRegistry.ActiveTabId);
            VikingHubRegistry.UnregisterTab("other");

            host.PressKey(KeyCode.F7);
            Assert.False(VikingHubRegistry.IsOpen);
            Assert.False(InventoryGui.IsVisible());

            // A focused chat swallows the hotkey, so the hub stays closed. Chat.instance is reset
            // to null right after the press so later tests are not affected.
            Chat.instance = new GameObject("Chat").AddComponent<Chat>();
            Chat.instance.m_hasFocus = true;
            host.PressKey(KeyCode.F7);
            Chat.instance = null;
            Assert.False(VikingHubRegistry.IsOpen);
        }

        [Fact]
        public void Turning_the_plugin_off_unregisters_the_tab_and_clears_modifiers()
        {
            using var host = new GameHost();
            host.Eat("SerpentStew");

            // Switching off unregisters the tab and resets the stat. Switching back on restores
            // both while the meal is still eaten, with no new meal.
            host.Set(General, "Enabled", "false");
            Assert.False(VikingHubRegistry.IsRegistered("nutrition"));
            Assert.Equal(1f, Stat(host, CharacterStatType.GatherTools), 4);

            host.Set(General, "Enabled", "true");
            Assert.True(VikingHubRegistry.IsRegistered("nutrition"));
            Assert.True(Stat(host, CharacterStatType.GatherTools) > 1f);
        }

        [Fact]
        public void Shutdown_unregisters_clears_and_unpatches()
        {
            // There is no using block, because Dispose is the action under test; the player object
            // survives, so its stat can still be read.
            var host = new GameHost();
            host.Eat("SerpentStew");

            host.Dispose();

            Assert.False(VikingHubRegistry.IsRegistered("nutrition"));
            Assert.Equal(1f, CharacterStatManager.GetStat(host.Player, CharacterStatType.GatherTools), 4);
            // Patch info still exists for EatFood, but with no owners left.
            Assert.Empty(Harmony.GetPatchInfo(AccessTools.Method(typeof(Player), nameof(Player.EatFood))).Owners);
        }
    }
}
