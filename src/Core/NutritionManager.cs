/*
 * Tracks each local player's nutrition on top of the game's food slots. A food is watched as it
 * burns down, and once its remaining time passes a configurable gate the meal is locked in: its
 * digest count goes up and, when echoes are enabled, a long-lived echo entry keeps granting a
 * share of the food's health, stamina, eitr and signature stat after the food is gone. The game
 * hooks feed CheckActiveSlotsForLockIn and SyncModifiers, which rebuild stat modifiers under fixed
 * owner keys and push the resulting maxima to the player. Per-player state lives in a weak table,
 * is loaded lazily from the player's custom data as JSON, and is saved back there. The static
 * scratch collections are shared by every call, so these methods assume one caller at a time.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using HarmonyLib;
using VikingLib.Stats;
using VikingNutrition.Achievements;
using VikingNutrition.Config;
using VikingNutrition.Data;
using UnityEngine;

namespace VikingNutrition.Core
{
    /// <summary>
    /// Static entry point. The internal On* methods are the game hooks, and the public methods
    /// serve UI and achievement queries. Every hook except OnPlayerSave and OnPlayerLoad returns
    /// early for any player other than Player.m_localPlayer.
    /// </summary>
    public static class NutritionManager
    {
        /// <summary>
        /// Owner tags let each group of modifiers be replaced or removed as a unit without
        /// disturbing modifiers from other sources. Active-food signature modifiers go under
        /// ActiveOwnerKey and echo modifiers under EchoesOwnerKey, while AchievementsOwnerKey is
        /// only ever removed here, in ClearAllNutritionModifiers.
        /// </summary>
        public const string ActiveOwnerKey = "VikingNutrition_Active";
        public const string EchoesOwnerKey = "VikingNutrition_Echoes";
        public const string AchievementsOwnerKey = "VikingNutrition_Achievements";
        /// <summary>
        /// Key under which SaveToCustomData writes the JSON payload into Player.m_customData and
        /// LoadFromCustomData reads it back.
        /// </summary>
        public const string CustomDataKey = "VikingNutrition_Data";

        /// <summary>
        /// OnUpdateFood resyncs modifiers at least this often, in seconds of unscaled frame time,
        /// even when nothing has marked them dirty.
        /// </summary>
        private const float ModifierSyncIntervalSeconds = 1f;
        /// <summary>
        /// Seconds of accumulated frame time between periodic saves. A save happens only when state
        /// is dirty or echoes exist.
        /// </summary>
        private const float PeriodicSaveIntervalSeconds = 30f;
        /// <summary>
        /// Food time normally only counts down. A rise of more than this many seconds over the last
        /// observed value is read as the food having been refreshed, and the slot is unlocked so
        /// the new serving can lock in again.
        /// </summary>
        private const float RefreshTimeJumpThreshold = 5f;

        /// <summary>
        /// Raised from LockInMeal with the prefab and its profile, which may be null. Exceptions
        /// thrown by listeners are caught and logged so that digestion bookkeeping still finishes.
        /// </summary>
        public static event Action<Player, string, FoodProfile> OnMealDigested;
        /// <summary>
        /// Raised after any change that can alter what the UI shows. Unlike OnMealDigested, it is
        /// not wrapped in a try block.
        /// </summary>
        public static event Action<Player> OnNutritionStateChanged;

        /// <summary>
        /// A ConditionalWeakTable lets each state be collected together with its Player instance.
        /// GetOrCreateValue needs PlayerNutritionState to have a parameterless constructor.
        /// </summary>
        private static readonly ConditionalWeakTable<Player, PlayerNutritionState> _states = new ConditionalWeakTable<Player, PlayerNutritionState>();

        /// <summary>
        /// Reused buffers that avoid allocating on every frame. Each method clears a buffer before
        /// filling it, so its contents are meaningful only within the call that just filled it.
        /// </summary>
        private static readonly List<string> _expiredKeysScratch = new List<string>(16);
        /// <summary>
        /// Compares case-insensitively, so when stale slots are pruned, prefab names that differ
        /// only in case count as the same active food.
        /// </summary>
        private static readonly HashSet<string> _activePrefabsScratch = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        private static readonly List<string> _staleSlotKeysScratch = new List<string>(8);
        private static readonly List<StatModifier> _activeModsScratch = new List<StatModifier>(8);
        private static readonly List<StatModifier> _echoModsScratch = new List<StatModifier>(24);
        /// <summary>
        /// Additive totals for non-resistance signature stats, summed over all echoes during
        /// SyncModifiers.
        /// </summary>
        private static readonly Dictionary<CharacterStatType, float> _echoStatSumScratch = new Dictionary<CharacterStatType, float>();
        /// <summary>
        /// Running product of resistance multipliers per stat. A missing entry means 1, so echoes
        /// for the same stat combine multiplicatively instead of adding up.
        /// </summary>
        private static readonly Dictionary<CharacterStatType, float> _echoResistanceMultScratch = new Dictionary<CharacterStatType, float>();

        /// <summary>
        /// Bound once, when the type is first used. It is null if Player has no SetMaxEitr(float,
        /// bool), and RefreshPlayerVitals then skips pushing max eitr.
        /// </summary>
        private static readonly Action<Player, float, bool> _setMaxEitrDelegate = CreateSetMaxEitrDelegate();

        /// <summary>
        /// Shared empty result returned for a null player, so callers never receive null.
        /// </summary>
        private static readonly IReadOnlyDictionary<string, int> EmptyIntDict = new Dictionary<string, int>(0);

        private static PlayerNutritionState GetState(Player player)
        {
            // The first lookup for a player creates an empty state, which stays unloaded until a
            // caller runs LoadFromCustomData.
            return _states.GetOrCreateValue(player);
        }

        /// <summary>
        /// Builds one snapshot per current food slot that has shared item data and a classifiable
        /// profile, skipping the others. Each base value is scaled by ComputeActiveFadeRatio: a
        /// base health of 50 with a fade ratio of 0.6 reports a health contribution of 30.
        /// </summary>
        public static IReadOnlyList<ActiveMealSnapshot> GetActiveMeals(Player player)
        {
            var result = new List<ActiveMealSnapshot>(3);
            if (player == null)
            {
                return result;
            }

            var state = GetState(player);
            var foods = player.GetFoods();
            if (foods == null || foods.Count == 0)
            {
                return result;
            }

            for (int i = 0; i < foods.Count; i++)
            {
                var food = foods[i];
                if (food == null || food.m_item?.m_shared == null)
                {
                    continue;
                }

                var shared = food.m_item.m_shared;
                var prefab = FoodCatalog.ResolvePrefabName(food);
                var profile = FoodCatalog.GetOrClassify(food.m_item);
                if (profile == null)
                {
                    continue;
                }

                var foodName = LocalizeFoodName(shared.m_name, prefab);
                Sprite icon = shared.m_icons != null && shared.m_icons.Length > 0 ? shared.m_icons[0] : null;
                var fadeRatio = ComputeActiveFadeRatio(food);
                
                // The fourth output of EvaluateBaseValues is not needed for the snapshot and is
                // discarded.
                FoodModifierRegistry.EvaluateBaseValues(food.m_item, out var baseH, out var baseS, out var baseE, out var _);
                var hContrib = baseH * fadeRatio;
                var sContrib = baseS * fadeRatio;
                var eContrib = baseE * fadeRatio;
                
                var sigVal = FoodCatalog.GetEffectiveSignatureValue(profile);
                // The signature contribution is zero when the profile has no signature stat,
                // although the raw signature value is still reported in the snapshot.
                var sigContrib = profile.SignatureStat.HasValue ? sigVal * fadeRatio : 0f;
                
                // A locked slot means the current serving has already been counted as digested, so
                // the UI can show that its echo has already been granted.
                var isLocked = state.ActiveSlots.TryGetValue(prefab, out var slot) && slot.EchoLocked;

                result.Add(new ActiveMealSnapshot(
                    prefab,
                    foodName,
                    icon,
                    food.m_time,
                    shared.m_foodBurnTime,
                    isLocked,
                    hContrib,
                    sContrib,
                    eContrib,
                    fadeRatio,
                    profile.SignatureStat,
                    sigVal,
                    sigContrib,
                    profile));
            }

            return result;
        }

        /// <summary>
        /// Returns only echoes with time left, longest remaining first. The entries are the same
        /// objects held in the state, so changes a caller makes to them affect the live echoes.
        /// </summary>
        public static IReadOnlyList<LongTermEchoEntry> GetActiveEchoes(Player player)
        {
            var result = new List<LongTermEchoEntry>();
            if (player == null)
            {
                return result;
            }

            var state = GetState(player);
            foreach (var echo in state.Echoes.Values)
            {
                if (echo.RemainingTime > 0f)
                {
                    result.Add(echo);
                }
            }

            result.Sort((a, b) => b.RemainingTime.CompareTo(a.RemainingTime));
            return result;
        }

        /// <summary>
        /// All distinct dishes you have digested in this world, keyed by prefab, with how often each was digested.
        /// Includes dishes whose echoes have expired.
        /// </summary>
        public static IReadOnlyDictionary<string, int> GetDigestedCounts(Player player)
        {
            // Returns the live dictionary behind a read-only interface, so the caller sees later
            // changes and should not hold it across digestions and expect a fixed picture.
            if (player == null)
            {
                return EmptyIntDict;
            }

            var state = GetState(player);
            return state.DigestedCounts;
        }

        public static int GetDigestedCount(Player player, string prefabName)
        {
            // A null or empty prefab name counts as never digested.
            if (player == null || string.IsNullOrEmpty(prefabName))
            {
                return 0;
            }

            var state = GetState(player);
            return state.DigestedCounts.TryGetValue(prefabName, out var count) ? count : 0;
        }

        /// <summary>
        /// Counts distinct dishes (by prefab) the player has digested in this world.
        /// </summary>
        public static int GetUniqueDigestedCount(Player player, bool excludeTrivialRaw = false)
        {
            if (player == null)
            {
                return 0;
            }

            // Entries with a count of zero or less are skipped. excludeTrivialRaw drops a dish
            // only when its profile is found and marked trivial raw, so unknown prefabs are still
            // counted. For example, {A: 3, B: 0, C: 1 (trivial raw)} gives 2, or 1 when excluding.
            var state = GetState(player);
            int count = 0;
            foreach (var kvp in state.DigestedCounts)
            {
                if (kvp.Value <= 0)
                {
                    continue;
                }

                if (excludeTrivialRaw && FoodCatalog.TryGetProfile(kvp.Key, out var profile) && profile.IsTrivialRaw)
                {
                    continue;
                }

                count++;
            }

            return count;
        }

        /// <summary>
        /// Sums servings of all digested dishes.
        /// </summary>
        public static int GetTotalDigestedServings(Player player, bool excludeTrivialRaw = false)
        {
            if (player == null)
            {
                return 0;
            }

            // Uses the same filtering as GetUniqueDigestedCount but adds the counts. The example
            // {A: 3, B: 0, C: 1 (trivial raw)} gives 4, or 3 when excluding.
            var state = GetState(player);
            int total = 0;
            foreach (var kvp in state.DigestedCounts)
            {
                if (kvp.Value <= 0)
                {
                    continue;
                }

                if (excludeTrivialRaw && FoodCatalog.TryGetProfile(kvp.Key, out var profile) && profile.IsTrivialRaw)
                {
                    continue;
                }

                total += kvp.Value;
            }

            return total;
        }

        /// <summary>
        /// Usable for any player, not just the local one. With the mod disabled it only strips this
        /// mod's modifiers and pushes the resulting vitals. Otherwise it rereads the echo snapshots
        /// from the catalog, then forces a full modifier sync and a vitals push.
        /// </summary>
        public static void ForceRefresh(Player player)
        {
            if (player == null)
            {
                return;
            }

            var state = GetState(player);

            // If the master toggle is off, we want to clear all our modifiers and push the vanilla
            // food states, but without doing any random/complex evaluations.
            if (!ModConfig.Enabled.Value)
            {
                ClearAllNutritionModifiers(player);
                RefreshPlayerVitals(player);
                return;
            }

            // Rereads base values and signature data, so catalog or config changes apply to echoes
            // that already exist. Their remaining times are left as they were.
            RefreshEchoBaseSnapshotsFromCatalog(state);
            state.ModifiersDirty = true;
            SyncModifiers(player, state, refreshVitals: true);
            OnNutritionStateChanged?.Invoke(player);
        }

        /// <summary>
        /// Removes modifiers only. The echo and digest state is kept, so when the mod is enabled
        /// again the next sync rebuilds the same bonuses.
        /// </summary>
        public static void ClearAllNutritionModifiers(Player player)
        {
            if (player == null)
            {
                return;
            }

            CharacterStatManager.RemoveModifiersByOwner(player, ActiveOwnerKey);
            CharacterStatManager.RemoveModifiersByOwner(player, EchoesOwnerKey);
            CharacterStatManager.RemoveModifiersByOwner(player, AchievementsOwnerKey);
        }

        public static string GetLocalizedFoodName(string prefabName)
        {
            if (string.IsNullOrEmpty(prefabName))
            {
                return string.Empty;
            }

            // Prefers the item's own display name from ObjectDB. The humanized prefab name is the
            // fallback when ObjectDB, the prefab, the ItemDrop or the name is missing.
            if (ObjectDB.instance != null)
            {
                var prefab = ObjectDB.instance.GetItemPrefab(prefabName);
                var item = prefab != null ? prefab.GetComponent<ItemDrop>() : null;
                var shared = item?.m_itemData?.m_shared;
                if (shared != null && !string.IsNullOrEmpty(shared.m_name))
                {
                    return LocalizeFoodName(shared.m_name, prefabName);
                }
            }

            return HumanizePrefabName(prefabName);
        }

        /// <summary>
        /// Returns null unless the prefab resolves to item data with a non-empty icon array. The
        /// sprite itself comes from ItemData.GetIcon.
        /// </summary>
        public static Sprite GetFoodIcon(string prefabName)
        {
            if (string.IsNullOrEmpty(prefabName) || ObjectDB.instance == null)
            {
                return null;
            }

            var prefab = ObjectDB.instance.GetItemPrefab(prefabName);
            var item = prefab != null ? prefab.GetComponent<ItemDrop>() : null;
            var data = item?.m_itemData;
            if (data?.m_shared?.m_icons != null && data.m_shared.m_icons.Length > 0)
            {
                return data.GetIcon();
            }

            return null;
        }

        /// <summary>
        /// Per-frame hook for the local player. It loads state lazily, ticks echo timers, checks
        /// lock-in, accumulates the timers, resyncs modifiers when needed and saves periodically,
        /// in that order. A forceUpdate call skips ticking and accumulation but always resyncs.
        /// </summary>
        internal static void OnUpdateFood(Player player, float dt, bool forceUpdate)
        {
            if (player == null || player != Player.m_localPlayer)
            {
                return;
            }

            // If our Master Toggle is disabled, we must remove any lingering modifiers, and avoid touching any other logic.
            if (!ModConfig.Enabled.Value)
            {
                // Modifiers are removed every frame while the mod is disabled, so anything that
                // adds them back is undone on the next update.
                ClearAllNutritionModifiers(player);
                return;
            }

            var state = GetState(player);
            if (!state.IsLoadedFromCustomData)
            {
                LoadFromCustomData(player, state);
            }

            if (!forceUpdate && dt > 0f && state.Echoes.Count > 0)
            {
                // Echoes age on food-rate-scaled time instead of raw frame time. With dt 0.02 and
                // a food rate of 1 the step is 0.02, or 0.01 when the divisor in
                // ComputeEchoScaledDt applies with a FoodDuration of 2.
                var echoScaledDt = ComputeEchoScaledDt(player, dt);
                if (echoScaledDt > 0f)
                {
                    // Expired keys are collected first and removed after the loop, because
                    // removing from a Dictionary while enumerating it throws.
                    _expiredKeysScratch.Clear();
                    foreach (var kvp in state.Echoes)
                    {
                        var echo = kvp.Value;
                        echo.RemainingTime -= echoScaledDt;
                        if (echo.RemainingTime <= 0f)
                        {
                            _expiredKeysScratch.Add(kvp.Key);
                        }
                    }

                    if (_expiredKeysScratch.Count > 0)
                    {
                        for (int i = 0; i < _expiredKeysScratch.Count; i++)
                        {
                            state.Echoes.Remove(_expiredKeysScratch[i]);
                        }

                        // Expiry changes both the echo modifiers and the data to save, so both
                        // flags are set and the next sync rebuilds the echo group.
                        state.ModifiersDirty = true;
                        state.PersistenceDirty = true;
                        OnNutritionStateChanged?.Invoke(player);
                    }
                }
            }

            // Runs on every update, so a food is locked in on the first frame its remaining time
            // crosses the gate.
            CheckActiveSlotsForLockIn(player, state, allowLockIn: true);

            if (!forceUpdate && dt > 0f)
            {
                // Both timers advance only on normal ticks. A forced update neither ages echoes
                // nor brings a save closer.
                state.ModifierSyncAccumulator += dt;
                state.PersistenceSaveAccumulator += dt;
            }

            // Resyncs when something marked the modifiers dirty, when forced, or once per
            // ModifierSyncIntervalSeconds. The timer resets on every sync, so a dirty sync also
            // postpones the next timed one.
            if (state.ModifiersDirty || forceUpdate || state.ModifierSyncAccumulator >= ModifierSyncIntervalSeconds)
            {
                state.ModifierSyncAccumulator = 0f;
                var dirty = state.ModifiersDirty;
                state.ModifiersDirty = false;
                // On plain timer ticks, vitals are pushed only while echoes exist. With no echoes,
                // the per-second sync only rebuilds the modifier lists.
                var refreshVitals = dirty || forceUpdate || state.Echoes.Count > 0;
                SyncModifiers(player, state, refreshVitals);
            }

            // If nothing is dirty and no echoes exist, the accumulator is not reset. It keeps
            // growing, so the first frame on which state becomes dirty saves immediately.
            if (state.PersistenceSaveAccumulator >= PeriodicSaveIntervalSeconds)
            {
                if (state.PersistenceDirty || state.Echoes.Count > 0)
                {
                    state.PersistenceSaveAccumulator = 0f;
                    state.PersistenceDirty = false;
                    SaveToCustomData(player, state);
                }
            }
        }

        /// <summary>
        /// Runs just before the game changes the food list, so a serving already past the gate is
        /// locked in and counted before OnAfterEatFood replaces its slot track with an unlocked
        /// one.
        /// </summary>
        internal static void OnBeforeEatFood(Player player)
        {
            if (player == null || player != Player.m_localPlayer || !ModConfig.Enabled.Value)
            {
                return;
            }

            var state = GetState(player);
            if (!state.IsLoadedFromCustomData)
            {
                LoadFromCustomData(player, state);
            }

            CheckActiveSlotsForLockIn(player, state, allowLockIn: true);
        }

        /// <summary>
        /// Runs only when the game reports the item was actually eaten. The new serving's track
        /// starts unlocked, and its last observed time is the full burn time, so it must burn down
        /// past the gate again before it locks.
        /// </summary>
        internal static void OnAfterEatFood(Player player, ItemDrop.ItemData item, bool eaten)
        {
            if (!eaten || player == null || player != Player.m_localPlayer || !ModConfig.Enabled.Value)
            {
                return;
            }

            var state = GetState(player);
            var prefab = FoodCatalog.ResolvePrefabName(item);
            if (!string.IsNullOrEmpty(prefab))
            {
                var burnTime = item.m_shared != null ? item.m_shared.m_foodBurnTime : 0f;
                // Overwrites any existing track for the prefab, locked or not. This is what lets a
                // re-eaten food be digested again later.
                state.ActiveSlots[prefab] = new ActiveSlotTrack(prefab, false, burnTime);
            }

            // allowLockIn is false here, so the call only adds and prunes tracks. A full-time
            // serving is never past the gate anyway.
            CheckActiveSlotsForLockIn(player, state, allowLockIn: false);
            state.ModifiersDirty = true;
            state.PersistenceDirty = true;
            SyncModifiers(player, state, refreshVitals: true);
            // Saved immediately, so the reset slot state survives a crash before the next periodic
            // save.
            SaveToCustomData(player, state);
            OnNutritionStateChanged?.Invoke(player);
        }

        /// <summary>
        /// Runs after the game removes a food. The lock-in check prunes the track of any prefab no
        /// longer present.
        /// </summary>
        internal static void OnRemoveOneFood(Player player, bool removed)
        {
            if (!removed || player == null || player != Player.m_localPlayer || !ModConfig.Enabled.Value)
            {
                return;
            }

            var state = GetState(player);
            CheckActiveSlotsForLockIn(player, state, allowLockIn: false);
            state.ModifiersDirty = true;
            state.PersistenceDirty = true;
            SyncModifiers(player, state, refreshVitals: true);
            OnNutritionStateChanged?.Invoke(player);
        }

        /// <summary>
        /// Active tracks and active-food modifiers are cleared even when the mod is disabled.
        /// Echoes survive a food clear.
        /// </summary>
        internal static void OnClearFood(Player player)
        {
            if (player == null || player != Player.m_localPlayer)
            {
                return;
            }

            var state = GetState(player);
            state.ActiveSlots.Clear();
            CharacterStatManager.RemoveModifiersByOwner(player, ActiveOwnerKey);

            if (!ModConfig.Enabled.Value)
            {
                return;
            }

            state.ModifiersDirty = true;
            state.PersistenceDirty = true;
            SyncModifiers(player, state, refreshVitals: true);
            OnNutritionStateChanged?.Invoke(player);
        }

        /// <summary>
        /// Active tracks and modifiers are dropped whether or not the mod is enabled, and echoes
        /// then lose a configured share of their remaining time.
        /// </summary>
        internal static void OnPlayerDeath(Player player)
        {
            if (player == null || player != Player.m_localPlayer)
            {
                return;
            }

            var state = GetState(player);
            state.ActiveSlots.Clear();
            CharacterStatManager.RemoveModifiersByOwner(player, ActiveOwnerKey);

            if (!ModConfig.Enabled.Value)
            {
                return;
            }

            // The loss is clamped to 0..1. Below 0.0001 echoes are untouched, and at 1 every echo
            // drops to zero and is removed.
            var lossPercent = Mathf.Clamp01(ModConfig.DeathDurationLossPercent.Value);
            if (lossPercent > 0.0001f && state.Echoes.Count > 0)
            {
                var survivalRatio = 1f - lossPercent;
                _expiredKeysScratch.Clear();
                foreach (var kvp in state.Echoes)
                {
                    // With a loss of 0.25, an echo with 400 seconds left keeps 300. One with 0.6
                    // seconds falls to 0.45, which is at most 0.5, so it is removed.
                    kvp.Value.RemainingTime *= survivalRatio;
                    if (kvp.Value.RemainingTime <= 0.5f)
                    {
                        _expiredKeysScratch.Add(kvp.Key);
                    }
                }

                for (int i = 0; i < _expiredKeysScratch.Count; i++)
                {
                    state.Echoes.Remove(_expiredKeysScratch[i]);
                }
            }

            state.ModifiersDirty = true;
            state.PersistenceDirty = true;
            SyncModifiers(player, state, refreshVitals: true);
            SaveToCustomData(player, state);
            OnNutritionStateChanged?.Invoke(player);
        }

        /// <summary>
        /// Uses TryGetValue instead of GetState, so a save never creates state for a player this
        /// code has not seen.
        /// </summary>
        internal static void OnPlayerSave(Player player)
        {
            if (player == null)
            {
                return;
            }

            if (!_states.TryGetValue(player, out var state))
            {
                return;
            }

            // Skips writing when state was never loaded and holds nothing. This keeps an empty
            // payload from overwriting data that was saved earlier but not yet read.
            if (!state.IsLoadedFromCustomData && state.Echoes.Count == 0 && state.DigestedCounts.Count == 0)
            {
                return;
            }

            SaveToCustomData(player, state);
        }

        /// <summary>
        /// Always reloads, discarding any in-memory state, and runs for any player. Vitals are not
        /// pushed, presumably because the player may not be ready yet; OnPlayerSpawned does that.
        /// </summary>
        internal static void OnPlayerLoad(Player player)
        {
            if (player == null)
            {
                return;
            }

            var state = GetState(player);
            LoadFromCustomData(player, state);
            if (ModConfig.Enabled.Value)
            {
                SyncModifiers(player, state, refreshVitals: false);
                OnNutritionStateChanged?.Invoke(player);
            }
        }

        internal static void OnPlayerSpawned(Player player)
        {
            if (player == null || player != Player.m_localPlayer)
            {
                return;
            }

            // A load already done by OnPlayerLoad is not repeated here. The catalog refresh and
            // lock-in check then bring the restored data in line with the foods the player
            // currently has.
            var state = GetState(player);
            if (!state.IsLoadedFromCustomData)
            {
                LoadFromCustomData(player, state);
            }

            if (ModConfig.Enabled.Value)
            {
                RefreshEchoBaseSnapshotsFromCatalog(state);
                CheckActiveSlotsForLockIn(player, state, allowLockIn: true);
                SyncModifiers(player, state, refreshVitals: true);
                OnNutritionStateChanged?.Invoke(player);
            }
            else
            {
                ClearAllNutritionModifiers(player);
            }
        }

        /// <summary>
        /// Walks the current food slots, makes sure each prefab has a track, and unlocks tracks
        /// whose food was refreshed. It locks in foods whose remaining time is at or below burn
        /// time times the gate, then drops tracks for prefabs no longer eaten. With a burn time of
        /// 1800 and a gate of 0.5, a food locks once 900 seconds or fewer remain.
        /// </summary>
        private static void CheckActiveSlotsForLockIn(Player player, PlayerNutritionState state, bool allowLockIn)
        {
            var foods = player.GetFoods();
            _activePrefabsScratch.Clear();
            if (foods != null)
            {
                // Clamped to 0.05..0.95, so a lock-in point always exists and can never fall at
                // the very start or very end of a serving.
                var lockInThreshold = Mathf.Clamp(ModConfig.DigestionGatePercent.Value, 0.05f, 0.95f);
                for (int i = 0; i < foods.Count; i++)
                {
                    var food = foods[i];
                    if (food == null || food.m_item?.m_shared == null)
                    {
                        continue;
                    }

                    var prefabName = FoodCatalog.ResolvePrefabName(food);
                    if (string.IsNullOrEmpty(prefabName))
                    {
                        continue;
                    }

                    _activePrefabsScratch.Add(prefabName);

                    if (!state.ActiveSlots.TryGetValue(prefabName, out var track))
                    {
                        // A food found without a track, for example after a load that restored no
                        // lock, starts unlocked at its current time.
                        track = new ActiveSlotTrack(prefabName, echoLocked: false, lastObservedTime: food.m_time);
                        state.ActiveSlots[prefabName] = track;
                    }
                    else if (food.m_time > track.LastObservedTime + RefreshTimeJumpThreshold)
                    {
                        track.EchoLocked = false;
                    }

                    track.LastObservedTime = food.m_time;

                    var burnTime = food.m_item.m_shared.m_foodBurnTime;
                    if (allowLockIn && burnTime > 0.001f)
                    {
                        // The 0.001 tolerance lets a remaining time that equals the threshold up
                        // to float error still lock in.
                        if (food.m_time <= burnTime * lockInThreshold + 0.001f)
                        {
                            if (!track.EchoLocked)
                            {
                                LockInMeal(player, state, food, prefabName, track);
                            }
                            else if (ModConfig.EnableLongHorizonEchoes.Value && !state.Echoes.ContainsKey(prefabName))
                            {
                                // A slot that is already locked but has no echo gets one recreated
                                // at full duration, without counting another digestion. The echo
                                // can be missing because echoes were enabled later or because it
                                // expired while the food was still active.
                                ReconcileMissingEcho(player, state, food, prefabName);
                            }
                        }
                    }
                }
            }

            // Every active prefab was just given a track, so the tracks are a superset of the
            // active prefabs. Equal counts therefore mean the two sets are identical, and pruning
            // can be skipped.
            if (state.ActiveSlots.Count > _activePrefabsScratch.Count)
            {
                _staleSlotKeysScratch.Clear();
                foreach (var key in state.ActiveSlots.Keys)
                {
                    if (!_activePrefabsScratch.Contains(key))
                    {
                        _staleSlotKeysScratch.Add(key);
                    }
                }

                for (int i = 0; i < _staleSlotKeysScratch.Count; i++)
                {
                    state.ActiveSlots.Remove(_staleSlotKeysScratch[i]);
                }
            }
        }

        /// <summary>
        /// Counts the meal as digested and, when echoes are enabled and the profile yields positive
        /// strength and duration, creates or replaces its echo at full duration. It then saves at
        /// once and notifies listeners. PersistenceDirty is cleared because that save has just
        /// happened.
        /// </summary>
        private static void LockInMeal(Player player, PlayerNutritionState state, Player.Food food, string prefabName, ActiveSlotTrack track)
        {
            track.EchoLocked = true;

            var profile = FoodCatalog.GetOrClassify(food.m_item);
            // TryGetValue leaves priorDigested at 0 for an unseen prefab, so a first digestion
            // stores 1.
            state.DigestedCounts.TryGetValue(prefabName, out var priorDigested);
            state.DigestedCounts[prefabName] = priorDigested + 1;

            if (profile != null && ModConfig.EnableLongHorizonEchoes.Value)
            {
                var strength = FoodCatalog.GetEffectiveLongTermStrength(profile);
                if (strength > 0.0001f)
                {
                    var burnTime = food.m_item?.m_shared != null ? food.m_item.m_shared.m_foodBurnTime : 0f;
                    var duration = FoodCatalog.GetEffectiveEchoDuration(profile, burnTime);
                    if (duration > 0.001f)
                    {
                        FoodModifierRegistry.EvaluateBaseValues(food.m_item, out var baseH, out var baseS, out var baseE, out var _);
                        var sigVal = FoodCatalog.GetEffectiveSignatureValue(profile);

                        // Replaces any existing echo for this prefab, so digesting the same dish
                        // again resets its echo to full duration instead of stacking a second one.
                        state.Echoes[prefabName] = new LongTermEchoEntry(
                            prefabName,
                            duration,
                            duration,
                            baseH,
                            baseS,
                            baseE,
                            profile.SignatureStat,
                            sigVal,
                            strength);
                    }
                }
            }

            state.ModifiersDirty = true;
            state.PersistenceDirty = false;
            SaveToCustomData(player, state);

            if (ModConfig.EnableDebugLogging.Value)
            {
                Plugin.Log.LogInfo($"[VikingNutrition] Digested '{prefabName}' (total {state.DigestedCounts[prefabName]}x). Active echoes: {state.Echoes.Count}.");
            }

            try
            {
                OnMealDigested?.Invoke(player, prefabName, profile);
            }
            catch (Exception ex)
            {
                Plugin.Log.LogWarning($"[VikingNutrition] OnMealDigested listener threw an exception: {ex.Message}");
            }

            OnNutritionStateChanged?.Invoke(player);
        }

        /// <summary>
        /// Builds the same echo as LockInMeal from the current food and profile. It does not
        /// increment the digest count or raise OnMealDigested, so the digestion is not counted
        /// twice.
        /// </summary>
        private static void ReconcileMissingEcho(Player player, PlayerNutritionState state, Player.Food food, string prefabName)
        {
            var profile = FoodCatalog.GetOrClassify(food.m_item);
            if (profile == null)
            {
                return;
            }

            var strength = FoodCatalog.GetEffectiveLongTermStrength(profile);
            if (strength <= 0.0001f)
            {
                return;
            }

            var burnTime = food.m_item?.m_shared != null ? food.m_item.m_shared.m_foodBurnTime : 0f;
            var duration = FoodCatalog.GetEffectiveEchoDuration(profile, burnTime);
            if (duration <= 0.001f)
            {
                return;
            }

            FoodModifierRegistry.EvaluateBaseValues(food.m_item, out var baseH, out var baseS, out var baseE, out var _);
            var sigVal = FoodCatalog.GetEffectiveSignatureValue(profile);

            state.Echoes[prefabName] = new LongTermEchoEntry(
                prefabName,
                duration,
                duration,
                baseH,
                baseS,
                baseE,
                profile.SignatureStat,
                sigVal,
                strength);

            state.ModifiersDirty = true;
            // Unlike LockInMeal, this leaves PersistenceDirty set after saving, so the next
            // periodic check writes once more.
            state.PersistenceDirty = true;
            SaveToCustomData(player, state);
            OnNutritionStateChanged?.Invoke(player);
        }

        /// <summary>
        /// Rebuilds both modifier groups from scratch on every call. Active signature modifiers
        /// come from each food slot, scaled by its fade ratio and named after the food. Echo
        /// modifiers come from adding every echo's base values times strength times current factor.
        /// </summary>
        private static void SyncModifiers(Player player, PlayerNutritionState state, bool refreshVitals)
        {
            _activeModsScratch.Clear();
            if (ModConfig.EnableSignatureStats.Value)
            {
                var foods = player.GetFoods();
                if (foods != null)
                {
                    for (int i = 0; i < foods.Count; i++)
                    {
                        var food = foods[i];
                        if (food == null || food.m_item?.m_shared == null)
                        {
                            continue;
                        }

                        var profile = FoodCatalog.GetOrClassify(food.m_item);
                        if (profile == null)
                        {
                            continue;
                        }

                        if (profile.SignatureStat.HasValue)
                        {
                            var sigVal = FoodCatalog.GetEffectiveSignatureValue(profile);
                            // Foods whose signature value is effectively zero are skipped before
                            // the fade ratio is computed, so they add no modifier.
                            if (Mathf.Abs(sigVal) <= 0.0001f)
                            {
                                continue;
                            }

                            var fadeRatio = ComputeActiveFadeRatio(food);
                            var contribution = sigVal * fadeRatio;
                            if (Mathf.Abs(contribution) <= 0.0001f)
                            {
                                continue;
                            }

                            var foodDisplayName = LocalizeFoodName(food.m_item.m_shared.m_name, profile.PrefabName);
                            var mod = NutritionStatHelper.CreateModifier(
                                profile.SignatureStat.Value,
                                contribution,
                                foodDisplayName,
                                ActiveOwnerKey);
                            if (mod != null)
                            {
                                _activeModsScratch.Add(mod);
                            }
                        }
                    }
                }
            }

            // Called even with an empty list, so disabling signature stats or emptying the food
            // slots removes the previously applied active modifiers.
            CharacterStatManager.ReplaceModifiersByOwner(player, ActiveOwnerKey, _activeModsScratch);

            // Rebuild long-term echo modifiers.
            _echoModsScratch.Clear();
            if (ModConfig.EnableLongHorizonEchoes.Value && state.Echoes.Count > 0)
            {
                var totalMaxH = 0f;
                var totalMaxS = 0f;
                var totalMaxE = 0f;
                var activeCount = 0;

                _echoStatSumScratch.Clear();
                _echoResistanceMultScratch.Clear();

                // Read once before the loop, so every echo in this pass sees the same setting.
                var sigEnabled = ModConfig.EnableSignatureStats.Value;
                foreach (var echo in state.Echoes.Values)
                {
                    var factor = echo.CurrentFactor;
                    if (factor <= 0.0001f)
                    {
                        continue;
                    }

                    activeCount++;
                    // For example, an echo with strength 0.5, factor 0.8 and base health 40 adds
                    // 16, and one with strength 1, factor 0.5 and base health 20 adds 10, giving a
                    // flat MaxHealth bonus of 26.
                    var contribution = echo.LongTermStrength * factor;

                    totalMaxH += echo.EffectiveBaseHealth * contribution;
                    totalMaxS += echo.EffectiveBaseStamina * contribution;
                    totalMaxE += echo.EffectiveBaseEitr * contribution;

                    // Base health, stamina and eitr have already been added at this point, so
                    // echoes keep their vital bonuses even when signature stats are disabled.
                    if (!sigEnabled || !echo.SignatureStat.HasValue || Mathf.Abs(echo.BaseSignatureValue) <= 0.0001f)
                    {
                        continue;
                    }

                    var stat = echo.SignatureStat.Value;
                    var statContribution = echo.BaseSignatureValue * contribution;
                    if (Mathf.Abs(statContribution) <= 0.0001f)
                    {
                        continue;
                    }

                    // Resistance contributions multiply instead of adding. Contributions of 0.3
                    // and 0.5 give 0.7 × 0.5 = 0.35. A single contribution of 0.9 is clamped to
                    // 0.2, and a negative one is clamped to 1, meaning no change.
                    if (NutritionStatHelper.IsResistanceStat(stat))
                    {
                        var prevMult = _echoResistanceMultScratch.TryGetValue(stat, out var storedMult) ? storedMult : 1f;
                        var resistanceDropMult = Mathf.Clamp(1f - statContribution, 0.2f, 1f);
                        _echoResistanceMultScratch[stat] = prevMult * resistanceDropMult;
                    }
                    else
                    {
                        _echoStatSumScratch.TryGetValue(stat, out var prevSum);
                        _echoStatSumScratch[stat] = prevSum + statContribution;
                    }
                }

                if (activeCount > 0)
                {
                    // The count covers only echoes whose factor was above the cutoff, and the
                    // label is shared by every echo modifier built in this pass.
                    var displayName = activeCount == 1
                        ? "Nourishment (1 dish)"
                        : $"Nourishment ({activeCount} dishes)";

                    // Totals of 0.01 or less are dropped, so echoes that have nearly faded do not
                    // leave tiny flat modifiers behind.
                    if (totalMaxH > 0.01f)
                    {
                        _echoModsScratch.Add(StatModifier.Flat(CharacterStats.MaxHealth, totalMaxH, displayName, null, EchoesOwnerKey));
                    }
                    if (totalMaxS > 0.01f)
                    {
                        _echoModsScratch.Add(StatModifier.Flat(CharacterStats.MaxStamina, totalMaxS, displayName, null, EchoesOwnerKey));
                    }
                    if (totalMaxE > 0.01f)
                    {
                        _echoModsScratch.Add(StatModifier.Flat(CharacterStats.MaxEitr, totalMaxE, displayName, null, EchoesOwnerKey));
                    }

                    foreach (var kvp in _echoStatSumScratch)
                    {
                        var mod = NutritionStatHelper.CreateModifier(kvp.Key, kvp.Value, displayName, EchoesOwnerKey);
                        if (mod != null)
                        {
                            _echoModsScratch.Add(mod);
                        }
                    }

                    foreach (var kvp in _echoResistanceMultScratch)
                    {
                        var mod = NutritionStatHelper.CreateResistanceMultiplierModifier(kvp.Key, kvp.Value, displayName, EchoesOwnerKey);
                        if (mod != null)
                        {
                            _echoModsScratch.Add(mod);
                        }
                    }
                }
            }

            // Also called with an empty list, which removes the echo modifiers once the last echo
            // expires or when echoes are disabled.
            CharacterStatManager.ReplaceModifiersByOwner(player, EchoesOwnerKey, _echoModsScratch);

            if (refreshVitals)
            {
                RefreshPlayerVitals(player);
            }
        }

        /// <summary>
        /// Calls VanillaFoodAdapter.SyncFood first, then reads the combined maxima from the stat
        /// manager and pushes them to the player without the second-argument flag. Max eitr is
        /// pushed only when the reflected delegate was bound.
        /// </summary>
        internal static void RefreshPlayerVitals(Player player)
        {
            if (player == null)
            {
                return;
            }

            VanillaFoodAdapter.SyncFood(player);

            var h = CharacterStatManager.GetStat(player, CharacterStatType.MaxHealth);
            var s = CharacterStatManager.GetStat(player, CharacterStatType.MaxStamina);
            var e = CharacterStatManager.GetStat(player, CharacterStatType.MaxEitr);

            player.SetMaxHealth(h, false);
            player.SetMaxStamina(s, false);
            _setMaxEitrDelegate?.Invoke(player, e, false);
        }

        /// <summary>
        /// Echoes whose prefab has no profile are left untouched. Base vitals are refreshed only
        /// when ObjectDB still has the item, while signature and strength are refreshed whenever
        /// the profile exists. Remaining time and max duration are never changed here.
        /// </summary>
        private static void RefreshEchoBaseSnapshotsFromCatalog(PlayerNutritionState state)
        {
            if (state.Echoes.Count == 0 || ObjectDB.instance == null)
            {
                return;
            }

            foreach (var kvp in state.Echoes)
            {
                var echo = kvp.Value;
                if (!FoodCatalog.TryGetProfile(echo.PrefabName, out var profile))
                {
                    continue;
                }

                var prefab = ObjectDB.instance.GetItemPrefab(echo.PrefabName);
                var item = prefab != null ? prefab.GetComponent<ItemDrop>() : null;
                if (item?.m_itemData?.m_shared != null)
                {
                    FoodModifierRegistry.EvaluateBaseValues(item.m_itemData, out var baseH, out var baseS, out var baseE, out var _);
                    echo.EffectiveBaseHealth = baseH;
                    echo.EffectiveBaseStamina = baseS;
                    echo.EffectiveBaseEitr = baseE;
                }

                echo.SignatureStat = profile.SignatureStat;
                echo.BaseSignatureValue = FoodCatalog.GetEffectiveSignatureValue(profile);
                echo.LongTermStrength = FoodCatalog.GetEffectiveLongTermStrength(profile);
            }
        }

        /// <summary>
        /// Uses the first non-zero base value among health, stamina and eitr, and returns how much
        /// of it the slot still provides. A food worth 50 health that now gives 30 returns 0.6.
        /// Foods with none of these fall back to remaining time raised to 0.3, and foods with no
        /// burn time return 1.
        /// </summary>
        public static float ComputeActiveFadeRatio(Player.Food food)
        {
            var shared = food?.m_item?.m_shared;
            if (shared == null)
            {
                return 0f;
            }

            if (shared.m_food > 0.0001f)
            {
                return Mathf.Clamp01(food.m_health / shared.m_food);
            }

            if (shared.m_foodStamina > 0.0001f)
            {
                return Mathf.Clamp01(food.m_stamina / shared.m_foodStamina);
            }

            if (shared.m_foodEitr > 0.0001f)
            {
                return Mathf.Clamp01(food.m_eitr / shared.m_foodEitr);
            }

            if (shared.m_foodBurnTime > 0.001f)
            {
                // The 0.3 exponent keeps the ratio high for most of the burn: 900 of 1800 seconds
                // left gives 0.5^0.3 ≈ 0.81.
                return Mathf.Pow(Mathf.Clamp01(food.m_time / shared.m_foodBurnTime), 0.3f);
            }

            return 1f;
        }

        private static float ComputeEchoScaledDt(Player player, float dt)
        {
            // A negative food rate is treated as zero, which freezes echo timers instead of
            // running them backwards.
            var echoScaledDt = dt * Mathf.Max(0f, Game.m_foodRate);
            // The FoodDuration divisor applies only when either of these VikingLib settings is
            // missing or off.
            if (!(VikingLib.Configuration.ModConfig.ModEnabled != null
                && VikingLib.Configuration.ModConfig.ModEnabled.Value
                && VikingLib.Configuration.ModConfig.EnableCharacterStats != null
                && VikingLib.Configuration.ModConfig.EnableCharacterStats.Value))
            {
                // The floor of 0.05 caps the slowdown at 20×. With dt 0.5, food rate 1 and
                // FoodDuration 1.5, the step becomes about 0.333.
                var foodDurationMult = Mathf.Max(0.05f, CharacterStatManager.GetStat(player, CharacterStatType.FoodDuration));
                echoScaledDt /= foodDurationMult;
            }

            return echoScaledDt;
        }

        /// <summary>
        /// Writes the current state as JSON into the player's custom data, replacing the previous
        /// entry. Any exception is logged and swallowed, so a failed save never interrupts
        /// gameplay, but the stored entry is left unchanged.
        /// </summary>
        private static void SaveToCustomData(Player player, PlayerNutritionState state)
        {
            if (player?.m_customData == null)
            {
                return;
            }

            try
            {
                var payload = new PersistedNutritionData();
                foreach (var echo in state.Echoes.Values)
                {
                    // Echoes with 0.1 seconds or less remaining, or with a tiny max duration, are
                    // not written. LoadFromCustomData applies the same 0.1 cutoff.
                    if (echo.RemainingTime <= 0.1f || echo.MaxDuration <= 0.1f)
                    {
                        continue;
                    }

                    payload.Echoes.Add(new PersistedEchoRecord
                    {
                        Prefab = echo.PrefabName,
                        Remaining = echo.RemainingTime,
                        MaxDuration = echo.MaxDuration,
                        BaseHp = echo.EffectiveBaseHealth,
                        BaseStam = echo.EffectiveBaseStamina,
                        BaseEitr = echo.EffectiveBaseEitr,
                        SigStat = echo.SignatureStat.HasValue ? echo.SignatureStat.Value.ToString() : string.Empty,
                        BaseSigVal = echo.BaseSignatureValue,
                        Strength = echo.LongTermStrength
                    });
                }

                foreach (var kvp in state.DigestedCounts)
                {
                    if (kvp.Value <= 0 || string.IsNullOrEmpty(kvp.Key))
                    {
                        continue;
                    }

                    payload.Digested.Add(new PersistedDigestedCount
                    {
                        Prefab = kvp.Key,
                        Count = kvp.Value
                    });
                }

                foreach (var kvp in state.ActiveSlots)
                {
                    if (kvp.Value.EchoLocked)
                    {
                        // Only locked slots are written, so after a load an unlocked serving
                        // simply gets a fresh track from CheckActiveSlotsForLockIn.
                        payload.LockedActiveSlots.Add(kvp.Key);
                    }
                }

                // JsonUtility only serializes public or [SerializeField] fields of [Serializable]
                // types, so the persisted record classes must keep that shape.
                var encoded = JsonUtility.ToJson(payload, false);
                player.m_customData[CustomDataKey] = encoded;

                if (payload.Echoes.Count > 0 || payload.Digested.Count > 0 || payload.LockedActiveSlots.Count > 0)
                {
                    Plugin.Log.LogInfo($"[VikingNutrition] SaveToCustomData: {payload.Echoes.Count} nourishment(s), {payload.Digested.Count} digested dish(es), {payload.LockedActiveSlots.Count} locked slot(s) ({encoded.Length} chars).");
                }
            }
            catch (Exception ex)
            {
                Plugin.Log.LogWarning($"[VikingNutrition] Failed to persist nutrition state: {ex.Message}");
            }
        }

        /// <summary>
        /// Marks the state as loaded and empties it before reading anything. A missing entry, bad
        /// JSON or a throw therefore leaves an empty or partial state that is not retried lazily.
        /// Entries added before a throw are kept.
        /// </summary>
        private static void LoadFromCustomData(Player player, PlayerNutritionState state)
        {
            state.IsLoadedFromCustomData = true;
            state.Echoes.Clear();
            state.DigestedCounts.Clear();
            state.ActiveSlots.Clear();
            if (player?.m_customData == null)
            {
                return;
            }

            if (!player.m_customData.TryGetValue(CustomDataKey, out var raw) || string.IsNullOrWhiteSpace(raw))
            {
                Plugin.Log.LogInfo($"[VikingNutrition] LoadFromCustomData: no '{CustomDataKey}' entry found in m_customData (m_customData.Count={player.m_customData.Count}).");
                return;
            }

            try
            {
                var payload = JsonUtility.FromJson<PersistedNutritionData>(raw);
                if (payload == null)
                {
                    return;
                }

                if (payload.Echoes != null)
                {
                    for (int i = 0; i < payload.Echoes.Count; i++)
                    {
                        var record = payload.Echoes[i];
                        if (record == null || string.IsNullOrEmpty(record.Prefab))
                        {
                            continue;
                        }

                        // The same 0.1 second cutoff as SaveToCustomData.
                        if (record.Remaining <= 0.1f || record.MaxDuration <= 0.1f)
                        {
                            continue;
                        }

                        // A signature is kept only if its name parses and the helper allows it as
                        // a signature stat. Otherwise the echo is restored without one instead of
                        // being discarded.
                        CharacterStatType? stat = null;
                        if (!string.IsNullOrEmpty(record.SigStat)
                            && Enum.TryParse<CharacterStatType>(record.SigStat, true, out var parsed)
                            && NutritionStatHelper.IsAllowedSignatureStat(parsed))
                        {
                            stat = parsed;
                        }

                        // Values are clamped on the way in: remaining time into [0, max duration],
                        // base vitals to zero or more, and strength into [0, 1]. The base
                        // signature value is used exactly as stored.
                        state.Echoes[record.Prefab] = new LongTermEchoEntry(
                            record.Prefab,
                            Mathf.Clamp(record.Remaining, 0f, record.MaxDuration),
                            record.MaxDuration,
                            Mathf.Max(0f, record.BaseHp),
                            Mathf.Max(0f, record.BaseStam),
                            Mathf.Max(0f, record.BaseEitr),
                            stat,
                            record.BaseSigVal,
                            Mathf.Clamp(record.Strength, 0f, 1f));
                    }
                }

                if (payload.Digested != null)
                {
                    for (int i = 0; i < payload.Digested.Count; i++)
                    {
                        var record = payload.Digested[i];
                        if (record == null || string.IsNullOrEmpty(record.Prefab) || record.Count <= 0)
                        {
                            continue;
                        }

                        state.DigestedCounts[record.Prefab] = record.Count;
                    }
                }

                if (payload.LockedActiveSlots != null)
                {
                    var foods = player.GetFoods();
                    for (int i = 0; i < payload.LockedActiveSlots.Count; i++)
                    {
                        var prefab = payload.LockedActiveSlots[i];
                        if (string.IsNullOrEmpty(prefab))
                        {
                            continue;
                        }

                        // A saved locked prefab that is no longer among the player's foods gets
                        // time 0 and no item. The next lock-in check prunes its track because the
                        // prefab is not active.
                        var currentTime = 0f;
                        ItemDrop.ItemData currentItem = null;
                        if (foods != null)
                        {
                            for (int j = 0; j < foods.Count; j++)
                            {
                                if (string.Equals(FoodCatalog.ResolvePrefabName(foods[j]), prefab, StringComparison.OrdinalIgnoreCase))
                                {
                                    currentTime = foods[j].m_time;
                                    currentItem = foods[j].m_item;
                                    break;
                                }
                            }
                        }

                        var profile = currentItem != null ? FoodCatalog.GetOrClassify(currentItem) : null;
                        // The slot is restored as locked if an echo already exists, or if no echo
                        // could be produced because echoes are disabled, there is no profile or
                        // strength is near zero. Otherwise it starts unlocked: with echoes on,
                        // strength 0.4 and no saved echo, it can lock in again and count another
                        // digestion.
                        var echoLocked = !(ModConfig.EnableLongHorizonEchoes.Value
                            && profile != null
                            && FoodCatalog.GetEffectiveLongTermStrength(profile) > 0.0001f)
                            || state.Echoes.ContainsKey(prefab);

                        state.ActiveSlots[prefab] = new ActiveSlotTrack(prefab, echoLocked, currentTime);
                    }
                }

                // The modifiers are marked dirty so the next sync applies the restored echoes.
                state.ModifiersDirty = true;

                // The achievement count is read only for the log line.
                var achievementCount = AchievementManager.GetUnlockedCount(player);
                Plugin.Log.LogInfo($"[VikingNutrition] LoadFromCustomData: {state.Echoes.Count} nourishment(s), {state.DigestedCounts.Count} digested dish(es), {state.ActiveSlots.Count} locked slot(s), {achievementCount} achievement(s) ({raw.Length} chars).");
            }
            catch (Exception ex)
            {
                Plugin.Log.LogWarning($"[VikingNutrition] Failed to load persisted nutrition state: {ex.Message}");
            }
        }

        private static string LocalizeFoodName(string rawName, string fallbackPrefab)
        {
            // An empty raw name falls back to the humanized prefab name, which may itself be
            // empty.
            if (string.IsNullOrEmpty(rawName))
            {
                return HumanizePrefabName(fallbackPrefab);
            }

            // Only names starting with "$" are passed to localization, and other names are
            // returned unchanged. A localized result that is empty or begins with "[" is rejected,
            // and the raw name is returned instead.
            if (rawName.StartsWith("$", StringComparison.Ordinal) && Localization.instance != null)
            {
                var text = Localization.instance.Localize(rawName);
                if (!string.IsNullOrEmpty(text) && !text.StartsWith("[", StringComparison.Ordinal))
                {
                    return text;
                }
            }

            return rawName;
        }

        private static string HumanizePrefabName(string prefabName)
        {
            if (string.IsNullOrEmpty(prefabName))
            {
                return string.Empty;
            }

            // The extra capacity of six is room for the inserted spaces.
            var chars = new List<char>(prefabName.Length + 6);
            for (int i = 0; i < prefabName.Length; i++)
            {
                var c = prefabName[i];
                // A space is inserted before a capital that follows a non-capital, unless the name
                // written so far already ends in one; "CookedMeat" becomes "Cooked Meat".
                if (i > 0 && char.IsUpper(c) && !char.IsUpper(prefabName[i - 1]) && chars[chars.Count - 1] != ' ')
                {
                    chars.Add(' ');
                }

                // Underscores become spaces, and the check above then avoids doubling them:
                // "Fish_Cooked" becomes "Fish Cooked". Runs of capitals stay together because a
                // capital after a capital gets no space.
                chars.Add(c == '_' ? ' ' : c);
            }

            return new string(chars.ToArray());
        }

        private static Action<Player, float, bool> CreateSetMaxEitrDelegate()
        {
            try
            {
                // Looks only for a method declared on Player with exactly (float, bool)
                // parameters. A missing method returns null without a warning, and only an
                // exception during lookup or binding is logged.
                var method = AccessTools.DeclaredMethod(typeof(Player), "SetMaxEitr", new[] { typeof(float), typeof(bool) });
                if (method != null)
                {
                    // Builds an open-instance delegate whose first argument is the target Player,
                    // which avoids reflection cost on every vitals push.
                    return AccessTools.MethodDelegate<Action<Player, float, bool>>(method);
                }
            }
            catch (Exception ex)
            {
                Plugin.Log.LogWarning($"[VikingNutrition] Could not bind Player.SetMaxEitr delegate: {ex.Message}");
            }

            return null;
        }
    }
}
