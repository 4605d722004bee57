/*
 * Checks the rules the plug-in's features rest on: digestion gate timing, echo falloff and expiry,
 * the order of base multipliers, override clamping, classification of unknown foods and
 * achievement progress. Achievement tests skip eating altogether. They spawn a player whose saved
 * custom data already holds digested counts, built by Progress, with Dish choosing one catalog
 * dish per biome.
 */
using System.Collections.Generic;
using System.Linq;
using VikingNutrition.Achievements;
using VikingNutrition.Core;
using VikingNutrition.Data;
using VikingLib.Stats;
using Xunit;

namespace VikingNutrition.Tests
{
    /// <summary>The rules and branches the jobs rest on.</summary>
    public class RuleTests
    {
        [Fact]
        public void Digestion_gate_locks_a_meal_only_at_the_gate_and_again_after_a_refresh()
        {
            using var host = new GameHost();
            // A gate of 0.25 digests CookedMeat once 75% of its 1200 s has passed, i.e. at 900 s:
            // 895 s is not enough, and 901 s is.
            host.Set("04 - Long Horizon", "DigestionGatePercent", "0.25");
            host.Eat("CookedMeat");

            host.Wait(1200 * 0.75f - 5);
            Assert.Equal(0, NutritionManager.GetDigestedCount(host.Player, "CookedMeat"));
            host.Wait(6);
            Assert.Equal(1, NutritionManager.GetDigestedCount(host.Player, "CookedMeat"));

            // Eating again refreshes the meal; after another 901 s it digests again and the count
            // reaches 2.
            Assert.True(host.Eat("CookedMeat"));
            host.Wait(1200 * 0.75f + 1);
            Assert.Equal(2, NutritionManager.GetDigestedCount(host.Player, "CookedMeat"));
        }

        [Fact]
        public void Echo_falls_off_by_the_exponent_and_expires()
        {
            using var host = new GameHost();
            host.Digest("SerpentStew");
            var echo = NutritionManager.GetActiveEchoes(host.Player)[0];
            host.Wait(2000);

            // The exponent is read live from config: 0 keeps the factor at exactly 1, while 0.3
            // puts it above the plain time ratio but below 1.
            host.Set("04 - Long Horizon", "EchoFalloffExponent", "0");
            Assert.Equal(1f, echo.CurrentFactor);
            host.Set("04 - Long Horizon", "EchoFalloffExponent", "0.3");
            Assert.InRange(echo.CurrentFactor, echo.TimeRatio + 0.01f, 0.999f);

            // Once the remaining time runs out, the echo is removed and max health falls back to
            // the base of 25.
            host.Wait(echo.RemainingTime + 2);
            Assert.Empty(NutritionManager.GetActiveEchoes(host.Player));
            Assert.Equal(25f, host.Player.m_maxHealth, 3);
        }

        [Fact]
        public void Biome_trim_takes_the_override_then_jerky_then_the_biome()
        {
            using var host = new GameHost();
            // The asserts below show the order: Meadows CookedMeat takes 0.8, jerky takes its own
            // 0.5, an override of 0 gives 0.1, and a disabled plug-in gives 1.
            host.Set("02 - Biome Scaling", "MeadowsMultiplier", "0.8");
            host.Set("02 - Biome Scaling", "JerkyBaseMultiplier", "0.5");
            FoodCatalog.TryGetProfile("CookedMeat", out var meat);
            FoodCatalog.TryGetProfile("BoarJerky", out var jerky);
            var zero = FoodOverrideStore.ApplyOverride(meat, new FoodOverrideStore.FoodOverrideEntry { PrefabName = "CookedMeat", BaseMultiplierOverride = 0f });

            Assert.Equal(0.8f, FoodCatalog.GetEffectiveBaseMultiplier(meat), 4);
            Assert.Equal(0.5f, FoodCatalog.GetEffectiveBaseMultiplier(jerky), 4);
            Assert.Equal(0.1f, FoodCatalog.GetEffectiveBaseMultiplier(zero), 4);
            host.Set("01 - General", "Enabled", "false");
            Assert.Equal(1f, FoodCatalog.GetEffectiveBaseMultiplier(meat));
        }

        [Fact]
        public void Override_clamps_values_and_ignores_unknown_or_disallowed_ones()
        {
            using var host = new GameHost();
            FoodCatalog.TryGetProfile("SerpentStew", out var stew);

            // Each bad field is handled: the unknown biome keeps Ocean, 5 is clamped to 3, "Jump"
            // is refused so GatherTools stays, and a strength of 2 is clamped to 1.
            var result = FoodOverrideStore.ApplyOverride(stew, new FoodOverrideStore.FoodOverrideEntry
            {
                PrefabName = "SerpentStew",
                Biome = "Nowhere",
                BaseMultiplierOverride = 5f,
                SignatureStat = "Jump",
                LongTermStrength = 2f,
            });

            Assert.Equal(FoodBiomeTier.Ocean, result.Biome);
            Assert.Equal(3f, result.BaseMultiplierOverride);
            Assert.Equal(CharacterStatType.GatherTools, result.SignatureStat);
            Assert.Equal(1f, result.LongTermStrength);
            // "None" is the only value shown to clear the signature stat.
            Assert.Null(FoodOverrideStore.ApplyOverride(stew, new FoodOverrideStore.FoodOverrideEntry { SignatureStat = "None" }).SignatureStat);
        }

