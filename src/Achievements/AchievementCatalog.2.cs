/*
 * Defines the fixed set of food achievements and answers questions about them: which foods count
 * toward one, how to look one up by id, what label its category shows, and what hint to show the
 * player. The definitions are built lazily. Count, All and TryGetById each call EnsureInitialized
 * first, which fills a list and a case-insensitive id index through Register. MatchesFood is the
 * shared test for whether a food profile counts toward an achievement. BuildHintText uses it,
 * together with CountBiomeServings and JoinLimited, to turn a map of digested counts per prefab
 * into a short text. MainRealms decides which biomes the every-realm achievement checks.
 */
using System;
using System.Collections.Generic;
using VikingLib.Stats;
using VikingNutrition.Core;
using VikingNutrition.Data;

namespace VikingNutrition.Achievements
{
    /// <summary>Built-in achievement definitions.</summary>
    public static class AchievementCatalog
    {
        /// <summary>
        /// The eight biome tiers treated as main realms. Ocean is not among them, so Ocean food
        /// never counts toward the every-realm rule. IsMainRealm, the every-realm hint and the
        /// unique figure of the every-realm definition all read this array, so adding or removing a
        /// tier changes all three together.
        /// </summary>
        public static readonly FoodBiomeTier[] MainRealms = new[]
        {
            FoodBiomeTier.Meadows,
            FoodBiomeTier.BlackForest,
            FoodBiomeTier.Swamp,
            FoodBiomeTier.Mountain,
            FoodBiomeTier.Plains,
            FoodBiomeTier.Mistlands,
            FoodBiomeTier.Ashlands,
            FoodBiomeTier.DeepNorth
        };

        /// <summary>
        /// Holds the definitions in registration order, which is the order All exposes. The
        /// capacity of 32 equals the number of definitions PopulateAchievements registers.
        /// </summary>
        private static readonly List<AchievementDefinition> _all = new List<AchievementDefinition>(32);
        /// <summary>
        /// Id index with a case-insensitive comparer, so "BIOME_MEADOWS" finds the definition
        /// registered as "biome_meadows".
        /// </summary>
        private static readonly Dictionary<string, AchievementDefinition> _byId =
            new Dictionary<string, AchievementDefinition>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Set once, when EnsureInitialized first runs. Nothing in this class clears it again.
        /// </summary>
        private static bool _initialized;

        /// <summary>
        /// Triggers lazy population, so the result is the full registered count (32) on any call.
        /// </summary>
        public static int Count
        {
            // Reads the count only after EnsureInitialized has run, so the first call never sees
            // an empty list.
            get { EnsureInitialized(); return _all.Count; }
        }

        /// <summary>
        /// Returns the backing list itself, seen through the read-only interface, after making sure
        /// it is populated.
        /// </summary>
        public static IReadOnlyList<AchievementDefinition> All
        {
            get { EnsureInitialized(); return _all; }
        }

        /// <summary>
        /// Fills the list and index on the first call and does nothing on later calls. Public
        /// callers reach the definitions only through members that call this first.
        /// </summary>
        public static void EnsureInitialized()
        {
            if (_initialized)
                return;

            // The flag is raised before population. A nested call made during population therefore
            // returns at once. If PopulateAchievements throws, the flag stays set, later calls do
            // not retry, and the list and index keep whatever was registered before the failure.
            _initialized = true;
            _all.Clear();
            _byId.Clear();
            // Population is the only writer to _all and _byId, by way of Register.
            PopulateAchievements();
        }

        /// <summary>
        /// Looks a definition up by id, ignoring case. It returns false and a null definition for
        /// an unknown id. A null id makes Dictionary.TryGetValue throw ArgumentNullException.
        /// </summary>
        public static bool TryGetById(string id, out AchievementDefinition definition)
        {
            EnsureInitialized();
            return _byId.TryGetValue(id, out definition);
        }

        /// <summary>
        /// Maps each known category to the label shown to players. Any other enum value falls back
        /// to its enum name, so a new category still shows a readable label without a new case
        /// here.
        /// </summary>
        public static string GetCategoryDisplayName(AchievementCategory category)
        {
            switch (category)
            {
                case AchievementCategory.Biomes:
                    return "Biomes";
                case AchievementCategory.CulinarySets:
                    return "Culinary Sets";
                case AchievementCategory.Milestones:
                    return "Milestones";
                case AchievementCategory.Iconic:
                    return "Iconic";
                default:
                    return category.ToString();
            }
        }

