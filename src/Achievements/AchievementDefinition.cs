/*
 * Describes each achievement as fixed data and turns a player's counts into state the hub can
 * show. An AchievementDefinition holds the rule kind, the targets, the match filters and the
 * unscaled rewards. On request it scales its servings target by AchievementRequirementScale and
 * fills in its description template and reward summary. AchievementProgress is an immutable
 * snapshot that AchievementManager builds from current counts, targets and units, with an optional
 * second requirement.
 */
using System.Collections.Generic;
using UnityEngine;
using VikingLib.Stats;
using VikingNutrition.Config;
using VikingNutrition.Core;
using VikingNutrition.Data;

namespace VikingNutrition.Achievements
{
    public enum AchievementCategory
    {
        Biomes,
        CulinarySets,
        Milestones,
        Iconic
    }

    /// <summary>
    /// How an achievement counts progress; AchievementCatalog.MatchesFood decides which dishes count.
    /// </summary>
    public enum AchievementRuleKind
    {
        BiomeTable,
        CategoryServings,
        CategoryUniqueAndServings,
        LifetimeUnique,
        LifetimeCookedServings,
        SpecificPrefabServings,
        /// <summary>
        /// This rule counts realms, not dishes. AchievementManager counts each main realm whose
        /// servings, with trivial raw food left out, reach the scaled servings target, and compares
        /// that count with Unique.
        /// </summary>
        EveryMainRealmServings
    }

    /// <summary>
    /// One permanent stat bonus granted by an unlocked achievement, before AchievementRewardScale.
    /// </summary>
    public sealed class AchievementReward
    {
        public CharacterStatType Stat { get; }
        /// <summary>
        /// The value is unscaled; callers multiply it by AchievementRewardScale when they apply or
        /// describe it.
        /// </summary>
        public float Value { get; }

        public AchievementReward(CharacterStatType stat, float value)
        {
            Stat = stat;
            Value = value;
        }
    }

    public sealed class AchievementDefinition
    {
        public string Id { get; }
        public string Title { get; }
        public AchievementCategory Category { get; }
        public AchievementRuleKind RuleKind { get; }
        public string DescriptionTemplate { get; }
        /// <summary>Servings needed before scaling; feeds {servings}. 0 means no servings target.</summary>
        public int Servings { get; }
        /// <summary>Unique dishes needed; feeds {unique}. 0 means no unique target.</summary>
        public int Unique { get; }
        public IReadOnlyList<AchievementReward> Rewards { get; }
        public FoodBiomeTier TargetBiome { get; }
        public FoodCategoryFlags TargetCategory { get; }
        public string TargetPrefab { get; }
        public bool ExcludeTrivialRaw { get; }

        public AchievementDefinition(
            string id,
            string title,
            AchievementCategory category,
            AchievementRuleKind ruleKind,
            string descriptionTemplate,
            int servings,
            int unique,
            AchievementReward[] rewards,
            FoodBiomeTier targetBiome,
            FoodCategoryFlags targetCategory,
            string targetPrefab,
            bool excludeTrivialRaw)
        {
            Id = id;
            Title = title;
            Category = category;
            RuleKind = ruleKind;
            DescriptionTemplate = descriptionTemplate;
            Servings = servings;
            Unique = unique;
            // A null reward list becomes empty, so loops over Rewards need no null check and the
            // reward summary is an empty string.
            Rewards = rewards ?? new AchievementReward[0];
            TargetBiome = targetBiome;
            TargetCategory = targetCategory;
            TargetPrefab = targetPrefab;
            ExcludeTrivialRaw = excludeTrivialRaw;
        }

        /// <summary>
        /// Servings scaled by AchievementRequirementScale, at least 1 when there is a servings target.
        /// </summary>
        public int GetScaledServings()
        {
            // With no servings target this returns 0, so it is not raised to the minimum of 1
            // below.
            if (Servings <= 0)
                return 0;

            // Until the setting is bound, the scale is 1. Mathf.RoundToInt rounds halves to even,
            // so 25 servings at scale 0.5 give 12. One serving at scale 0.1 rounds to 0 and is
            // raised to 1.
            float scale = ModConfig.AchievementRequirementScale != null ? ModConfig.AchievementRequirementScale.Value : 1f;
            return Mathf.Max(1, Mathf.RoundToInt(Servings * scale));
        }

        public string FormatDescription()
        {
            // Only {servings} is scaled; {unique} shows the raw Unique. Placeholders missing from
            // the template are simply not replaced.
            return DescriptionTemplate
                .Replace("{servings}", GetScaledServings().ToString())
                .Replace("{unique}", Unique.ToString());
        }

        public string FormatRewardsSummary(float rewardScale)
        {
            var parts = new List<string>(Rewards.Count);
            for (int i = 0; i < Rewards.Count; i++)
                parts.Add(NutritionStatHelper.FormatStatBonus(Rewards[i].Stat, Rewards[i].Value * rewardScale));
            return string.Join(", ", parts);
        }
    }

    /// <summary>
    /// One achievement's state for a player, as the hub tab reads it.
    /// </summary>
    public sealed class AchievementProgress
    {
        public AchievementDefinition Definition { get; }
        public bool IsUnlocked { get; }
        public string HintText { get; }
        public int PrimaryCurrent { get; }
        public int PrimaryTarget { get; }
        public string PrimaryUnit { get; }
        public int SecondaryCurrent { get; }
        public int SecondaryTarget { get; }
        public string SecondaryUnit { get; }

        /// <summary>
        /// ComputeProgress passes a secondary target of 0 for realm rules and unique-only rules,
        /// and for servings rules whose Unique is 0.
        /// </summary>
        public bool HasSecondaryRequirement => SecondaryTarget > 0;

        /// <summary>
        /// The current count is capped at the target, so 30 servings against 25 reads "25 / 25
        /// servings". The second requirement is left out of this text.
        /// </summary>
        public string ProgressSummary => $"{Mathf.Min(PrimaryCurrent, PrimaryTarget)} / {PrimaryTarget} {PrimaryUnit}";

        public AchievementProgress(AchievementDefinition definition, bool isUnlocked, string hintText,
            int primaryCurrent, int primaryTarget, string primaryUnit,
            int secondaryCurrent, int secondaryTarget, string secondaryUnit)
        {
            Definition = definition;
            IsUnlocked = isUnlocked;
            HintText = hintText;
            PrimaryCurrent = primaryCurrent;
            PrimaryTarget = primaryTarget;
            PrimaryUnit = primaryUnit;
            SecondaryCurrent = secondaryCurrent;
            SecondaryTarget = secondaryTarget;
            SecondaryUnit = secondaryUnit;
        }
    }
}
