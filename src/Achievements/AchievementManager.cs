using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
using VikingLib.Stats;
using VikingNutrition.Config;
using VikingNutrition.Core;
using VikingNutrition.Data;

namespace VikingNutrition.Achievements
{
    /// <summary>
    /// Evaluates the catalog's achievements from the player's digested counts, keeps what each
    /// player has unlocked and applies the unlocked rewards under NutritionManager.AchievementsOwnerKey.
    /// </summary>
    public static class AchievementManager
    {
        /// <summary>
        /// Unlocks are permanent for as long as the Player object lives; they are rebuilt from the
        /// saved digested counts when a player loads.
        /// </summary>
        private static readonly ConditionalWeakTable<Player, HashSet<string>> _unlocked = new ConditionalWeakTable<Player, HashSet<string>>();
        private static readonly List<StatModifier> _modsScratch = new List<StatModifier>(32);

        public static void Initialize()
        {
            AchievementCatalog.EnsureInitialized();
            // Unhooked first, so a second Initialize does not evaluate twice.
            Shutdown();
            NutritionManager.OnMealDigested += HandleMealDigested;
            NutritionManager.OnNutritionStateChanged += HandleNutritionStateChanged;
        }

        public static void Shutdown()
        {
            NutritionManager.OnMealDigested -= HandleMealDigested;
            NutritionManager.OnNutritionStateChanged -= HandleNutritionStateChanged;
        }

        private static void HandleMealDigested(Player player, string prefabName, FoodProfile profile) => EvaluatePlayer(player, force: false);

        /// <summary>
        /// State changes also come from loading, where restored unlocks must not toast again.
        /// </summary>
        private static void HandleNutritionStateChanged(Player player) => EvaluatePlayer(player, force: true);

        /// <summary>
        /// Unlocks every achievement whose targets are met and re-applies the rewards of all unlocked
        /// ones. A forced evaluation restores state silently; otherwise each new unlock shows a
        /// message when ShowUnlockToasts is on.
        /// </summary>
        public static void EvaluatePlayer(Player player, bool force)
        {
            if (player == null)
                return;

            if (!ModConfig.Enabled.Value || !ModConfig.EnableAchievements.Value)
            {
                ClearModifiers(player);
                return;
            }

            var unlocked = _unlocked.GetOrCreateValue(player);
            var counts = NutritionManager.GetDigestedCounts(player);
            foreach (var def in AchievementCatalog.All)
            {
                if (unlocked.Contains(def.Id) || !ComputeProgress(def, counts).IsMet)
                    continue;

                unlocked.Add(def.Id);
                Plugin.Log.LogInfo($"[VikingNutrition] Achievement unlocked: {def.Title}.");
                if (!force && ModConfig.ShowUnlockToasts.Value)
                    player.Message(MessageHud.MessageType.TopLeft, $"Achievement unlocked: {def.Title} ({def.FormatRewardsSummary(ModConfig.AchievementRewardScale.Value)})");
            }

            _modsScratch.Clear();
            float rewardScale = ModConfig.AchievementRewardScale.Value;
            foreach (var def in AchievementCatalog.All)
            {
                if (!unlocked.Contains(def.Id))
                    continue;

                foreach (var reward in def.Rewards)
                {
                    var mod = NutritionStatHelper.CreateModifier(reward.Stat, reward.Value * rewardScale, def.Title, NutritionManager.AchievementsOwnerKey);
                    if (mod != null)
                        _modsScratch.Add(mod);
                }
            }

            CharacterStatManager.ReplaceModifiersByOwner(player, NutritionManager.AchievementsOwnerKey, _modsScratch);
            NutritionManager.RefreshPlayerVitals(player);
        }

        /// <summary>
        /// Removes the reward modifiers; the unlocks themselves are kept.
        /// </summary>
        public static void ClearModifiers(Player player)
        {
            if (player == null)
                return;

            CharacterStatManager.RemoveModifiersByOwner(player, NutritionManager.AchievementsOwnerKey);
            NutritionManager.RefreshPlayerVitals(player);
        }

        public static int GetUnlockedCount(Player player)
        {
            return player != null && _unlocked.TryGetValue(player, out var unlocked) ? unlocked.Count : 0;
        }

