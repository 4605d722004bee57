/*
 * Defines the fixed set of food achievements and answers questions about them: which dishes count
 * toward each one, and what progress hint to show the player. The first call to Count, All or
 * TryGetById runs EnsureInitialized, which fills a list and a case-insensitive id index through
 * Register, in the order PopulateAchievements declares the achievements. MatchesFood decides dish
 * eligibility from each definition's rule kind. BuildHintText combines MatchesFood, the food
 * catalog and the player's digested-serving counts into one line of text. CountBiomeServings
 * supplies the per-realm totals that the every-realm hint needs.
 */
using System;
using System.Collections.Generic;
using VikingNutrition.Core;
using VikingNutrition.Data;
using VikingLib.Stats;

namespace VikingNutrition.Achievements
{
    /// <summary>
    /// All built-in Viking Nutrition achievements. Built on demand the first time they are accessed.
    /// </summary>
    public static class AchievementCatalog
    {
        /// <summary>
        /// The eight realms that the every-realm achievement requires. Ocean has its own biome
        /// achievement but is deliberately not listed, so IsMainRealm returns false for Ocean
        /// dishes. Its length also supplies the unique count of iconic_every_realm.
        /// </summary>
        public static readonly FoodBiomeTier[] MainRealms =
        {
            FoodBiomeTier.Meadows, FoodBiomeTier.BlackForest, FoodBiomeTier.Swamp, FoodBiomeTier.Mountain,
            FoodBiomeTier.Plains, FoodBiomeTier.Mistlands, FoodBiomeTier.Ashlands, FoodBiomeTier.DeepNorth
        };

        /// <summary>
        /// Holds definitions in registration order, which is also the order All exposes. The
        /// capacity of 32 equals the number of Register calls in PopulateAchievements: 9 biome, 14
        /// culinary set, 6 milestone and 3 iconic.
        /// </summary>
        private static readonly List<AchievementDefinition> _all = new List<AchievementDefinition>(32);
        /// <summary>
        /// Case-insensitive lookup, so "BIOME_MEADOWS" and "biome_meadows" resolve to the same
        /// definition. Register overwrites entries by id, so a repeated id keeps only the last
        /// definition here while _all holds both.
        /// </summary>
        private static readonly Dictionary<string, AchievementDefinition> _byId = new Dictionary<string, AchievementDefinition>(StringComparer.OrdinalIgnoreCase);
        private static bool _initialized;

        /// <summary>
        /// Forces initialization so that reading Count before any other member still reports 32
        /// rather than 0.
        /// </summary>
        public static int Count { get { EnsureInitialized(); return _all.Count; } }

        public static IReadOnlyList<AchievementDefinition> All
        {
            // Returns the backing list itself rather than a copy. Callers see registration order.
            get { EnsureInitialized(); return _all; }
        }

        /// <summary>Build built-in achievements. Safe to call multiple times.</summary>
        public static void EnsureInitialized()
        {
            // After the first successful pass this guard makes every later call a no-op, so the
            // lists are filled once.
            if (_initialized)
                return;

            // The flag is set before the lists are populated. The clears below guarantee the
            // catalog starts empty before PopulateAchievements adds the 32 definitions.
            _initialized = true;
            _all.Clear();
            _byId.Clear();

            PopulateAchievements();
        }