        [Fact]
        public void Classification_reads_feast_raw_eitr_and_tier_from_the_item()
        {
            using var host = new GameHost();
            // Adds eitr, which GameHost.Item leaves unset.
            ItemDrop.ItemData Item(string name, float health, float stamina, float eitr, float burn)
            {
                var item = GameHost.Item(name, health, stamina, burn).GetComponent<ItemDrop>().m_itemData;
                item.m_shared.m_foodEitr = eitr;
                return item;
            }

            // 50 health, 50 stamina and a 3000 s burn give a Feast in the Plains tier with the
            // GatherTools signature.
            var feast = FoodCatalog.GetOrClassify(Item("TestMysteryPlatter", 50, 50, 0, 3000));
            Assert.True((feast.Categories & FoodCategoryFlags.Feast) != 0);
            Assert.Equal(FoodBiomeTier.Plains, feast.Biome);
            Assert.Equal(CharacterStatType.GatherTools, feast.SignatureStat);

            // A raw food gets no signature stat at all.
            var raw = FoodCatalog.GetOrClassify(Item("RawTestRoot", 10, 10, 0, 600));
            Assert.True((raw.Categories & FoodCategoryFlags.Raw) != 0);
            Assert.Null(raw.SignatureStat);

            // 30 eitr gives the Eitr category and the Accuracy signature.
            var eitr = FoodCatalog.GetOrClassify(Item("TestGlowBowl", 20, 10, 30, 1500));
            Assert.True((eitr.Categories & FoodCategoryFlags.Eitr) != 0);
            Assert.Equal(CharacterStatType.Accuracy, eitr.SignatureStat);
            // An item with no food values is not classified.
            Assert.Null(FoodCatalog.GetOrClassify(Item("TestStone", 0, 0, 0, 0)));
        }

        /// <summary>Spawns a saved character with these digested counts and reads one achievement.</summary>
        private static AchievementProgress Progress(GameHost host, string id, Dictionary<string, int> counts)
        {
            // Each count becomes {"Prefab":"SerpentStew","Count":20}, wrapped in a version-1
            // object under VikingNutrition_Data. Spawn replaces host.Player on each call.
            string digested = string.Join(",", counts.Select(kv => $"{{\"Prefab\":\"{kv.Key}\",\"Count\":{kv.Value}}}"));
            host.Spawn(new Dictionary<string, string> { ["VikingNutrition_Data"] = $"{{\"Version\":1,\"Digested\":[{digested}]}}" });
            return AchievementManager.GetAllProgress(host.Player).Single(p => p.Definition.Id == id);
        }

        /// <summary>
        /// Takes the first non-trivial, categorised profile of a biome, so the catalog's order
        /// decides which dish is chosen.
        /// </summary>
        private static string Dish(FoodBiomeTier biome) =>
            FoodCatalog.GetAllProfiles().Values.First(p => p.Biome == biome && !p.IsTrivialRaw && p.Categories != FoodCategoryFlags.None).PrefabName;

        [Fact]
        public void Biome_table_needs_both_servings_and_unique_dishes()
        {
            using var host = new GameHost();

            // 20 servings of one dish fill the serving count but reach only 1 of the 3 unique
            // dishes needed. The split 18+1+1 keeps 20 servings over 3 dishes and unlocks.
            var oneDish = Progress(host, "biome_ocean", new Dictionary<string, int> { ["SerpentStew"] = 20 });
            Assert.False(oneDish.IsUnlocked);
            Assert.Equal((20, 1, 3), (oneDish.PrimaryCurrent, oneDish.SecondaryCurrent, oneDish.SecondaryTarget));

            var threeDishes = Progress(host, "biome_ocean", new Dictionary<string, int> { ["SerpentStew"] = 18, ["SerpentMeatCooked"] = 1, ["FeastOceans"] = 1 });
            Assert.True(threeDishes.IsUnlocked);
        }

        [Fact]
        public void Every_realm_rule_counts_realms_with_enough_servings()
        {
            using var host = new GameHost();
            // Ten servings per main realm unlocks; ToDictionary would throw if two realms picked
            // the same dish.
            var counts = AchievementCatalog.MainRealms.ToDictionary(Dish, _ => 10);

            Assert.True(Progress(host, "iconic_every_realm", counts).IsUnlocked);
            // Dropping one realm to 9 servings leaves 7 realms counted and the achievement locked.
            counts[Dish(FoodBiomeTier.DeepNorth)] = 9;
            var progress = Progress(host, "iconic_every_realm", counts);
            Assert.False(progress.IsUnlocked);
            Assert.Equal(7, progress.PrimaryCurrent);
        }

        [Fact]
        public void Lifetime_unique_counts_distinct_dishes_not_servings()
        {
            using var host = new GameHost();
            // Fourteen dishes at 5 servings (70 servings) stay locked, while 15 dishes at 1
            // serving each unlock, so distinct dishes are counted, not servings.
            var dishes = FoodCatalog.GetAllProfiles().Values.Where(p => !p.IsTrivialRaw).Take(15).Select(p => p.PrefabName).ToList();

            Assert.False(Progress(host, "mile_unique_15", dishes.Take(14).ToDictionary(d => d, _ => 5)).IsUnlocked);
            Assert.True(Progress(host, "mile_unique_15", dishes.ToDictionary(d => d, _ => 1)).IsUnlocked);
        }
    }
}