        public static IReadOnlyList<AchievementProgress> GetAllProgress(Player player)
        {
            var counts = NutritionManager.GetDigestedCounts(player);
            HashSet<string> unlocked = null;
            if (player != null)
                _unlocked.TryGetValue(player, out unlocked);

            var result = new List<AchievementProgress>(AchievementCatalog.Count);
            foreach (var def in AchievementCatalog.All)
            {
                bool isUnlocked = unlocked != null && unlocked.Contains(def.Id);
                result.Add(ComputeProgress(def, counts).ToProgress(def, isUnlocked, AchievementCatalog.BuildHintText(def, counts, isUnlocked)));
            }
            return result;
        }

        /// <summary>
        /// Adds the scaled rewards of unlocked achievements: resistances multiply their damage-taken
        /// factor into resistMultipliers, every other stat sums into additive. Nothing is added while
        /// achievements are off.
        /// </summary>
        public static void CollectActiveBonuses(Player player, Dictionary<CharacterStatType, float> additive, Dictionary<CharacterStatType, float> resistMultipliers)
        {
            if (player == null || !ModConfig.Enabled.Value || !ModConfig.EnableAchievements.Value)
                return;
            if (!_unlocked.TryGetValue(player, out var unlocked))
                return;

            float rewardScale = ModConfig.AchievementRewardScale.Value;
            foreach (var def in AchievementCatalog.All)
            {
                if (!unlocked.Contains(def.Id))
                    continue;

                foreach (var reward in def.Rewards)
                {
                    float value = reward.Value * rewardScale;
                    if (NutritionStatHelper.IsResistanceStat(reward.Stat))
                    {
                        float current = resistMultipliers.TryGetValue(reward.Stat, out var m) ? m : 1f;
                        resistMultipliers[reward.Stat] = current * Mathf.Clamp(1f - value, 0.2f, 1f);
                    }
                    else
                    {
                        additive.TryGetValue(reward.Stat, out var sum);
                        additive[reward.Stat] = sum + value;
                    }
                }
            }
        }

        /// <summary>
        /// Counts the player's progress toward one achievement. The every-realm rule counts realms
        /// with enough servings; the others count servings and distinct dishes that MatchesFood accepts.
        /// </summary>
        private static Counted ComputeProgress(AchievementDefinition def, IReadOnlyDictionary<string, int> counts)
        {
            int neededServings = def.GetScaledServings();
            if (def.RuleKind == AchievementRuleKind.EveryMainRealmServings)
            {
                int realms = 0;
                foreach (var realm in AchievementCatalog.MainRealms)
                {
                    if (AchievementCatalog.CountBiomeServings(realm, counts, excludeTrivialRaw: true) >= neededServings)
                        realms++;
                }
                return new Counted(realms, def.Unique, "realms", 0, 0, null);
            }

            int servings = 0;
            int unique = 0;
            foreach (var kvp in counts)
            {
                if (kvp.Value <= 0 || !FoodCatalog.TryGetProfile(kvp.Key, out var profile) || !AchievementCatalog.MatchesFood(def, profile))
                    continue;
                servings += kvp.Value;
                unique++;
            }

            if (neededServings > 0)
                return new Counted(servings, neededServings, "servings", unique, def.Unique, "dishes");
            return new Counted(unique, def.Unique, "dishes", 0, 0, null);
        }

        private readonly struct Counted
        {
            private readonly int _primary, _primaryTarget, _secondary, _secondaryTarget;
            private readonly string _primaryUnit, _secondaryUnit;

            public Counted(int primary, int primaryTarget, string primaryUnit, int secondary, int secondaryTarget, string secondaryUnit)
            {
                _primary = primary;
                _primaryTarget = primaryTarget;
                _primaryUnit = primaryUnit;
                _secondary = secondary;
                _secondaryTarget = secondaryTarget;
                _secondaryUnit = secondaryUnit;
            }

            public bool IsMet => _primary >= _primaryTarget && _secondary >= _secondaryTarget;

            public AchievementProgress ToProgress(AchievementDefinition def, bool isUnlocked, string hint) =>
                new AchievementProgress(def, isUnlocked, hint, _primary, _primaryTarget, _primaryUnit, _secondary, _secondaryTarget, _secondaryUnit);
        }
    }
}