        public static bool TryGetById(string id, out AchievementDefinition definition)
        {
            // The id comparison uses the dictionary's OrdinalIgnoreCase comparer. A null id makes
            // Dictionary.TryGetValue throw ArgumentNullException instead of returning false.
            EnsureInitialized();
            return _byId.TryGetValue(id, out definition);
        }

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
                    // Category values without a case fall back to the enum member's own name, so
                    // new categories still show something readable.
                    return category.ToString();
            }
        }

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
                    // Unlisted categories get the generic "FEAT" tag rather than their enum name,
                    // unlike GetCategoryDisplayName.
                    return "FEAT";
            }
        }

        /// <summary>
        /// Answers whether a single dish is eligible for an achievement. It does not say whether
        /// progress is complete. BuildHintText uses it to pick dishes to suggest.
        /// </summary>
        public static bool MatchesFood(AchievementDefinition def, FoodProfile profile)
        {
            if (profile == null)
                return false;

            // The trivial-raw filter is applied before any rule kind. This makes every rule kind,
            // even the catch-all lifetime ones, reject trivial raw food when the definition asks
            // for it.
            if (def.ExcludeTrivialRaw && profile.IsTrivialRaw)
                return false;

            switch (def.RuleKind)
            {
                case AchievementRuleKind.BiomeTable:
                    // TargetBiome is read only here and for no other rule kind. The Meadows value
                    // passed to non-biome achievements in PopulateAchievements therefore has no
                    // effect on matching.
                    return profile.Biome == def.TargetBiome;
                case AchievementRuleKind.CategoryServings:
                    // A bitwise overlap test: any shared flag is enough. For example, a dish
                    // flagged Meat | Feast matches both the meat sets and the feast sets.
                    return (profile.Categories & def.TargetCategory) != 0;
                case AchievementRuleKind.CategoryUniqueAndServings:
                    return (profile.Categories & def.TargetCategory) != 0;
                case AchievementRuleKind.LifetimeUnique:
                    // Every non-excluded dish counts toward the lifetime rules, so the hint for
                    // LifetimeUnique suggests any untried dish in catalog order.
                    return true;
                case AchievementRuleKind.LifetimeCookedServings:
                    return true;
                case AchievementRuleKind.SpecificPrefabServings:
                    // An empty or null TargetPrefab never matches. Otherwise the prefab name must
                    // equal it ignoring case.
                    return !string.IsNullOrEmpty(def.TargetPrefab)
                        && String.Equals(profile.PrefabName, def.TargetPrefab, StringComparison.OrdinalIgnoreCase);
                case AchievementRuleKind.EveryMainRealmServings:
                    // Matches by realm membership, not by TargetBiome. Ocean dishes are excluded
                    // even though they have their own biome achievement.
                    return IsMainRealm(profile.Biome);
                default:
                    return false;
            }
        }

        /// <summary>
        /// Linear scan over the eight-entry MainRealms array. Equality is by enum value.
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
        /// Builds the one-line progress hint shown for an achievement. Unlocked achievements get a
        /// fixed completion line. The every-realm, single-dish and lifetime-cooked rules get
        /// dedicated texts. All other rules fall through to a catalog scan that names untried or
        /// already digested qualifying dishes. digestedCounts maps prefab names to digested serving
        /// counts.
        /// </summary>
        public static string BuildHintText(
            AchievementDefinition def,
            IReadOnlyDictionary<string, int> digestedCounts,
            bool isUnlocked)
        {
            if (isUnlocked)
                return "Completed — permanent bonus active";

            if (def.RuleKind == AchievementRuleKind.EveryMainRealmServings)
            {
                // The requirement comes from GetScaledServings rather than the raw number given at
                // registration, so the per-realm target shown in the hint follows whatever scaling
                // that method applies.
                int needed = def.GetScaledServings();
                var missing = new List<string>(8);
                for (int r = 0; r < MainRealms.Length; r++)
                {
                    FoodBiomeTier realm = MainRealms[r];
                    // Trivial raw food is always excluded here, independent of the definition's
                    // own ExcludeTrivialRaw flag.
                    int got = CountBiomeServings(realm, digestedCounts, excludeTrivialRaw: true);
                    // Only realms below the target are listed. With a target of 10 and 7 Swamp
                    // servings, this adds the Swamp display name followed by "(7/10)".
                    if (got < needed)
                        missing.Add(string.Format("{0} ({1}/{2})", NutritionStatHelper.GetBiomeDisplayName(realm), got, needed));
                }

                // The literal "8" agrees with the current length of MainRealms.
                if (missing.Count == 0)
                    return "All 8 realms nourished";

                // At most four realms are named. With six realms short, the text ends in " (+2
                // more)".
                return "Remaining: " + JoinLimited(missing, 4);
            }

            if (def.RuleKind == AchievementRuleKind.SpecificPrefabServings && !string.IsNullOrEmpty(def.TargetPrefab))
            {
                // The prefab id is turned into a localized dish name for display. The 50%
                // digestion note is fixed text and is not computed here.
                string name = NutritionManager.GetLocalizedFoodName(def.TargetPrefab);
                return "Dish: " + name + " (requires 50% digestion per serving)";
            }

            if (def.RuleKind == AchievementRuleKind.LifetimeCookedServings)
                return "Any cooked meal, soup, bread, jerky, or feast counts after 50% digestion";

            // Up to five untried dishes are collected but only four are shown. A fifth entry makes
            // JoinLimited append " (+1 more)", which signals that more remain without counting
            // them all.
            var candidates = new List<string>(6);
            var nearMatches = new List<string>(6);

            foreach (var kvp in FoodCatalog.GetAllProfiles())
            {
                FoodProfile profile = kvp.Value;
                if (!MatchesFood(def, profile))
                    continue;

                // A prefab absent from digestedCounts leaves count at 0, so it is treated the same
                // as an explicit zero entry: the dish is untried.
                digestedCounts.TryGetValue(profile.PrefabName, out int count);
                if (count <= 0)
                {
                    if (candidates.Count < 5)
                        candidates.Add(NutritionManager.GetLocalizedFoodName(profile.PrefabName));
                }
                else if (nearMatches.Count < 4)
                {
                    nearMatches.Add(NutritionManager.GetLocalizedFoodName(profile.PrefabName));
                }

                // Stops scanning once both lists are full, so large catalogs are not walked to the
                // end once the hint text is settled.
                if (candidates.Count >= 5 && nearMatches.Count >= 4)
                    break;
            }

            // Untried dishes take priority over already digested ones. The order of names follows
            // the enumeration order of FoodCatalog.GetAllProfiles.
            if (candidates.Count > 0)
                return "Try next: " + JoinLimited(candidates, 4);
            if (nearMatches.Count > 0)
                return "Qualifying: " + JoinLimited(nearMatches, 4);

            // Reached when no catalog dish matches the rule at all. An example is a category that
            // no profile carries.
            return "Digest qualifying dishes past 50% to advance";
        }

        /// <summary>
        /// Sums digested servings of every known dish in one biome. Entries with a count of zero or
        /// less, prefab names missing from FoodCatalog, and optionally trivial raw dishes are
        /// skipped. For example, {A: Swamp 3, B: Swamp 2, C: Plains 5, D: unknown 4} gives 5 for
        /// Swamp. An empty dictionary gives 0.
        /// </summary>
        internal static int CountBiomeServings(
            FoodBiomeTier biome,
            IReadOnlyDictionary<string, int> digestedCounts,
            bool excludeTrivialRaw)
        {
            int total = 0;
            foreach (var kvp in digestedCounts)
            {
                if (kvp.Value <= 0)
                    continue;

                if (!FoodCatalog.TryGetProfile(kvp.Key, out FoodProfile profile))
                    continue;

                if (excludeTrivialRaw && profile.IsTrivialRaw)
                    continue;

                if (profile.Biome == biome)
                    total += kvp.Value;
            }
            return total;
        }

        /// <summary>
        /// Joins names with ", ". Beyond maxShown it shows only the first maxShown names plus a
        /// count of the rest. For example, six items with maxShown 4 give "a, b, c, d (+2 more)".
        /// </summary>
        private static string JoinLimited(List<string> items, int maxShown)
        {
            if (items.Count <= maxShown)
                return string.Join(", ", items);

            int extra = items.Count - maxShown;
            return string.Join(", ", items.GetRange(0, maxShown)) + string.Format(" (+{0} more)", extra);
        }

        /// <summary>
        /// Appends to the ordered list and indexes by id. This order decides the order of All.
        /// </summary>
        private static void Register(AchievementDefinition def)
        {
            _all.Add(def);
            _byId[def.Id] = def;
        }

        /// <summary>
        /// The constructor arguments are: id, display name, category, rule kind, a description
        /// template with {unique} and {servings} placeholders, two counts, rewards, target biome,
        /// target category flags, target prefab and a final flag. Judging by pairs such as
        /// mile_total_250 (250, 0) and mile_unique_15 (0, 15), the first count feeds {servings} and
        /// the second feeds {unique}.
        /// </summary>
        private static void PopulateAchievements()
        {
            // Nine biome achievements follow, one per main realm plus Ocean. Each uses BiomeTable
            // with no category flag and no prefab, and only TargetBiome sets them apart in
            // matching.
            Register(new AchievementDefinition(
                "biome_meadows",
                "Meadows Forager",
                AchievementCategory.Biomes,
                AchievementRuleKind.BiomeTable,
                "Digest {unique} unique prepared Meadows dishes and {servings} Meadows servings.",
                30, 4,
                new[]
                {
                    new AchievementReward(CharacterStatType.FallDamageModifier, 3f),
                    new AchievementReward(CharacterStatType.MaxHealth, 3f),
                    new AchievementReward(CharacterStatType.MovementSpeedModifier, 0.02f)
                },
                FoodBiomeTier.Meadows, FoodCategoryFlags.None, null, true));

            Register(new AchievementDefinition(
                "biome_blackforest",
                "Black Forest Cook",
                AchievementCategory.Biomes,
                AchievementRuleKind.BiomeTable,
                "Digest {unique} unique prepared Black Forest dishes and {servings} Black Forest servings.",
                40, 5,
                new[]
                {
                    new AchievementReward(CharacterStatType.FallDamageModifier, 3f),
                    new AchievementReward(CharacterStatType.MaxHealth, 3f),
                    new AchievementReward(CharacterStatType.MaxStamina, 0.02f)
                },
                FoodBiomeTier.BlackForest, FoodCategoryFlags.None, null, true));

            // Ocean uses the same BiomeTable rule as the other biomes, but it is not in
            // MainRealms, so its servings never help the every-realm achievement.
            Register(new AchievementDefinition(
                "biome_ocean",
                "Salt & Serpent",
                AchievementCategory.Biomes,
                AchievementRuleKind.BiomeTable,
                "Digest all {unique} Ocean dishes and {servings} Ocean servings.",
                20, 3,
                new[]
                {
                    new AchievementReward(CharacterStatType.FallDamageModifier, 3f),
                    new AchievementReward(CharacterStatType.MaxHealth, 3f),
                    new AchievementReward(CharacterStatType.SwimSkillModifier, 0.03f)
                },
                FoodBiomeTier.Ocean, FoodCategoryFlags.None, null, true));

            Register(new AchievementDefinition(
                "biome_swamp",
                "Swamp Gourmand",
                AchievementCategory.Biomes,
                AchievementRuleKind.BiomeTable,
                "Digest {unique} unique Swamp dishes and {servings} Swamp servings.",
                45, 5,
                new[]
                {
                    new AchievementReward(CharacterStatType.FallDamageModifier, 4f),
                    new AchievementReward(CharacterStatType.MaxHealth, 3f),
                    new AchievementReward(CharacterStatType.ClubSkillModifier, 0.04f)
                },
                FoodBiomeTier.Swamp, FoodCategoryFlags.None, null, true));

            Register(new AchievementDefinition(
                "biome_mountain",
                "Mountain Climber",
                AchievementCategory.Biomes,
                AchievementRuleKind.BiomeTable,
                "Digest {unique} unique prepared Mountain dishes and {servings} Mountain servings.",
                45, 4,
                new[]
                {
                    new AchievementReward(CharacterStatType.FallDamageModifier, 4f),
                    new AchievementReward(CharacterStatType.MaxHealth, 4f),
                    new AchievementReward(CharacterStatType.BowSkillModifier, 0.02f)
                },
                FoodBiomeTier.Mountain, FoodCategoryFlags.None, null, true));

            Register(new AchievementDefinition(
                "biome_plains",
                "Plains Hearth",
                AchievementCategory.Biomes,
                AchievementRuleKind.BiomeTable,
                "Digest {unique} unique prepared Plains dishes and {servings} Plains servings.",
                50, 5,
                new[]
                {
                    new AchievementReward(CharacterStatType.FallDamageModifier, 4f),
                    new AchievementReward(CharacterStatType.MaxHealth, 4f),
                    new AchievementReward(CharacterStatType.Jump, 1.5f)
                },
                FoodBiomeTier.Plains, FoodCategoryFlags.None, null, true));

            Register(new AchievementDefinition(
                "biome_mistlands",
                "Mistlands Alchemist",
                AchievementCategory.Biomes,
                AchievementRuleKind.BiomeTable,
                "Digest {unique} unique prepared Mistlands dishes and {servings} Mistlands servings.",
                50, 6,
                new[]
                {
                    new AchievementReward(CharacterStatType.MaxHealth, 4f),
                    new AchievementReward(CharacterStatType.MaxEitr, 3f),
                    new AchievementReward(CharacterStatType.UnarmedSkillModifier, 0.02f)
                },
                FoodBiomeTier.Mistlands, FoodCategoryFlags.None, null, true));

            Register(new AchievementDefinition(
                "biome_ashlands",
                "Ashlands Scorcher",
                AchievementCategory.Biomes,
                AchievementRuleKind.BiomeTable,
                "Digest {unique} unique prepared Ashlands dishes and {servings} Ashlands servings.",
                60, 6,
                new[]
                {
                    new AchievementReward(CharacterStatType.FallDamageModifier, 5f),
                    new AchievementReward(CharacterStatType.MaxEitr, 2f),
                    new AchievementReward(CharacterStatType.PickaxeSkillModifier, 0.03f)
                },
                FoodBiomeTier.Ashlands, FoodCategoryFlags.None, null, true));

            Register(new AchievementDefinition(
                "biome_deepnorth",
                "Deep North Survivor",
                AchievementCategory.Biomes,
                AchievementRuleKind.BiomeTable,
                "Digest {unique} unique prepared Deep North dishes and {servings} Deep North servings.",
                50, 5,
                new[]
                {
                    new AchievementReward(CharacterStatType.FallDamageModifier, 5f),
                    new AchievementReward(CharacterStatType.MaxHealth, 5f),
                    new AchievementReward(CharacterStatType.ItemCapacityMultiplier, 0.02f)
                },
                FoodBiomeTier.DeepNorth, FoodCategoryFlags.None, null, true));

            Register(new AchievementDefinition(
                "set_meat_1",
                "Hearty Butcher I",
                AchievementCategory.CulinarySets,
                AchievementRuleKind.CategoryServings,
                "Digest {servings} prepared meat servings across any biome.",
                60, 0,
                new[]
                {
                    new AchievementReward(CharacterStatType.HealthRegenMultiplier, 0.02f)
                },
                FoodBiomeTier.Meadows, FoodCategoryFlags.Meat, null, true));

            Register(new AchievementDefinition(
                "set_meat_2",
                "Hearty Butcher II",
                AchievementCategory.CulinarySets,
                AchievementRuleKind.CategoryServings,
                "Digest {servings} prepared meat servings across any biome.",
                180, 0,
                new[]
                {
                    new AchievementReward(CharacterStatType.HealthRegenMultiplier, 0.03f),
                    new AchievementReward(CharacterStatType.Jump, 1.5f)
                },
                FoodBiomeTier.Meadows, FoodCategoryFlags.Meat, null, true));

            // SoupStew is matched through the bitwise overlap test, so a dish carrying SoupStew
            // together with other flags still counts.
            Register(new AchievementDefinition(
                "set_soup_1",
                "Kettle & Broth I",
                AchievementCategory.CulinarySets,
                AchievementRuleKind.CategoryServings,
                "Digest {servings} soup, stew, or porridge servings across any biome.",
                50, 0,
                new[]
                {
                    new AchievementReward(CharacterStatType.StaminaRegenMultiplier, 0.10f)
                },
                FoodBiomeTier.Meadows, FoodCategoryFlags.SoupStew, null, true));

            Register(new AchievementDefinition(
                "set_soup_2",
                "Kettle & Broth II",
                AchievementCategory.CulinarySets,
                AchievementRuleKind.CategoryServings,
                "Digest {servings} soup, stew, or porridge servings across any biome.",
                150, 0,
                new[]
                {
                    new AchievementReward(CharacterStatType.StaminaRegenMultiplier, 0.15f),
                    new AchievementReward(CharacterStatType.CookingSkillModifier, 0.03f)
                },
                FoodBiomeTier.Meadows, FoodCategoryFlags.SoupStew, null, true));

            Register(new AchievementDefinition(
                "set_baked_1",
                "Master Baker I",
                AchievementCategory.CulinarySets,
                AchievementRuleKind.CategoryServings,
                "Digest {servings} baked bread, pie, wrap, or pastry servings.",
                45, 0,
                new[]
                {
                    new AchievementReward(CharacterStatType.MaxStamina, 0.02f)
                },
                FoodBiomeTier.Meadows, FoodCategoryFlags.Baked, null, true));

            Register(new AchievementDefinition(
                "set_baked_2",
                "Master Baker II",
                AchievementCategory.CulinarySets,
                AchievementRuleKind.CategoryServings,
                "Digest {servings} baked bread, pie, wrap, or pastry servings.",
                140, 0,
                new[]
                {
                    new AchievementReward(CharacterStatType.RunStaminaDrainModifier, 0.03f),
                    new AchievementReward(CharacterStatType.Stamina, 0.02f)
                },
                FoodBiomeTier.Meadows, FoodCategoryFlags.Baked, null, true));

            Register(new AchievementDefinition(
                "set_fish_1",
                "Angler's Table I",
                AchievementCategory.CulinarySets,
                AchievementRuleKind.CategoryServings,
                "Digest {servings} cooked fish or sea-serpent servings.",
                30, 0,
                new[]
                {
                    new AchievementReward(CharacterStatType.SwimSkillModifier, 0.03f)
                },
                FoodBiomeTier.Meadows, FoodCategoryFlags.Fish, null, true));

            Register(new AchievementDefinition(
                "set_fish_2",
                "Angler's Table II",
                AchievementCategory.CulinarySets,
                AchievementRuleKind.CategoryServings,
                "Digest {servings} cooked fish or sea-serpent servings.",
                90, 0,
                new[]
                {
                    new AchievementReward(CharacterStatType.SpearSkillModifier, 0.03f),
                    new AchievementReward(CharacterStatType.KnifeSkillModifier, 0.02f)
                },
                FoodBiomeTier.Meadows, FoodCategoryFlags.Fish, null, true));

            Register(new AchievementDefinition(
                "set_sweet_1",
                "Sweet Tooth I",
                AchievementCategory.CulinarySets,
                AchievementRuleKind.CategoryServings,
                "Digest {servings} prepared jam, sweet drink, or confection servings.",
                45, 0,
                new[]
                {
                    new AchievementReward(CharacterStatType.RaiseSkillModifier, 0.02f)
                },
                FoodBiomeTier.Meadows, FoodCategoryFlags.Sweet, null, true));

            Register(new AchievementDefinition(
                "set_sweet_2",
                "Sweet Tooth II",
                AchievementCategory.CulinarySets,
                AchievementRuleKind.CategoryServings,
                "Digest {servings} prepared jam, sweet drink, or confection servings.",
                130, 0,
                new[]
                {
                    new AchievementReward(CharacterStatType.RaiseSkillModifier, 0.03f),
                    new AchievementReward(CharacterStatType.BowSkillModifier, 0.02f)
                },
                FoodBiomeTier.Meadows, FoodCategoryFlags.Sweet, null, true));

            Register(new AchievementDefinition(
                "set_eitr_1",
                "Arcane Palate I",
                AchievementCategory.CulinarySets,
                AchievementRuleKind.CategoryServings,
                "Digest {servings} prepared Eitr-infused servings.",
                35, 0,
                new[]
                {
                    new AchievementReward(CharacterStatType.MaxEitr, 2f),
                    new AchievementReward(CharacterStatType.EitrRegenMultiplier, 0.02f)
                },
                FoodBiomeTier.Meadows, FoodCategoryFlags.Eitr, null, true));

            Register(new AchievementDefinition(
                "set_eitr_2",
                "Arcane Palate II",
                AchievementCategory.CulinarySets,
                AchievementRuleKind.CategoryServings,
                "Digest {servings} prepared Eitr-infused servings.",
                110, 0,
                new[]
                {
                    new AchievementReward(CharacterStatType.MaxEitr, 2f),
                    new AchievementReward(CharacterStatType.EitrRegenMultiplier, 0.03f),
                    new AchievementReward(CharacterStatType.UnarmedSkillModifier, 0.03f)
                },
                FoodBiomeTier.Meadows, FoodCategoryFlags.Eitr, null, true));

            // Feast sets use the same Feast flag that the Royal Banquet iconic achievement uses,
            // so one Feast serving is eligible for both.
            Register(new AchievementDefinition(
                "set_feast_1",
                "Banquet Host I",
                AchievementCategory.CulinarySets,
                AchievementRuleKind.CategoryServings,
                "Digest {servings} servings from placed Feasts.",
                20, 0,
                new[]
                {
                    new AchievementReward(CharacterStatType.MovementSpeedModifier, 0.02f),
                    new AchievementReward(CharacterStatType.CookingSkillModifier, 0.02f)
                },
                FoodBiomeTier.Meadows, FoodCategoryFlags.Feast, null, true));

            Register(new AchievementDefinition(
                "set_feast_2",
                "Banquet Host II",
                AchievementCategory.CulinarySets,
                AchievementRuleKind.CategoryServings,
                "Digest {servings} servings from placed Feasts.",
                60, 0,
                new[]
                {
                    new AchievementReward(CharacterStatType.RunStaminaDrainModifier, 0.03f),
                    new AchievementReward(CharacterStatType.Stamina, 0.02f)
                },
                FoodBiomeTier.Meadows, FoodCategoryFlags.Feast, null, true));

            // The four unique-dish milestones are the only definitions whose final flag is false,
            // and they set no serving target.
            Register(new AchievementDefinition(
                "mile_unique_15",
                "Curious Eater",
                AchievementCategory.Milestones,
                AchievementRuleKind.LifetimeUnique,
                "Properly digest {unique} unique dishes of any kind.",
                0, 15,
                new[]
                {
                    new AchievementReward(CharacterStatType.FallDamageModifier, 2f),
                    new AchievementReward(CharacterStatType.MaxHealth, 2f)
                },
                FoodBiomeTier.Meadows, FoodCategoryFlags.None, null, false));

            Register(new AchievementDefinition(
                "mile_unique_35",
                "Seasoned Traveler",
                AchievementCategory.Milestones,
                AchievementRuleKind.LifetimeUnique,
                "Properly digest {unique} unique dishes of any kind.",
                0, 35,
                new[]
                {
                    new AchievementReward(CharacterStatType.BowSkillModifier, 0.02f),
                    new AchievementReward(CharacterStatType.RaiseSkillModifier, 0.02f)
                },
                FoodBiomeTier.Meadows, FoodCategoryFlags.None, null, false));

            Register(new AchievementDefinition(
                "mile_unique_55",
                "Worldly Palate",
                AchievementCategory.Milestones,
                AchievementRuleKind.LifetimeUnique,
                "Properly digest {unique} unique dishes of any kind.",
                0, 55,
                new[]
                {
                    new AchievementReward(CharacterStatType.KnifeSkillModifier, 0.02f),
                    new AchievementReward(CharacterStatType.Stamina, 0.02f)
                },
                FoodBiomeTier.Meadows, FoodCategoryFlags.None, null, false));

            Register(new AchievementDefinition(
                "mile_unique_75",
                "Grand Gourmand",
                AchievementCategory.Milestones,
                AchievementRuleKind.LifetimeUnique,
                "Properly digest {unique} unique dishes across the Tenth World.",
                0, 75,
                new[]
                {
                    new AchievementReward(CharacterStatType.ItemCapacityMultiplier, 0.03f),
                    new AchievementReward(CharacterStatType.PickaxeSkillModifier, 0.02f)
                },
                FoodBiomeTier.Meadows, FoodCategoryFlags.None, null, false));

            // Both lifetime serving milestones use LifetimeCookedServings with a unique count of
            // 0, so only their serving totals of 250 and 600 set them apart.
            Register(new AchievementDefinition(
                "mile_total_250",
                "Iron Stomach I",
                AchievementCategory.Milestones,
                AchievementRuleKind.LifetimeCookedServings,
                "Digest {servings} total prepared (non-raw) servings.",
                250, 0,
                new[]
                {
                    new AchievementReward(CharacterStatType.FallDamageModifier, 3f),
                    new AchievementReward(CharacterStatType.MaxHealth, 3f),
                    new AchievementReward(CharacterStatType.ClubSkillModifier, 0.02f)
                },
                FoodBiomeTier.Meadows, FoodCategoryFlags.None, null, true));

            Register(new AchievementDefinition(
                "mile_total_600",
                "Iron Stomach II",
                AchievementCategory.Milestones,
                AchievementRuleKind.LifetimeCookedServings,
                "Digest {servings} total prepared (non-raw) servings.",
                600, 0,
                new[]
                {
                    new AchievementReward(CharacterStatType.SpearSkillModifier, 0.03f),
                    new AchievementReward(CharacterStatType.HealthRegenMultiplier, 0.02f),
                    new AchievementReward(CharacterStatType.MovementSpeedModifier, 0.02f)
                },
                FoodBiomeTier.Meadows, FoodCategoryFlags.None, null, true));

            // The only SpecificPrefabServings entry. Its prefab string must equal a catalog
            // PrefabName ignoring case, or MatchesFood never matches it. The hint then takes the
            // dedicated single-dish branch.
            Register(new AchievementDefinition(
                "iconic_leviathan",
                "Leviathan's Table",
                AchievementCategory.Iconic,
                AchievementRuleKind.SpecificPrefabServings,
                "Digest {servings} bowls of Serpent Stew.",
                10, 0,
                new[]
                {
                    new AchievementReward(CharacterStatType.SwimSkillModifier, 0.04f),
                    new AchievementReward(CharacterStatType.ItemCapacityMultiplier, 0.02f)
                },
                FoodBiomeTier.Meadows, FoodCategoryFlags.None, "SerpentStew", true));

            // Combines a unique requirement of 5 with a serving requirement of 25 over the Feast
            // category. For matching it behaves exactly like CategoryServings.
            Register(new AchievementDefinition(
                "iconic_royal_banquet",
                "Royal Banquet",
                AchievementCategory.Iconic,
                AchievementRuleKind.CategoryUniqueAndServings,
                "Digest {unique} unique Feasts and {servings} total Feast servings.",
                25, 5,
                new[]
                {
                    new AchievementReward(CharacterStatType.FallDamageModifier, 3f),
                    new AchievementReward(CharacterStatType.MaxHealth, 3f),
                    new AchievementReward(CharacterStatType.KnifeSkillModifier, 0.02f)
                },
                FoodBiomeTier.Meadows, FoodCategoryFlags.Feast, null, true));

            // The unique count is MainRealms.Length, currently 8. The static array is initialized
            // before any static method runs, so the value is available when this definition is
            // built. The serving target of 10 is per realm, as the every-realm hint compares each
            // realm's total against GetScaledServings.
            Register(new AchievementDefinition(
                "iconic_every_realm",
                "Taste of Every Realm",
                AchievementCategory.Iconic,
                AchievementRuleKind.EveryMainRealmServings,
                "Digest at least {servings} prepared servings in each of the 8 main biomes.",
                10, MainRealms.Length,
                new[]
                {
                    new AchievementReward(CharacterStatType.PickaxeSkillModifier, 0.03f),
                    new AchievementReward(CharacterStatType.ItemCapacityMultiplier, 0.03f),
                    new AchievementReward(CharacterStatType.MaxStamina, 0.02f)
                },
                FoodBiomeTier.Meadows, FoodCategoryFlags.None, null, true));
        }
    }
}