        /// <summary>
        /// Uppercase tag for each known category. Any category without a case gets the generic
        /// "FEAT" tag instead of its enum name.
        /// </summary>
        public static string GetCategoryShortTag(AchievementCategory category)
        {
            switch (category)
            {
                case AchievementCategory.Biomes:
                    return "BIOME";
                case AchievementCategory.CulinarySets:
                    return "CULINARY";
                case AchievementCategory.Milestones:
                    return "MILESTONE";
                case AchievementCategory.Iconic:
                    return "ICONIC";
                default:
                    return "FEAT";
            }
        }

        /// <summary>
        /// Decides whether one food profile counts toward an achievement. A null profile never
        /// matches. Trivial raw food is rejected first when the definition excludes it, whatever
        /// the rule kind. After that, the rule kind picks which field of the definition is
        /// compared.
        /// </summary>
        public static bool MatchesFood(AchievementDefinition def, FoodProfile profile)
        {
            if (profile == null)
                return false;

            // This check comes before the switch. As a result, even the "any food" rule kinds
            // below skip trivial raw items when the definition excludes them.
            if (def.ExcludeTrivialRaw && profile.IsTrivialRaw)
                return false;

            switch (def.RuleKind)
            {
                case AchievementRuleKind.BiomeTable:
                    // Only this rule reads TargetBiome. The other rule kinds ignore it, which is
                    // why most definitions below can pass Meadows as a filler value.
                    return profile.Biome == def.TargetBiome;

                case AchievementRuleKind.CategoryServings:
                case AchievementRuleKind.CategoryUniqueAndServings:
                    // Matches when the two flag sets share any bit. For example, a profile flagged
                    // Meat and SoupStew counts toward both the meat and the soup sets. A target of
                    // None matches nothing here.
                    return (profile.Categories & def.TargetCategory) != 0;

                case AchievementRuleKind.LifetimeUnique:
                case AchievementRuleKind.LifetimeCookedServings:
                    // Lifetime rules accept every food that survived the trivial-raw filter above.
                    return true;

                case AchievementRuleKind.SpecificPrefabServings:
                    // An empty target prefab never matches. Otherwise the prefab name is compared
                    // ignoring case, so "serpentstew" matches "SerpentStew".
                    return !string.IsNullOrEmpty(def.TargetPrefab) &&
                           string.Equals(profile.PrefabName, def.TargetPrefab, StringComparison.OrdinalIgnoreCase);

                case AchievementRuleKind.EveryMainRealmServings:
                    // Any main-realm biome counts. Per-realm totals are checked elsewhere, in the
                    // every-realm branch of BuildHintText.
                    return IsMainRealm(profile.Biome);

                default:
                    // Unknown rule kinds match no food, so the generic hint scan finds nothing for
                    // them and falls through to the default text.
                    return false;
            }
        }

