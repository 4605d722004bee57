/*
 * Builds the Nutrition hub tab as a tree of layout nodes, rebuilt from the local player's live
 * data each time BuildView is called. BuildView reads the active meals, the echoes and the
 * unique-dish count from NutritionManager. It then stacks a sub-tab bar above one of two content
 * views: a ledger of meals, combined bonuses and echo tiles, or an achievements grid filtered by
 * the hub context's active category. The chosen sub-view lives in an instance field that is
 * changed only by the sub-tab bar callback, which also resets the category to "all". The bonus
 * card sums echo and achievement bonuses into two reused dictionaries, one additive and one
 * multiplicative, before formatting rows. GetPortalSummary gives the hub's front page a one-line
 * summary with three meal pips.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using VikingLib.Stats;
using VikingLib.UI.Hub;
using VikingLib.UI.Hub.Core;
using VikingLib.UI.Hub.Rendering;
using VikingNutrition.Achievements;
using VikingNutrition.Config;
using VikingNutrition.Core;
using VikingNutrition.Data;

namespace VikingNutrition.UI
{
    /// <summary>
    /// Holds per-instance state: the selected sub-view and two scratch dictionaries that every
    /// ledger build clears and refills, so their contents only reflect the most recent build.
    /// </summary>
    public sealed class NutritionHubTab : IStructuredHubTab
    {
        /// <summary>Stable tab id.</summary>
        public const string TabId = "nutrition";

        public string Id => TabId;

        public string DisplayName => "Nutrition";

        public int SortOrder => 30;

        private static Sprite _hubIcon;
        /// <summary>
        /// The sprite is cached in a static field shared by all instances; if the load returns
        /// null, the ?? check sees null again and the load is retried on the next access.
        /// </summary>
        public Sprite HubIcon => _hubIcon ?? (_hubIcon = VikingHubTheme.LoadEmbeddedSprite(typeof(NutritionHubTab).Assembly, "hub_nutrition.png"));

        private enum SubView { Ledger, Achievements }
        /// <summary>
        /// Starts on the ledger and, being an instance field, keeps the last selection between
        /// BuildView calls.
        /// </summary>
        private SubView _activeSubView = SubView.Ledger;
        /// <summary>
        /// Per-stat sums of additive bonuses, such as the max vitals and non-resistance signature
        /// stats, gathered during a ledger build.
        /// </summary>
        private readonly Dictionary<CharacterStatType, float> _combinedAdditive = new Dictionary<CharacterStatType, float>();
        /// <summary>
        /// Per-stat products of damage multipliers for resistance stats; 1 means no reduction, and
        /// the card shows 1 minus the product.
        /// </summary>
        private readonly Dictionary<CharacterStatType, float> _combinedResistMult = new Dictionary<CharacterStatType, float>();

        // ---------------- IStructuredHubTab Implementation ----------------

        public HubPortalSummary GetPortalSummary()
        {
            var player = Player.m_localPlayer;
            // Without a local player, the summary is a placeholder with no pips and no meal or
            // echo lookups.
            if (player == null)
            {
                return new HubPortalSummary("No active character", null, "Active meals, nourishment & culinary achievements.", null);
            }

            var activeMeals = NutritionManager.GetActiveMeals(player);
            var activeEchoes = NutritionManager.GetActiveEchoes(player);
            int uniqueDishes = NutritionManager.GetUniqueDigestedCount(player, false);

            // There are always exactly three pips, whatever the meal count; with two active meals,
            // pips 0 and 1 carry meal names and pip 2 reads "Slot 3".
            var pips = new List<HubPortalPip>(3);
            for (int i = 0; i < 3; i++)
            {
                bool filled = i < activeMeals.Count;
                string pipLabel = filled ? activeMeals[i].DisplayName : $"Slot {i + 1}";
                // Only filled pips get the "positive" tone; empty ones pass null.
                pips.Add(new HubPortalPip(pipLabel, filled, filled ? "positive" : null));
            }

            // The headline switches to the singular for exactly one dish, e.g. "2/3 Active Meals
            // •  1 Unique Dish"; the second line is null when there are no echoes.
            return new HubPortalSummary(
                $"{activeMeals.Count}/3 Active Meals  •  {uniqueDishes} {(uniqueDishes == 1 ? "Unique Dish" : "Unique Dishes")}",
                activeEchoes.Count > 0 ? $"{activeEchoes.Count} Nourishment" : null,
                "Active meals, nourishment & culinary achievements.",
                pips
            );
        }

        public HubView BuildView(HubViewContext ctx)
        {
            var view = new HubView { ViewTitle = "Nutrition", ShowBackToHub = true };
            // Player is not null-checked here: the unlocked count falls back to 0 when it is null,
            // but the NutritionManager calls below receive it as it is.
            var player = Player.m_localPlayer;

            int totalAchievements = AchievementCatalog.Count;
            int unlockedCount = player != null ? AchievementManager.GetUnlockedCount(player) : 0;
            var activeMeals = NutritionManager.GetActiveMeals(player);
            var activeEchoes = NutritionManager.GetActiveEchoes(player);
            int uniqueDishes = NutritionManager.GetUniqueDigestedCount(player, false);

            // Persistent primary sub-tab bar
            var subTabBar = new SubTabBarNode
            {
                Id = "NutritionSubTabs",
                SummaryText = player == null 
                    ? "No active character" 
                    : $"{activeMeals.Count}/3 Active  •  {activeEchoes.Count} Nourishment  •  {uniqueDishes} {(uniqueDishes == 1 ? "Unique Dish" : "Unique Dishes")}",
                OnTabSelected = tabId =>
                {
                    // Any tab id other than "achievements" (case-insensitive) maps to the ledger.
                    var desired = string.Equals(tabId, "achievements", StringComparison.OrdinalIgnoreCase)
                        ? SubView.Achievements
                        : SubView.Ledger;
                    // The state changes only on a real switch, and the category is reset to "all"
                    // so a filter chosen earlier does not carry into the next visit; the new
                    // content appears on the next BuildView call.
                    if (_activeSubView != desired)
                    {
                        _activeSubView = desired;
                        ctx.ActiveCategory = "all";
                    }
                }
            };

            // Each chip's selected flag mirrors the current sub-view; the achievements label shows
            // progress such as "Achievements (4/20)".
            subTabBar.Tabs.Add(new FilterChip("ledger", "Nourishment Ledger", _activeSubView == SubView.Ledger));
            subTabBar.Tabs.Add(new FilterChip("achievements", $"Achievements ({unlockedCount}/{totalAchievements})", _activeSubView == SubView.Achievements));

            // Sub-tab content views
            HubNode contentView;
            // Only the active sub-view is built, so the inactive one costs nothing per rebuild.
            if (_activeSubView == SubView.Ledger)
            {
                contentView = BuildLedgerView(player, activeMeals, activeEchoes);
            }
            else
            {
                contentView = BuildAchievementsView(player, ctx);
            }

            // Compose active structure
            view.Root = new SplitPaneNode
            {
                Id = "NutritionRoot",
                Horizontal = false,
                SplitRatio = 0.001f,
                First = subTabBar,
                Second = contentView
            };

            return view;
        }

        /// <summary>
        /// Empty because rendering goes through the node tree from BuildView.
        /// </summary>
        public void BuildContent(RectTransform container) { }
        public void OnShow() { }

        public void OnHide() { }

        public void OnRefresh() { }

        /// <summary>
        /// Returning false leaves back navigation unhandled by this tab.
        /// </summary>
        public bool HandleBack() => false;

        public void Dispose() { }

        // ---------------- Sub-View 1: Nourishment Ledger ----------------

        private HubNode BuildLedgerView(Player player, IReadOnlyList<ActiveMealSnapshot> activeMeals, IReadOnlyList<LongTermEchoEntry> activeEchoes)
        {
            // Cards are added in a fixed order: active meals, combined bonuses, then individual
            // echoes.
            var scroll = new ScrollColumnNode { Id = "LedgerScroll", ItemGap = 14f };

            // 1. Active Meals Card
            scroll.Children.Add(BuildActiveMealsCard(activeMeals));

            // 2. Nourishment Bonuses Card
            scroll.Children.Add(BuildNourishmentBonusesCard(player, activeEchoes));

            // 3. Active Nourishment Card
            var echoesCard = new CardNode
            {
                Id = "ActiveNourishmentCard",
                Title = "Active Nourishment",
                HeaderBadge = ModConfig.EnableLongHorizonEchoes.Value ? $"{activeEchoes.Count}" : null
            };

            // There are three cases: the feature is disabled by config, it is enabled with no
            // echoes, or there is a five-column grid with one tile per echo in list order.
            if (!ModConfig.EnableLongHorizonEchoes.Value)
            {
                echoesCard.Children.Add(new TextNode("Long-term nourishment is currently disabled in server configuration.", TextStyle.Muted));
            }
            else if (activeEchoes.Count == 0)
            {
                echoesCard.Children.Add(new TextNode(
                    "Eat prepared meals past their digestion gate to build long-term nourishment.",
                    TextStyle.Muted));
            }
            else
            {
                var echoesGrid = new BentoGridNode { Id = "EchoesBento", Columns = 5 };
                for (int i = 0; i < activeEchoes.Count; i++)
                {
                    echoesGrid.Items.Add(BuildEchoTile(activeEchoes[i]));
                }
                echoesCard.Children.Add(echoesGrid);
            }
            scroll.Children.Add(echoesCard);

            return scroll;
        }

        /// <summary>
        /// Always emits three tiles, filling slots beyond the meal count with dimmed placeholders,
        /// so the grid keeps its shape.
        /// </summary>
        private static CardNode BuildActiveMealsCard(IReadOnlyList<ActiveMealSnapshot> activeMeals)
        {
            var card = new CardNode
            {
                Id = "ActiveMealsCard",
                Title = "Active Meals",
                HeaderBadge = $"{activeMeals.Count}/3"
            };

            var mealsGrid = new BentoGridNode { Id = "ActiveMealsGrid", Columns = 3 };

            // Populate 3 Active Meal Tiles
            for (int i = 0; i < 3; i++)
            {
                if (i < activeMeals.Count)
                {
                    var meal = activeMeals[i];

                    string iconKey = null;
                    if (meal.Icon != null)
                    {
                        // The key combines the slot index and the display name, so each slot
                        // registers its icon under its own key even when two slots hold the same
                        // dish.
                        iconKey = $"vn_food_{i}_{meal.DisplayName}";
                        HubSpriteAtlas.RegisterExternalSprite(iconKey, meal.Icon);
                    }

                    string barLabel;
                    string barTone;

                    // A profile whose effective long-term strength is at most 0.0001 shows "No
                    // Nourishment" in the "weight" tone, with "• Digested" added once locked; a
                    // locked profile with strength shows "eitr", and otherwise the bar tracks
                    // digestion in "stamina".
                    if (FoodCatalog.GetEffectiveLongTermStrength(meal.Profile) <= 0.0001f)
                    {
                        barLabel = meal.IsEchoLocked ? "No Nourishment • Digested" : "No Nourishment";
                        barTone = "weight";
                    }
                    else if (meal.IsEchoLocked)
                    {
                        barLabel = "✓ Nourishment Locked";
                        barTone = "eitr";
                    }
                    else
                    {
                        barLabel = "Digestion";
                        barTone = "stamina";
                    }

                    var tile = new SelectableCardNode
                    {
                        Id = $"MealSlot_{i}",
                        IconKey = iconKey,
                        Title = meal.DisplayName,
                        AlertBadge = NutritionStatHelper.FormatDuration(meal.TimeRemaining),
                        MinHeight = 104f,
                    };

                    // A locked meal is pinned to 1 so the bar reads 100% whatever its gate
                    // progress; otherwise, a progress of 0.437 displays as "44%".
                    float gateProgress = meal.IsEchoLocked ? 1f : meal.DigestionGateProgress;
                    tile.Children.Add(new ProgressBarNode
                    {
                        Id = $"MealBar_{i}",
                        Label = barLabel,
                        Value = gateProgress,
                        Max = 1f,
                        ValueText = $"{Mathf.RoundToInt(gateProgress * 100f)}%",
                        ToneKey = barTone,
                    });

                    // Passing false selects whole numbers, so 30.4 health shows as "+30 HP".
                    var vitalsRow = FormatVitalsCompact(meal.EffectiveHealth, meal.EffectiveStamina, meal.EffectiveEitr, false);
                    tile.Children.Add(new StatRowNode { Id = $"MealVitals_{i}", Label = "Vitals", Value = vitalsRow });

                    if (ModConfig.EnableSignatureStats.Value)
                    {
                        // The signature row needs the config flag, a signature stat, and a live
                        // value whose magnitude exceeds 0.0001.
                        if (meal.SignatureStat.HasValue && Mathf.Abs(meal.LiveSignatureValue) > 0.0001f)
                        {
                            tile.Children.Add(new StatRowNode
                            {
                                Id = $"MealSig_{i}",
                                Label = NutritionStatHelper.GetDisplayName(meal.SignatureStat.Value),
                                Value = NutritionStatHelper.FormatStatValueOnly(meal.SignatureStat.Value, meal.LiveSignatureValue),
                                Highlight = true,
                                ToneKey = "positive",
                            });
                        }
                    }

                    mealsGrid.Items.Add(tile);
                }
                else
                {
                    // Empty slot placeholder card
                    mealsGrid.Items.Add(new SelectableCardNode
                    {
                        Id = $"MealSlotEmpty_{i}",
                        Title = $"Slot {(i + 1)} — Empty",
                        IsDimmed = true,
                        MinHeight = 104f,
                    });
                }
            }

            card.Children.Add(mealsGrid);
            return card;
        }

        /// <summary>
        /// Not static because it fills the instance dictionaries through AccumulateCombinedStat.
        /// </summary>
        private CardNode BuildNourishmentBonusesCard(Player player, IReadOnlyList<LongTermEchoEntry> activeEchoes)
        {
            var card = new CardNode { Id = "NourishmentBonusesCard", Title = "Long-Term Nourishment Bonuses" };

            // Clearing first keeps totals from the previous build from being added again.
            _combinedAdditive.Clear();
            _combinedResistMult.Clear();

            // Accumulate Echo bonuses
            if (ModConfig.EnableLongHorizonEchoes.Value)
            {
                // Echo bonuses count only when echoes are enabled; the achievement bonuses below
                // are collected either way.
                bool enableSignatures = ModConfig.EnableSignatureStats.Value;
                for (int i = 0; i < activeEchoes.Count; i++)
                {
                    var echo = activeEchoes[i];

                    // Each vital is added only above 0.001, so tiny or non-positive values leave
                    // no key.
                    if (echo.LiveHealth > 0.0010f) AccumulateCombinedStat(CharacterStatType.MaxHealth, echo.LiveHealth);
                    if (echo.LiveStamina > 0.0010f) AccumulateCombinedStat(CharacterStatType.MaxStamina, echo.LiveStamina);
                    if (echo.LiveEitr > 0.0010f) AccumulateCombinedStat(CharacterStatType.MaxEitr, echo.LiveEitr);

                    if (enableSignatures && echo.SignatureStat.HasValue && Mathf.Abs(echo.LiveSignatureValue) > 0.0001f)
                    {
                        AccumulateCombinedStat(echo.SignatureStat.Value, echo.LiveSignatureValue);
                    }
                }
            }

            // Receives the dictionaries already holding the echo totals, so achievement bonuses
            // land in the same maps.
            AchievementManager.CollectActiveBonuses(player, _combinedAdditive, _combinedResistMult);

            // Display values
            // A missing key leaves the out value at 0, so absent vitals fall below the display
            // threshold.
            _combinedAdditive.TryGetValue(CharacterStatType.MaxHealth, out float totalHP);
            _combinedAdditive.TryGetValue(CharacterStatType.MaxStamina, out float totalStam);
            _combinedAdditive.TryGetValue(CharacterStatType.MaxEitr, out float totalEitr);

            // The vitals rows need a total above 0.05 and use "0.#" formatting: 12.34 shows "+12.3
            // HP" and 12.0 shows "+12 HP".
            if (totalHP > 0.05f)
            {
                card.Children.Add(new StatRowNode
                {
                    Id = "Bonus_HP",
                    Label = "Bonus Health",
                    Value = $"+{totalHP:0.#} HP",
                    Highlight = true,
                    ToneKey = "positive"
                });
            }
            if (totalStam > 0.05f)
            {
                card.Children.Add(new StatRowNode
                {
                    Id = "Bonus_Stam",
                    Label = "Bonus Stamina",
                    Value = $"+{totalStam:0.#} pts",
                    Highlight = true,
                    ToneKey = "positive"
                });
            }
            if (totalEitr > 0.05f)
            {
                card.Children.Add(new StatRowNode
                {
                    Id = "Bonus_Eitr",
                    Label = "Bonus Eitr",
                    Value = $"+{totalEitr:0.#} pts",
                    Highlight = true,
                    ToneKey = "positive"
                });
            }

            // Render additional general stat bonuses
            var specialBonuses = new List<(string label, string value)>();
            // Every additive stat other than the three vitals becomes a row, unless its magnitude
            // is at most 0.0005.
            foreach (KeyValuePair<CharacterStatType, float> kv in _combinedAdditive)
            {
                if (kv.Key == CharacterStatType.MaxHealth || kv.Key == CharacterStatType.MaxStamina || kv.Key == CharacterStatType.MaxEitr)
                    continue;
                if (Mathf.Abs(kv.Value) <= 0.0005f)
                    continue;

                specialBonuses.Add((NutritionStatHelper.GetDisplayName(kv.Key),
                    NutritionStatHelper.FormatStatValueOnly(kv.Key, kv.Value)));
            }
            foreach (KeyValuePair<CharacterStatType, float> kv in _combinedResistMult)
            {
                // Turns the multiplier product into a reduction fraction; two echoes of 0.1 and
                // 0.2 give 0.9 × 0.8 = 0.72, so dr is 0.28.
                float dr = 1f - kv.Value;
                if (dr <= 0.0005f)
                    continue;

                specialBonuses.Add((NutritionStatHelper.GetDisplayName(kv.Key),
                    NutritionStatHelper.FormatStatValueOnly(kv.Key, dr)));
            }

            // A case-insensitive sort by label keeps the row order independent of dictionary
            // enumeration; row ids are assigned by index after sorting.
            specialBonuses.Sort((a, b) => string.Compare(a.label, b.label, StringComparison.OrdinalIgnoreCase));

            for (int i = 0; i < specialBonuses.Count; i++)
            {
                var (label, value) = specialBonuses[i];
                card.Children.Add(new StatRowNode
                {
                    Id = $"Bonus_Stat_{i}",
                    Label = label,
                    Value = value,
                    Highlight = true,
                    ToneKey = "positive"
                });
            }

            // The fallback text appears only when neither vitals nor special rows were added.
            if (card.Children.Count == 0)
            {
                card.Children.Add(new TextNode(
                    "No long-term bonuses active yet. Digest meals past their nourishment gate or unlock culinary achievements to earn permanent bonuses.",
                    TextStyle.Muted));
            }

            return card;
        }

        private static SelectableCardNode BuildEchoTile(LongTermEchoEntry entry)
        {
            // The prefab name drives the title, the icon lookup and every node id on this tile.
            string displayName = NutritionManager.GetLocalizedFoodName(entry.PrefabName);

            string iconKey = null;
            var sprite = NutritionManager.GetFoodIcon(entry.PrefabName);
            if (sprite != null)
            {
                // The "vn_echo_" prefix keeps echo icon keys apart from the "vn_food_" keys used
                // for meal slots.
                iconKey = "vn_echo_" + entry.PrefabName;
                HubSpriteAtlas.RegisterExternalSprite(iconKey, sprite);
            }

            var tile = new SelectableCardNode
            {
                Id = "Echo_" + entry.PrefabName,
                IconKey = iconKey,
                Title = displayName,
                AlertBadge = NutritionStatHelper.FormatDuration(entry.RemainingTime)
            };

            // Echo vitals need at least 0.05 and always show one decimal, so 3 shows as "+3.0 HP".
            if (entry.LiveHealth >= 0.05f)
                tile.Children.Add(new StatRowNode { Id = "EchoHP_" + entry.PrefabName, Label = "Health", Value = $"+{entry.LiveHealth:0.0} HP", ToneKey = "positive" });
            if (entry.LiveStamina >= 0.05f)
                tile.Children.Add(new StatRowNode { Id = "EchoStam_" + entry.PrefabName, Label = "Stamina", Value = $"+{entry.LiveStamina:0.0} pts", ToneKey = "positive" });
            if (entry.LiveEitr >= 0.05f)
                tile.Children.Add(new StatRowNode { Id = "EchoEitr_" + entry.PrefabName, Label = "Eitr", Value = $"+{entry.LiveEitr:0.0} pts", ToneKey = "positive" });

            if (ModConfig.EnableSignatureStats.Value)
            {
                // Echo signature rows use a 0.0005 threshold, while meal tiles use 0.0001.
                if (entry.SignatureStat.HasValue && Mathf.Abs(entry.LiveSignatureValue) >= 0.0005f)
                {
                    tile.Children.Add(new StatRowNode
                    {
                        Id = "EchoSig_" + entry.PrefabName,
                        Label = NutritionStatHelper.GetDisplayName(entry.SignatureStat.Value),
                        Value = NutritionStatHelper.FormatStatValueOnly(entry.SignatureStat.Value, entry.LiveSignatureValue),
                        Highlight = true,
                        ToneKey = "positive"
                    });
                }
            }

            return tile;
        }

        /// <summary>
        /// Resistance stats multiply in clamp(1 − magnitude, 0.2, 1), starting from 1: a magnitude
        /// of 0.3 gives 0.7, 1.5 is clamped to 0.2, and a negative magnitude gives 1; stacking can
        /// still fall below 0.2, since 0.2 × 0.2 = 0.04.
        /// </summary>
        private void AccumulateCombinedStat(CharacterStatType stat, float magnitude)
        {
            if (NutritionStatHelper.IsResistanceStat(stat))
            {
                float current = _combinedResistMult.TryGetValue(stat, out float val) ? val : 1f;
                float multiplier = Mathf.Clamp(1f - magnitude, 0.2f, 1f);
                _combinedResistMult[stat] = current * multiplier;
            }
            else
            {
                // A missing key yields 0 here, so the first contribution simply becomes the total.
                _combinedAdditive.TryGetValue(stat, out float current);
                _combinedAdditive[stat] = current + magnitude;
            }
        }

        // ---------------- Sub-View 2: Culinary Achievements ----------------

        private static HubNode BuildAchievementsView(Player player, HubViewContext ctx)
        {
            // Filter Bar
            var filterBar = new FilterBarNode { Id = "AchFilterBar", ShowSearch = false, Placeholder = string.Empty };
            // Only reads the category; it is set elsewhere through the hub context and reset by
            // the sub-tab callback.
            string activeCat = ctx.ActiveCategory;
            // The chip whose id matches the active category is selected; an unknown category
            // selects none and, through MatchesAchievementFilter's default, shows everything.
            filterBar.Chips.Add(new FilterChip("all", "All", IsCat(activeCat, "all")));
            filterBar.Chips.Add(new FilterChip("unlocked", "Unlocked", IsCat(activeCat, "unlocked")));
            filterBar.Chips.Add(new FilterChip("biomes", "Biomes", IsCat(activeCat, "biomes")));
            filterBar.Chips.Add(new FilterChip("culinary", "Culinary Sets", IsCat(activeCat, "culinary")));
            filterBar.Chips.Add(new FilterChip("milestones", "Milestones", IsCat(activeCat, "milestones")));
            filterBar.Chips.Add(new FilterChip("iconic", "Iconic", IsCat(activeCat, "iconic")));

            // Content Column
            var scroll = new ScrollColumnNode { Id = "AchievementsScroll", ItemGap = 12f };

            // When achievements are disabled, a single explanatory card replaces the grid, and
            // progress is not queried.
            if (!ModConfig.EnableAchievements.Value)
            {
                var configCard = new CardNode { Id = "AchDisabled", Title = "Culinary Achievements" };
                configCard.Children.Add(new TextNode("Spice of Life Achievements are currently disabled in server configuration.", TextStyle.Muted));
                scroll.Children.Add(configCard);
            }
            else
            {
                var allProgress = AchievementManager.GetAllProgress(player);
                // The scale is passed through to each card's reward summary.
                float rewardScale = ModConfig.AchievementRewardScale.Value;

                // Two columns, in the order GetAllProgress returns.
                var achievementsGrid = new BentoGridNode { Id = "AchievementsBento", Columns = 2 };

                for (int i = 0; i < allProgress.Count; i++)
                {
                    AchievementProgress p = allProgress[i];

                    // Filter matching
                    if (!MatchesAchievementFilter(p, activeCat))
                        continue;

                    // Compose Achievement Card
                    achievementsGrid.Items.Add(BuildAchievementCard(p, rewardScale));
                }

                // An empty grid, whether from the filter or from no progress entries, is swapped
                // for a message card.
                if (achievementsGrid.Items.Count == 0)
                {
                    var emptyCard = new CardNode { Id = "AchEmpty", Title = "Culinary Achievements" };
                    emptyCard.Children.Add(new TextNode("No achievements match the selected filter.", TextStyle.Muted));
                    scroll.Children.Add(emptyCard);
                }
                else
                {
                    scroll.Children.Add(achievementsGrid);
                }
            }

            // Uses the same bar-over-content split as the tab root, with the filter chips in place
            // of sub-tabs.
            return new SplitPaneNode
            {
                Id = "AchievementsRoot",
                Horizontal = false,
                SplitRatio = 0.001f,
                First = filterBar,
                Second = scroll
            };
        }

        private static CardNode BuildAchievementCard(AchievementProgress progress, float rewardScale)
        {
            var def = progress.Definition;
            bool unlocked = progress.IsUnlocked;
            // Unlocked cards show "UNLOCKED"; locked ones show the category's short tag.
            string statusBadge = unlocked 
                ? "UNLOCKED" 
                : AchievementCatalog.GetCategoryShortTag(def.Category);

            var card = new CardNode
            {
                Id = "Ach_" + def.Id,
                Title = def.Title,
                HeaderBadge = statusBadge
            };

            // Progress bars cap the value at the target, so 7 of 5 servings reads 5, and an
            // unlocked card is pinned full; the max is at least 1, so a target of 0 never makes a
            // zero-width range.
            card.Children.Add(new TextNode(def.FormatDescription(), TextStyle.Muted));

            // Progress Bar
            if (progress.HasSecondaryRequirement)
            {
                // Primary Servings Progress
                card.Children.Add(new ProgressBarNode
                {
                    Id = $"AchPrimary_{def.Id}",
                    Label = "Servings",
                    Value = unlocked ? progress.PrimaryTarget : Mathf.Min(progress.PrimaryCurrent, progress.PrimaryTarget),
                    Max = Mathf.Max(1, progress.PrimaryTarget),
                    ValueText = $"{Mathf.Min(progress.PrimaryCurrent, progress.PrimaryTarget)} / {progress.PrimaryTarget} {progress.PrimaryUnit}",
                    ToneKey = unlocked ? "eitr" : "stamina"
                });

                // Secondary Unique Progress
                card.Children.Add(new ProgressBarNode
                {
                    Id = $"AchSecondary_{def.Id}",
                    Label = "Unique Dishes",
                    Value = unlocked ? progress.SecondaryTarget : Mathf.Min(progress.SecondaryCurrent, progress.SecondaryTarget),
                    Max = Mathf.Max(1, progress.SecondaryTarget),
                    ValueText = $"{Mathf.Min(progress.SecondaryCurrent, progress.SecondaryTarget)} / {progress.SecondaryTarget} {progress.SecondaryUnit}",
                    ToneKey = "eitr"
                });
            }
            else
            {
                // Single Progress
                card.Children.Add(new ProgressBarNode
                {
                    Id = $"AchPrimary_{def.Id}",
                    Label = "Progress",
                    Value = unlocked ? progress.PrimaryTarget : Mathf.Min(progress.PrimaryCurrent, progress.PrimaryTarget),
                    Max = Mathf.Max(1, progress.PrimaryTarget),
                    ValueText = progress.ProgressSummary,
                    ToneKey = unlocked ? "eitr" : "stamina"
                });
            }

            // Reward section
            card.Children.Add(new StatRowNode
            {
                Id = "AchReward_" + def.Id,
                Label = unlocked ? "Active Bonus" : "Reward",
                Value = def.FormatRewardsSummary(rewardScale),
                Highlight = unlocked,
                ToneKey = unlocked ? "positive" : "accent"
            });

            // Hint Text
            if (!string.IsNullOrWhiteSpace(progress.HintText))
            {
                // Hints are added only when they hold something other than whitespace, as a
                // caption under the reward row.
                card.Children.Add(new TextNode(progress.HintText, TextStyle.Caption));
            }

            return card;
        }


        private static bool MatchesAchievementFilter(AchievementProgress progress, string filter)
        {
            // "all" and "unlocked" are checked first; category names follow, and any unrecognized
            // value matches everything.
            if (IsCat(filter, "all")) return true;
            if (IsCat(filter, "unlocked")) return progress.IsUnlocked;

            switch (filter.ToLowerInvariant())
            {
                case "biomes":    return progress.Definition.Category == AchievementCategory.Biomes;
                case "culinary":  return progress.Definition.Category == AchievementCategory.CulinarySets;
                case "milestones":return progress.Definition.Category == AchievementCategory.Milestones;
                case "iconic":    return progress.Definition.Category == AchievementCategory.Iconic;
                default:          return true;
            }
        }

        /// <summary>
        /// string.Equals compares by value, ignoring case, and does not throw when either side is
        /// null.
        /// </summary>
        private static bool IsCat(string active, string candidate)
            => string.Equals(active, candidate, StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// Renders vitals as compact "+N HP • +N Stam • +N Eitr" segments, skipping pools
        /// below 0.05; whole numbers unless <paramref name="useDecimals"/> is set.
        /// </summary>
        private static string FormatVitalsCompact(float hp, float stam, float eitr, bool useDecimals)
        {
            var segments = new List<string>(3);
            if (hp >= 0.05f)
            {
                segments.Add(useDecimals
                    ? $"+{hp:0.0} HP"
                    : $"+{Mathf.RoundToInt(hp)} HP");
            }
            if (stam >= 0.05f)
            {
                segments.Add(useDecimals
                    ? $"+{stam:0.0} Stam"
                    : $"+{Mathf.RoundToInt(stam)} Stam");
            }
            if (eitr >= 0.05f)
            {
                segments.Add(useDecimals
                    ? $"+{eitr:0.0} Eitr"
                    : $"+{Mathf.RoundToInt(eitr)} Eitr");
            }

            // If all three pools are below 0.05 the text is "No active pools"; otherwise, hp 0.04,
            // stamina 25.4 and eitr 0 give just "+25 Stam".
            return segments.Count > 0
                ? string.Join(" • ", segments)
                : "No active pools";
        }
    }
}