        /// <summary>
        /// Linear search over the eight MainRealms entries. It returns true for, say, Swamp, and
        /// false for Ocean.
        /// </summary>
        public static bool IsMainRealm(FoodBiomeTier biome)
        {
            for (int i = 0; i < MainRealms.Length; i++)
            {
                if (MainRealms[i] == biome)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Builds an in-game hint string: lists foods that count toward the achievement
        /// and marks which ones the player has not yet digested.
        /// </summary>
        public static string BuildHintText(
            AchievementDefinition def,
            IReadOnlyDictionary<string, int> digestedCounts,
            bool isUnlocked)
        {
            // An unlocked achievement always gets the completion text, whatever its rule kind and
            // counts.
            if (isUnlocked)
                return "Completed — permanent bonus active";

            switch (def.RuleKind)
            {
                // Lists each main realm that is still under the per-realm target, with its
                // progress. For example, if need is 10 and Swamp has 3 counted servings, the entry
                // reads "Swamp (3/10)". Realms at or above 10 are left out.
                case AchievementRuleKind.EveryMainRealmServings:
                {
                    int need = def.GetScaledServings();
                    var missingRealms = new List<string>(8);
                    for (int i = 0; i < MainRealms.Length; i++)
                    {
                        FoodBiomeTier realm = MainRealms[i];
                        // Trivial raw food is always left out of the realm totals here. The
                        // definition's own exclusion setting is not consulted in this branch.
                        int have = CountBiomeServings(realm, digestedCounts, excludeTrivialRaw: true);
                        if (have < need)
                        {
                            missingRealms.Add(string.Format("{0} ({1}/{2})", NutritionStatHelper.GetBiomeDisplayName(realm), have, need));
                        }
                    }
                    // The text names eight realms, matching the current length of MainRealms, and
                    // is shown once no realm is below the target.
                    if (missingRealms.Count == 0)
                        return "All 8 realms nourished";
                    // With six realms short, JoinLimited shows the first four and appends " (+2
                    // more)".
                    return "Remaining: " + JoinLimited(missingRealms, 4);
                }

                case AchievementRuleKind.SpecificPrefabServings:
                    // Names the single target dish, using its localized name.
                    if (!string.IsNullOrEmpty(def.TargetPrefab))
                    {
                        string dish = NutritionManager.GetLocalizedFoodName(def.TargetPrefab);
                        return "Dish: " + dish + " (requires 50% digestion per serving)";
                    }
                    // An empty target prefab falls through to the generic scan below. There
                    // MatchesFood rejects every profile, so the result is the default advice text.
                    break;

                case AchievementRuleKind.LifetimeCookedServings:
                    // A fixed text. No per-food scan is done for this rule.
                    return "Any cooked meal, soup, bread, jerky, or feast counts after 50% digestion";
            }

            // Generic path for the rule kinds not handled above. It walks every catalog profile
            // that MatchesFood accepts and sorts them into foods not yet digested and foods
            // already digested. Each list is capped, so the hint stays short.
            const int printableDishMax = 5;
            const int digestedCountMax = 4;
            var missing = new List<string>(printableDishMax);
            var haveList = new List<string>(digestedCountMax);
            foreach (FoodProfile profile in FoodCatalog.GetAllProfiles().Values)
            {
                if (!MatchesFood(def, profile))
                    continue;

                // A prefab missing from the map leaves count at 0, so it is treated the same as
                // one with no servings.
                digestedCounts.TryGetValue(profile.PrefabName, out int count);
                if (count <= 0)
                {
                    // At most five not-yet-digested names are collected, even if more qualifying
                    // foods remain undigested.
                    if (missing.Count < printableDishMax)
                        missing.Add(NutritionManager.GetLocalizedFoodName(profile.PrefabName));
                }
                else if (haveList.Count < digestedCountMax)
                {
                    // Already digested foods are collected only up to four names. A food goes to
                    // this list only when its count is positive.
                    haveList.Add(NutritionManager.GetLocalizedFoodName(profile.PrefabName));
                }

                // Stops the catalog scan early once both lists are full, since nothing more could
                // be added to either.
                if (missing.Count >= printableDishMax && haveList.Count >= digestedCountMax)
                    break;
            }

            // Undigested suggestions take priority over the digested list. Because the missing
            // list holds at most five names and four are shown, the suffix here can only ever read
            // " (+1 more)".
            if (missing.Count > 0)
                return "Try next: " + JoinLimited(missing, 4);
            // Shown only when every qualifying food seen in the scan already has a positive count.
            if (haveList.Count > 0)
                return "Qualifying: " + JoinLimited(haveList, 4);

            // Reached when no catalog profile matches the definition at all.
            return "Digest qualifying dishes past 50% to advance";
        }

        /// <summary>
        /// Sums digested servings of foods whose catalog profile belongs to the given biome. For
        /// example, given {"A":3, "B":0, "C":5}, where A and C are Swamp foods, Swamp returns 8. B
        /// is skipped because its count is not positive.
        /// </summary>
        internal static int CountBiomeServings(
            FoodBiomeTier biome,
            IReadOnlyDictionary<string, int> digestedCounts,
            bool excludeTrivialRaw)
        {
            int sum = 0;
            foreach (KeyValuePair<string, int> entry in digestedCounts)
            {
                // Entries with a count of zero or less, or whose prefab has no catalog profile,
                // add nothing.
                if (entry.Value <= 0 || !FoodCatalog.TryGetProfile(entry.Key, out FoodProfile profile))
                    continue;
                if (excludeTrivialRaw && profile.IsTrivialRaw)
                    continue;
                if (profile.Biome == biome)
                    sum += entry.Value;
            }
            return sum;
        }

        /// <summary>
        /// Joins the items with commas, showing at most maxShown of them. For example, six items
        /// with maxShown 4 give "a, b, c, d (+2 more)". A list of four or fewer is joined whole,
        /// and an empty list gives an empty string.
        /// </summary>
        private static string JoinLimited(List<string> items, int maxShown)
        {
            if (items.Count <= maxShown)
                return string.Join(", ", items);

            int hidden = items.Count - maxShown;
            return string.Join(", ", items.GetRange(0, maxShown)) + string.Format(" (+{0} more)", hidden);
        }

        /// <summary>
        /// Adds the definition to the ordered list and to the id index. With a duplicate id
        /// (compared ignoring case), both entries stay in the list, but the index keeps only the
        /// later one.
        /// </summary>
        private static void Register(AchievementDefinition def)
        {
            _all.Add(def);
            _byId[def.Id] = def;
        }

        /// <summary>
        /// Registers every built-in definition, in the order All will expose them. Each description
        /// template carries {unique} and/or {servings} placeholders. The first number paired with
        /// it is non-zero whenever the template uses {servings}, and the second is non-zero
        /// whenever it uses {unique}. The biome, category flags and prefab arguments matter only to
        /// the rule kind that reads them in MatchesFood.
        /// </summary>
        private static void PopulateAchievements()
        {
            // The nine biome definitions use the BiomeTable rule, each with its own TargetBiome.
            // Each has a servings figure and a unique-dish figure, paired with its two
            // placeholders.
            Register(new AchievementDefinition(
                "biome_meadows", "Meadows Forager", AchievementCategory.Biomes,
                AchievementRuleKind.BiomeTable,
                "Digest {unique} unique prepared Meadows dishes and {servings} Meadows servings.",
                30, 4,
                new[]
                {
                    new AchievementReward(CharacterStatType.HealthRegen, 3f),
                    new AchievementReward(CharacterStatType.StaminaRegen, 3f),
                    new AchievementReward(CharacterStatType.JumpStaminaUse, 0.02f)
                },
                FoodBiomeTier.Meadows,
                FoodCategoryFlags.None,
                null,
                true));

            Register(new AchievementDefinition(
                "biome_blackforest", "Black Forest Cook", AchievementCategory.Biomes,
                AchievementRuleKind.BiomeTable,
                "Digest {unique} unique prepared Black Forest dishes and {servings} Black Forest servings.",
                40, 5,
                new[]
                {
                    new AchievementReward(CharacterStatType.HealthRegen, 3f),
                    new AchievementReward(CharacterStatType.StaminaRegen, 3f),
                    new AchievementReward(CharacterStatType.RuneReload, 0.02f)
                },
                FoodBiomeTier.BlackForest,
                FoodCategoryFlags.None,
                null,
                true));

            // Ocean has a biome definition of its own even though it is not in MainRealms. Its
            // foods count here but not toward the every-realm achievement.
            Register(new AchievementDefinition(
                "biome_ocean", "Salt & Serpent", AchievementCategory.Biomes,
                AchievementRuleKind.BiomeTable,
                "Digest all {unique} Ocean dishes and {servings} Ocean servings.",
                20, 3,
                new[]
                {
                    new AchievementReward(CharacterStatType.HealthRegen, 3f),
                    new AchievementReward(CharacterStatType.StaminaRegen, 3f),
                    new AchievementReward(CharacterStatType.TrippingReduction, 0.03f)
                },
                FoodBiomeTier.Ocean,
                FoodCategoryFlags.None,
                null,
                true));

            Register(new AchievementDefinition(
                "biome_swamp", "Swamp Gourmand", AchievementCategory.Biomes,
                AchievementRuleKind.BiomeTable,
                "Digest {unique} unique Swamp dishes and {servings} Swamp servings.",
                45, 5,
                new[]
                {
                    new AchievementReward(CharacterStatType.HealthRegen, 4f),
                    new AchievementReward(CharacterStatType.StaminaRegen, 3f),
                    new AchievementReward(CharacterStatType.PoisonResistance, 0.04f)
                },
                FoodBiomeTier.Swamp,
                FoodCategoryFlags.None,
                null,
                true));

            Register(new AchievementDefinition(
                "biome_mountain", "Mountain Climber", AchievementCategory.Biomes,
                AchievementRuleKind.BiomeTable,
                "Digest {unique} unique prepared Mountain dishes and {servings} Mountain servings.",
                45, 4,
                new[]
                {
                    new AchievementReward(CharacterStatType.HealthRegen, 4f),
                    new AchievementReward(CharacterStatType.StaminaRegen, 4f),
                    new AchievementReward(CharacterStatType.SneakStaminaDrain, 0.02f)
                },
                FoodBiomeTier.Mountain,
                FoodCategoryFlags.None,
                null,
                true));

            Register(new AchievementDefinition(
                "biome_plains", "Plains Hearth", AchievementCategory.Biomes,
                AchievementRuleKind.BiomeTable,
                "Digest {unique} unique prepared Plains dishes and {servings} Plains servings.",
                50, 5,
                new[]
                {
                    new AchievementReward(CharacterStatType.HealthRegen, 4f),
                    new AchievementReward(CharacterStatType.StaminaRegen, 4f),
                    new AchievementReward(CharacterStatType.ConsumeDuration, 1.5f)
                },
                FoodBiomeTier.Plains,
                FoodCategoryFlags.None,
                null,
                true));

            Register(new AchievementDefinition(
                "biome_mistlands", "Mistlands Alchemist", AchievementCategory.Biomes,
                AchievementRuleKind.BiomeTable,
                "Digest {unique} unique prepared Mistlands dishes and {servings} Mistlands servings.",
                50, 6,
                new[]
                {
                    new AchievementReward(CharacterStatType.StaminaRegen, 4f),
                    new AchievementReward(CharacterStatType.EitrRegen, 3f),
                    new AchievementReward(CharacterStatType.EitrRegenOverTime, 0.02f)
                },
                FoodBiomeTier.Mistlands,
                FoodCategoryFlags.None,
                null,
                true));

            Register(new AchievementDefinition(
                "biome_ashlands", "Ashlands Scorcher", AchievementCategory.Biomes,
                AchievementRuleKind.BiomeTable,
                "Digest {unique} unique prepared Ashlands dishes and {servings} Ashlands servings.",
                60, 6,
                new[]
                {
                    new AchievementReward(CharacterStatType.HealthRegen, 5f),
                    new AchievementReward(CharacterStatType.EitrRegen, 2f),
                    new AchievementReward(CharacterStatType.FireResistance, 0.03f)
                },
                FoodBiomeTier.Ashlands,
                FoodCategoryFlags.None,
                null,
                true));

            Register(new AchievementDefinition(
                "biome_deepnorth", "Deep North Survivor", AchievementCategory.Biomes,
                AchievementRuleKind.BiomeTable,
                "Digest {unique} unique prepared Deep North dishes and {servings} Deep North servings.",
                50, 5,
                new[]
                {
                    new AchievementReward(CharacterStatType.HealthRegen, 5f),
                    new AchievementReward(CharacterStatType.StaminaRegen, 5f),
                    new AchievementReward(CharacterStatType.StaggerProtectionReduction, 0.02f)
                },
                FoodBiomeTier.DeepNorth,
                FoodCategoryFlags.None,
                null,
                true));

            Register(new AchievementDefinition(
                "set_meat_1", "Hearty Butcher I", AchievementCategory.CulinarySets,
                AchievementRuleKind.CategoryServings,
                "Digest {servings} prepared meat servings across any biome.",
                60, 0,
                new[] { new AchievementReward(CharacterStatType.DamageReceived, 0.02f) },
                FoodBiomeTier.Meadows,
                FoodCategoryFlags.Meat,
                null,
                true));

            Register(new AchievementDefinition(
                "set_meat_2", "Hearty Butcher II", AchievementCategory.CulinarySets,
                AchievementRuleKind.CategoryServings,
                "Digest {servings} prepared meat servings across any biome.",
                180, 0,
                new[]
                {
                    new AchievementReward(CharacterStatType.DamageReceived, 0.03f),
                    new AchievementReward(CharacterStatType.ConsumeDuration, 1.5f)
                },
                FoodBiomeTier.Meadows,
                FoodCategoryFlags.Meat,
                null,
                true));

            Register(new AchievementDefinition(
                "set_soup_1", "Kettle & Broth I", AchievementCategory.CulinarySets,
                AchievementRuleKind.CategoryServings,
                "Digest {servings} soup, stew, or porridge servings across any biome.",
                50, 0,
                new[] { new AchievementReward(CharacterStatType.WarmResistance, 0.1f) },
                FoodBiomeTier.Meadows,
                FoodCategoryFlags.SoupStew,
                null,
                true));

            Register(new AchievementDefinition(
                "set_soup_2", "Kettle & Broth II", AchievementCategory.CulinarySets,
                AchievementRuleKind.CategoryServings,
                "Digest {servings} soup, stew, or porridge servings across any biome.",
                150, 0,
                new[]
                {
                    new AchievementReward(CharacterStatType.WarmResistance, 0.15f),
                    new AchievementReward(CharacterStatType.AttackSpeed, 0.03f)
                },
                FoodBiomeTier.Meadows,
                FoodCategoryFlags.SoupStew,
                null,
                true));

            Register(new AchievementDefinition(
                "set_baked_1", "Master Baker I", AchievementCategory.CulinarySets,
                AchievementRuleKind.CategoryServings,
                "Digest {servings} baked bread, pie, wrap, or pastry servings.",
                45, 0,
                new[] { new AchievementReward(CharacterStatType.RuneReload, 0.02f) },
                FoodBiomeTier.Meadows,
                FoodCategoryFlags.Baked,
                null,
                true));

            Register(new AchievementDefinition(
                "set_baked_2", "Master Baker II", AchievementCategory.CulinarySets,
                AchievementRuleKind.CategoryServings,
                "Digest {servings} baked bread, pie, wrap, or pastry servings.",
                140, 0,
                new[]
                {
                    new AchievementReward(CharacterStatType.SneakProgress, 0.03f),
                    new AchievementReward(CharacterStatType.SpearReloadSpeed, 0.02f)
                },
                FoodBiomeTier.Meadows,
                FoodCategoryFlags.Baked,
                null,
                true));

            Register(new AchievementDefinition(
                "set_fish_1", "Angler's Table I", AchievementCategory.CulinarySets,
                AchievementRuleKind.CategoryServings,
                "Digest {servings} cooked fish or sea-serpent servings.",
                30, 0,
                new[] { new AchievementReward(CharacterStatType.TrippingReduction, 0.03f) },
                FoodBiomeTier.Meadows,
                FoodCategoryFlags.Fish,
                null,
                true));

            Register(new AchievementDefinition(
                "set_fish_2", "Angler's Table II", AchievementCategory.CulinarySets,
                AchievementRuleKind.CategoryServings,
                "Digest {servings} cooked fish or sea-serpent servings.",
                90, 0,
                new[]
                {
                    new AchievementReward(CharacterStatType.StaggerProtection, 0.03f),
                    new AchievementReward(CharacterStatType.ExhaustionDrain, 0.02f)
                },
                FoodBiomeTier.Meadows,
                FoodCategoryFlags.Fish,
                null,
                true));

            Register(new AchievementDefinition(
                "set_sweet_1", "Sweet Tooth I", AchievementCategory.CulinarySets,
                AchievementRuleKind.CategoryServings,
                "Digest {servings} prepared jam, sweet drink, or confection servings.",
                45, 0,
                new[] { new AchievementReward(CharacterStatType.BowDrawSpeed, 0.02f) },
                FoodBiomeTier.Meadows,
                FoodCategoryFlags.Sweet,
                null,
                true));

            Register(new AchievementDefinition(
                "set_sweet_2", "Sweet Tooth II", AchievementCategory.CulinarySets,
                AchievementRuleKind.CategoryServings,
                "Digest {servings} prepared jam, sweet drink, or confection servings.",
                130, 0,
                new[]
                {
                    new AchievementReward(CharacterStatType.BowDrawSpeed, 0.03f),
                    new AchievementReward(CharacterStatType.SneakStaminaDrain, 0.02f)
                },
                FoodBiomeTier.Meadows,
                FoodCategoryFlags.Sweet,
                null,
                true));

            Register(new AchievementDefinition(
                "set_eitr_1", "Arcane Palate I", AchievementCategory.CulinarySets,
                AchievementRuleKind.CategoryServings,
                "Digest {servings} prepared Eitr-infused servings.",
                35, 0,
                new[]
                {
                    new AchievementReward(CharacterStatType.EitrRegen, 2f),
                    new AchievementReward(CharacterStatType.MaxEitrDrain, 0.02f)
                },
                FoodBiomeTier.Meadows,
                FoodCategoryFlags.Eitr,
                null,
                true));

            Register(new AchievementDefinition(
                "set_eitr_2", "Arcane Palate II", AchievementCategory.CulinarySets,
                AchievementRuleKind.CategoryServings,
                "Digest {servings} prepared Eitr-infused servings.",
                110, 0,
                new[]
                {
                    new AchievementReward(CharacterStatType.EitrRegen, 2f),
                    new AchievementReward(CharacterStatType.MaxEitrDrain, 0.03f),
                    new AchievementReward(CharacterStatType.EitrRegenOverTime, 0.03f)
                },
                FoodBiomeTier.Meadows,
                FoodCategoryFlags.Eitr,
                null,
                true));

            Register(new AchievementDefinition(
                "set_feast_1", "Banquet Host I", AchievementCategory.CulinarySets,
                AchievementRuleKind.CategoryServings,
                "Digest {servings} servings from placed Feasts.",
                20, 0,
                new[]
                {
                    new AchievementReward(CharacterStatType.JumpStaminaUse, 0.02f),
                    new AchievementReward(CharacterStatType.AttackSpeed, 0.02f)
                },
                FoodBiomeTier.Meadows,
                FoodCategoryFlags.Feast,
                null,
                true));

            Register(new AchievementDefinition(
                "set_feast_2", "Banquet Host II", AchievementCategory.CulinarySets,
                AchievementRuleKind.CategoryServings,
                "Digest {servings} servings from placed Feasts.",
                60, 0,
                new[]
                {
                    new AchievementReward(CharacterStatType.SneakProgress, 0.03f),
                    new AchievementReward(CharacterStatType.SpearReloadSpeed, 0.02f)
                },
                FoodBiomeTier.Meadows,
                FoodCategoryFlags.Feast,
                null,
                true));

            // The four unique-dish milestones use LifetimeUnique, so every food passing the
            // trivial-raw filter counts toward them. Their servings figure is 0. These four are
            // the only definitions registered with false as the final argument.
            Register(new AchievementDefinition(
                "mile_unique_15", "Curious Eater", AchievementCategory.Milestones,
                AchievementRuleKind.LifetimeUnique,
                "Properly digest {unique} unique dishes of any kind.",
                0, 15,
                new[]
                {
                    new AchievementReward(CharacterStatType.HealthRegen, 2f),
                    new AchievementReward(CharacterStatType.StaminaRegen, 2f)
                },
                FoodBiomeTier.Meadows,
                FoodCategoryFlags.None,
                null,
                false));

            Register(new AchievementDefinition(
                "mile_unique_35", "Seasoned Traveler", AchievementCategory.Milestones,
                AchievementRuleKind.LifetimeUnique,
                "Properly digest {unique} unique dishes of any kind.",
                0, 35,
                new[]
                {
                    new AchievementReward(CharacterStatType.SneakStaminaDrain, 0.02f),
                    new AchievementReward(CharacterStatType.BowDrawSpeed, 0.02f)
                },
                FoodBiomeTier.Meadows,
                FoodCategoryFlags.None,
                null,
                false));

            Register(new AchievementDefinition(
                "mile_unique_55", "Worldly Palate", AchievementCategory.Milestones,
                AchievementRuleKind.LifetimeUnique,
                "Properly digest {unique} unique dishes of any kind.",
                0, 55,
                new[]
                {
                    new AchievementReward(CharacterStatType.ExhaustionDrain, 0.02f),
                    new AchievementReward(CharacterStatType.SpearReloadSpeed, 0.02f)
                },
                FoodBiomeTier.Meadows,
                FoodCategoryFlags.None,
                null,
                false));

            Register(new AchievementDefinition(
                "mile_unique_75", "Grand Gourmand", AchievementCategory.Milestones,
                AchievementRuleKind.LifetimeUnique,
                "Properly digest {unique} unique dishes across the Tenth World.",
                0, 75,
                new[]
                {
                    new AchievementReward(CharacterStatType.StaggerProtectionReduction, 0.03f),
                    new AchievementReward(CharacterStatType.FireResistance, 0.02f)
                },
                FoodBiomeTier.Meadows,
                FoodCategoryFlags.None,
                null,
                false));

            // The two lifetime serving milestones count any food that passes MatchesFood. Their
            // hint is the fixed LifetimeCookedServings text, not a list of dishes.
            Register(new AchievementDefinition(
                "mile_total_250", "Iron Stomach I", AchievementCategory.Milestones,
                AchievementRuleKind.LifetimeCookedServings,
                "Digest {servings} total prepared (non-raw) servings.",
                250, 0,
                new[]
                {
                    new AchievementReward(CharacterStatType.HealthRegen, 3f),
                    new AchievementReward(CharacterStatType.StaminaRegen, 3f),
                    new AchievementReward(CharacterStatType.PoisonResistance, 0.02f)
                },
                FoodBiomeTier.Meadows,
                FoodCategoryFlags.None,
                null,
                true));

            Register(new AchievementDefinition(
                "mile_total_600", "Iron Stomach II", AchievementCategory.Milestones,
                AchievementRuleKind.LifetimeCookedServings,
                "Digest {servings} total prepared (non-raw) servings.",
                600, 0,
                new[]
                {
                    new AchievementReward(CharacterStatType.StaggerProtection, 0.03f),
                    new AchievementReward(CharacterStatType.DamageReceived, 0.02f),
                    new AchievementReward(CharacterStatType.JumpStaminaUse, 0.02f)
                },
                FoodBiomeTier.Meadows,
                FoodCategoryFlags.None,
                null,
                true));

            // Targets one prefab. MatchesFood compares this name ignoring case, and BuildHintText
            // shows its localized name.
            Register(new AchievementDefinition(
                "iconic_leviathan", "Leviathan's Table", AchievementCategory.Iconic,
                AchievementRuleKind.SpecificPrefabServings,
                "Digest {servings} bowls of Serpent Stew.",
                10, 0,
                new[]
                {
                    new AchievementReward(CharacterStatType.TrippingReduction, 0.04f),
                    new AchievementReward(CharacterStatType.StaggerProtectionReduction, 0.02f)
                },
                FoodBiomeTier.Meadows,
                FoodCategoryFlags.None,
                "SerpentStew",
                true));

            // Uses the Feast flag, like the banquet sets. Unlike them, it pairs a servings figure
            // with a unique-Feast figure.
            Register(new AchievementDefinition(
                "iconic_royal_banquet", "Royal Banquet", AchievementCategory.Iconic,
                AchievementRuleKind.CategoryUniqueAndServings,
                "Digest {unique} unique Feasts and {servings} total Feast servings.",
                25, 5,
                new[]
                {
                    new AchievementReward(CharacterStatType.HealthRegen, 3f),
                    new AchievementReward(CharacterStatType.StaminaRegen, 3f),
                    new AchievementReward(CharacterStatType.ExhaustionDrain, 0.02f)
                },
                FoodBiomeTier.Meadows,
                FoodCategoryFlags.Feast,
                null,
                true));

            // Passes MainRealms.Length as the unique figure, so it follows the size of the realm
            // array. The servings figure sets the per-realm target, which BuildHintText reads
            // through GetScaledServings.
            Register(new AchievementDefinition(
                "iconic_every_realm", "Taste of Every Realm", AchievementCategory.Iconic,
                AchievementRuleKind.EveryMainRealmServings,
                "Digest at least {servings} prepared servings in each of the 8 main biomes.",
                10, MainRealms.Length,
                new[]
                {
                    new AchievementReward(CharacterStatType.FireResistance, 0.03f),
                    new AchievementReward(CharacterStatType.StaggerProtectionReduction, 0.03f),
                    new AchievementReward(CharacterStatType.RuneReload, 0.02f)
                },
                FoodBiomeTier.Meadows,
                FoodCategoryFlags.None,
                null,
                true));
        }
    }
}
