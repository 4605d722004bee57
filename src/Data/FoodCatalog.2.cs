/*
 * Maps food prefab names to FoodProfile records and turns those profiles into effect values. A
 * hand-written table is built first, JSON override entries from FoodOverrideStore are laid over
 * it, and foods not in the table are classified from their food stats and name keywords, either in
 * bulk by ScanObjectDB or one at a time by GetOrClassify. All state lives in three static
 * case-insensitive dictionaries. Public lookups call Initialize lazily, which builds the table
 * once; ReloadOverrides rebuilds it on demand. The GetEffective* methods read a profile and scale
 * its numbers by ModConfig settings, returning neutral values when the relevant feature is
 * switched off.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VikingLib.Stats;
using VikingNutrition.Config;
using UnityEngine;

namespace VikingNutrition.Data
{
    /// <summary>
    /// Canonical performance matrix: prefab/item name → curated profile.
    /// </summary>
    public static class FoodCatalog
    {
        /// <summary>
        /// Lets Initialize build the table only once. It is set before the work starts, and
        /// ReloadOverrides rebuilds without reading or changing it.
        /// </summary>
        private static bool _initialized;

        /// <summary>
        /// Profiles keyed by prefab name without case, so "cookedmeat" and "CookedMeat" share one
        /// entry. This holds curated, override-modified and auto-classified profiles together.
        /// </summary>
        private static readonly Dictionary<string, FoodProfile> _profiles =
            new Dictionary<string, FoodProfile>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Maps an item's shared name to its prefab name, so ResolvePrefabName can recover a prefab
        /// when an item has no drop prefab. Initialize and ReloadOverrides never clear it, so
        /// mappings survive a reload.
        /// </summary>
        private static readonly Dictionary<string, string> _sharedNameToPrefab =
            new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Override entries keyed by trimmed prefab name. They are kept after loading so that foods
        /// classified later, which were not in the table when overrides were applied, still receive
        /// their override.
        /// </summary>
        private static readonly Dictionary<string, FoodOverrideStore.FoodOverrideEntry> _overrideEntries =
            new Dictionary<string, FoodOverrideStore.FoodOverrideEntry>(StringComparer.OrdinalIgnoreCase);

        public static int Count => _profiles.Count;

        public static void Initialize()
        {
            // Later calls return at once; only the first call builds the table.
            if (_initialized) return;
            _initialized = true;

            // Clearing first means a second build cannot leave stale profiles or override entries
            // behind.
            _profiles.Clear();
            _overrideEntries.Clear();
            // The order matters: the curated table must exist before overrides run so
            // LoadAndApplyOverrides can modify those profiles. Entries for foods not yet present
            // are only stored, for later use.
            PopulateCuratedCatalog();
            LoadAndApplyOverrides();

            // Comparing with true treats a missing config entry the same as a disabled one.
            if (ModConfig.EnableDebugLogging?.Value == true)
                Plugin.Log.LogInfo($"[VikingNutrition] Initialized curated catalog with {_profiles.Count} foods and {_overrideEntries.Count} JSON overrides.");
        }

        /// <summary>Reload JSON overrides and re-initialize profiles with overrides applied.</summary>
        public static void ReloadOverrides()
        {
            // Rebuilds from scratch whether or not Initialize has run. This drops every
            // auto-classified profile, which the ObjectDB rescan below restores.
            _profiles.Clear();
            _overrideEntries.Clear();
            PopulateCuratedCatalog();
            LoadAndApplyOverrides();

            // ObjectDB.instance is null until the game's item database exists; in that case
            // unknown foods are classified later by GetOrClassify or a later scan.
            if (ObjectDB.instance != null)
                ScanObjectDB(ObjectDB.instance);
        }

        /// <summary>Scan ObjectDB for unknown foods and auto-classify them.</summary>
        public static void ScanObjectDB(ObjectDB db)
        {
            // Builds the curated table first so that curated foods found in ObjectDB are kept as
            // they are and not auto-classified.
            if (!_initialized) Initialize();
            if (db == null || db.m_items == null) return;

            int addedCount = 0;
            for (int i = 0; i < db.m_items.Count; i++)
            {
                GameObject go = db.m_items[i];
                if (go == null) continue;

                ItemDrop drop = go.GetComponent<ItemDrop>();
                // Skips entries with no ItemDrop component or no shared item data; the
                // null-conditional chain covers each missing link.
                if (drop?.m_itemData?.m_shared == null) continue;

                ItemDrop.ItemData.SharedData shared = drop.m_itemData.m_shared;
                // Only items with a positive health, stamina or eitr value count as food.
                if (!IsEdibleFood(shared)) continue;

                // Prefab names are stored without the clone suffix, so runtime instances and
                // database prefabs resolve to the same key.
                string normalizedName = StripCloneSuffix(go.name);
                if (string.IsNullOrEmpty(normalizedName)) continue;

                // When several prefabs share one shared name, the last one scanned wins the
                // mapping.
                if (!string.IsNullOrEmpty(shared.m_name))
                    _sharedNameToPrefab[shared.m_name] = normalizedName;

                // Foods that already have a profile, whether curated or classified earlier, are
                // not reclassified. Only new foods are classified, with any stored override
                // applied, and counted.
                if (!_profiles.ContainsKey(normalizedName))
                {
                    FoodProfile profile = AutoClassify(normalizedName, shared);
                    if (_overrideEntries.TryGetValue(normalizedName, out var entry))
                        profile = FoodOverrideStore.ApplyOverride(profile, entry);
                    _profiles[normalizedName] = profile;
                    addedCount++;
                }
            }

            // Runs after the loop, so these fixed feast mappings overwrite whatever the scan
            // stored for the same shared names.
            RegisterKnownFeastSharedNames();

            // Logs only when at least one new profile was added, so repeated scans stay quiet.
            if (addedCount > 0 && ModConfig.EnableDebugLogging?.Value == true)
                Plugin.Log.LogInfo($"[VikingNutrition] Auto-classified {addedCount} modded food item(s) from ObjectDB.");
        }

        /// <summary>
        /// An item is food when any of its three food values is above zero. For example, stamina 20
        /// with health and eitr at 0 still counts. A null input returns false.
        /// </summary>
        public static bool IsEdibleFood(ItemDrop.ItemData.SharedData shared)
        {
            if (shared == null) return false;
            return shared.m_food > 0f || shared.m_foodStamina > 0f || shared.m_foodEitr > 0f;
        }

        /// <summary>
        /// Prefers the drop prefab's name with the clone suffix removed. Otherwise it looks up the
        /// shared-name map, which holds only names seen by a scan, by GetOrClassify or in the feast
        /// list. It returns an empty string when neither source yields a name.
        /// </summary>
        public static string ResolvePrefabName(ItemDrop.ItemData item)
        {
            if (item == null) return string.Empty;

            if (item.m_dropPrefab != null && !string.IsNullOrEmpty(item.m_dropPrefab.name))
                return StripCloneSuffix(item.m_dropPrefab.name);

            string sharedName = item.m_shared?.m_name;
            if (!string.IsNullOrEmpty(sharedName) &&
                _sharedNameToPrefab.TryGetValue(sharedName, out string mapped))
                return mapped;

            return string.Empty;
        }

        /// <summary>
        /// Uses the food entry's own name when present. It falls back to the attached item, which
        /// returns an empty string for a null item.
        /// </summary>
        public static string ResolvePrefabName(Player.Food food)
        {
            if (food == null) return string.Empty;
            if (!string.IsNullOrEmpty(food.m_name))
                return StripCloneSuffix(food.m_name);
            return ResolvePrefabName(food.m_item);
        }

        /// <summary>
        /// The clone suffix is stripped and lookup ignores case, so "CookedMeat (Clone)" finds the
        /// "CookedMeat" profile. A null or empty name gives false with a null profile.
        /// </summary>
        public static bool TryGetProfile(string prefabName, out FoodProfile profile)
        {
            if (!_initialized) Initialize();
            if (!string.IsNullOrEmpty(prefabName) && _profiles.TryGetValue(StripCloneSuffix(prefabName), out profile))
                return true;
            profile = null;
            return false;
        }

        /// <summary>
        /// Returns null for null items and non-food items. Otherwise it returns the cached profile,
        /// or classifies the item, caches the result and maps its shared name, so each food is
        /// classified only once.
        /// </summary>
        public static FoodProfile GetOrClassify(ItemDrop.ItemData item)
        {
            if (!_initialized) Initialize();
            ItemDrop.ItemData.SharedData shared = item?.m_shared;
            if (!IsEdibleFood(shared)) return null;

            string prefab = ResolvePrefabName(item);
            // When no prefab name resolves, the profile is keyed by the shared name itself. If
            // that is also null, all such items share one "UnknownFood" profile.
            if (string.IsNullOrEmpty(prefab))
                prefab = shared.m_name ?? "UnknownFood";

            if (_profiles.TryGetValue(prefab, out FoodProfile existing))
                return existing;

            FoodProfile profile = AutoClassify(prefab, shared);
            if (_overrideEntries.TryGetValue(prefab, out var entry))
                profile = FoodOverrideStore.ApplyOverride(profile, entry);

            _profiles[prefab] = profile;
            if (!string.IsNullOrEmpty(shared.m_name))
                _sharedNameToPrefab[shared.m_name] = prefab;
            return profile;
        }

        /// <summary>
        /// Returns the live dictionary behind a read-only interface, so profiles added later by
        /// scans or GetOrClassify show up in it.
        /// </summary>
        public static IReadOnlyDictionary<string, FoodProfile> GetAllProfiles()
        {
            if (!_initialized) Initialize();
            return _profiles;
        }

        /// <summary>
        /// Returns 1 when the profile is null or when the mod or biome trim is off. Otherwise it
        /// uses the profile's own override first, then the jerky setting, then the biome setting.
        /// Each result is floored at 0.1, so an override of 0.05 yields 0.1.
        /// </summary>
        public static float GetEffectiveBaseMultiplier(FoodProfile profile)
        {
            if (profile == null) return 1f;
            if (ModConfig.Enabled?.Value != true) return 1f;
            if (ModConfig.EnableBiomeTrim?.Value != true) return 1f;

            if (profile.BaseMultiplierOverride.HasValue)
                return Mathf.Max(0.1f, profile.BaseMultiplierOverride.Value);
            if (profile.IsJerky)
                return Mathf.Max(0.1f, ModConfig.JerkyBaseMultiplier.Value);

            return Mathf.Max(0.1f, ModConfig.GetBiomeMultiplier(profile.Biome));
        }

        /// <summary>
        /// Scales the profile's strength by the configured global value relative to the 0.10
        /// default. For example, a feast at 0.13 with a global of 0.20 gets scale 2 and returns
        /// 0.26. Results are clamped to 0..1. It returns 0 for near-zero strengths, when echoes are
        /// off, or when the global value is near zero.
        /// </summary>
        public static float GetEffectiveLongTermStrength(FoodProfile profile)
        {
            if (profile == null || profile.LongTermStrength <= 0.0001f) return 0f;
            if (ModConfig.EnableLongHorizonEchoes?.Value != true) return 0f;

            // A missing config entry falls back to 0.10, which gives a scale of exactly 1, so
            // profile strengths pass through unchanged.
            float global = ModConfig.DefaultEchoStrength?.Value ?? 0.10f;
            if (global <= 0.0001f) return 0f;

            const float DefaultEchoStrength = 0.10f;
            float scale = global / DefaultEchoStrength;
            return Mathf.Clamp(profile.LongTermStrength * scale, 0f, 1f);
        }

        /// <summary>
        /// Multiplies the burn time by the global and per-food multipliers, which together are
        /// floored at 0.5. For example, a burn of 1800 with global 8 and per-food 1 gives 14400,
        /// while a product of 0.2 still gives 900. A burn time of 0.001 or less returns 0, and a
        /// null profile uses per-food 1.
        /// </summary>
        public static float GetEffectiveEchoDuration(FoodProfile profile, float baseBurnTime)
        {
            if (baseBurnTime <= 0.001f) return 0f;
            float globalMult = ModConfig.DefaultEchoDurationMultiplier?.Value ?? 8f;
            float perFoodMult = profile != null ? profile.LongTermDurationMultiplier : 1f;
            return baseBurnTime * Mathf.Max(0.5f, globalMult * perFoodMult);
        }

        /// <summary>
        /// Returns 0 when there is no signature stat or the feature is off. A negative configured
        /// scale is treated as 0 rather than flipping the sign.
        /// </summary>
        public static float GetEffectiveSignatureValue(FoodProfile profile)
        {
            if (profile == null || !profile.SignatureStat.HasValue) return 0f;
            if (ModConfig.EnableSignatureStats?.Value != true) return 0f;

            float scale = ModConfig.SignatureStatScale?.Value ?? 1f;
            return profile.SignatureValue * Mathf.Max(0f, scale);
        }

        /// <summary>
        /// The check is ordinal and case-sensitive, and Trim removes the space before the suffix.
        /// For example, "Bread (Clone)" becomes "Bread". Surrounding whitespace is trimmed in every
        /// case.
        /// </summary>
        private static string StripCloneSuffix(string name)
        {
            // Remove Unity's " (Clone)" suffix from instantiated items.
            if (name.EndsWith("(Clone)", StringComparison.Ordinal))
                return name.Substring(0, name.Length - "(Clone)".Length).Trim();
            return name.Trim();
        }

        private static void LoadAndApplyOverrides()
        {
            // Keys are trimmed before storing. With duplicate names, the last entry is kept for
            // later classification, but for a curated food each duplicate is applied in turn to
            // the result of the one before it.
            List<FoodOverrideStore.FoodOverrideEntry> entries = FoodOverrideStore.LoadOverrides();
            for (int i = 0; i < entries.Count; i++)
            {
                FoodOverrideStore.FoodOverrideEntry entry = entries[i];
                string prefab = entry.PrefabName.Trim();
                _overrideEntries[prefab] = entry;

                if (_profiles.TryGetValue(prefab, out FoodProfile profile))
                    _profiles[prefab] = FoodOverrideStore.ApplyOverride(profile, entry);
            }
        }

        /// <summary>
        /// Fixed shared-name mappings for the feast items, so feasts resolve to their curated
        /// prefab names even when a scan has not mapped them. Existing values are overwritten on
        /// every scan.
        /// </summary>
        private static void RegisterKnownFeastSharedNames()
        {
            _sharedNameToPrefab["$item_feastmeadows"] = "FeastMeadows";
            _sharedNameToPrefab["$item_feastblackforest"] = "FeastBlackforest";
            _sharedNameToPrefab["$item_feastoceans"] = "FeastOceans";
            _sharedNameToPrefab["$item_feastswamps"] = "FeastSwamps";
            _sharedNameToPrefab["$item_feastmountains"] = "FeastMountains";
            _sharedNameToPrefab["$item_feastplains"] = "FeastPlains";
            _sharedNameToPrefab["$item_feastmistlands"] = "FeastMistlands";
            _sharedNameToPrefab["$item_feastashlands"] = "FeastAshlands";
            _sharedNameToPrefab["$item_feastdeepnorth"] = "FeastDeepNorth";
        }

        /// <summary>
        /// Builds a profile from food stats and name keywords alone. Negative stat values count as
        /// 0, and keywords are matched as substrings of the lowercased name.
        /// </summary>
        private static FoodProfile AutoClassify(string prefabName, ItemDrop.ItemData.SharedData shared)
        {
            float health = Mathf.Max(0f, shared.m_food);
            float stamina = Mathf.Max(0f, shared.m_foodStamina);
            float eitr = Mathf.Max(0f, shared.m_foodEitr);
            float total = health + stamina + eitr;
            float burn = Mathf.Max(0f, shared.m_foodBurnTime);
            string lower = prefabName.ToLowerInvariant();

            // The tier comes from the summed health, stamina and eitr. For example, a total of 60
            // lands in BlackForest and 100 in Plains, while anything above 142 is DeepNorth. Ocean
            // is never chosen here.
            FoodBiomeTier biome =
                total <= 48f ? FoodBiomeTier.Meadows :
                total <= 64f ? FoodBiomeTier.BlackForest :
                total <= 76f ? FoodBiomeTier.Swamp :
                total <= 90f ? FoodBiomeTier.Mountain :
                total <= 104f ? FoodBiomeTier.Plains :
                total <= 124f ? FoodBiomeTier.Mistlands :
                total <= 142f ? FoodBiomeTier.Ashlands :
                FoodBiomeTier.DeepNorth;

            FoodCategoryFlags cats = FoodCategoryFlags.None;
            // A burn time of 2700 or more marks a feast even when the name has no feast keyword.
            if (lower.Contains("feast") || lower.Contains("banquet") || burn >= 2700f)
                cats |= FoodCategoryFlags.Feast;
            // Jerky-like names also get the Meat flag, so they count as meat in any later checks
            // on Meat.
            if (lower.Contains("jerky") || lower.Contains("ration") || lower.Contains("pemmican"))
                cats |= FoodCategoryFlags.Meat | FoodCategoryFlags.Jerky;
            if (lower.Contains("fish") || lower.Contains("serpent") || lower.Contains("salmon") ||
                lower.Contains("cod") || lower.Contains("tuna") || lower.Contains("sushi"))
                cats |= FoodCategoryFlags.Fish;
            if (lower.Contains("soup") || lower.Contains("stew") || lower.Contains("broth") ||
                lower.Contains("porridge") || lower.Contains("chowder") || lower.Contains("sauce"))
                cats |= FoodCategoryFlags.SoupStew;
            if (lower.Contains("pie") || lower.Contains("bread") || lower.Contains("cake") ||
                lower.Contains("bun") || lower.Contains("tart") || lower.Contains("wrap") ||
                lower.Contains("baked") || lower.Contains("pancake") || lower.Contains("omelette"))
                cats |= FoodCategoryFlags.Baked;
            if (lower.Contains("jam") || lower.Contains("honey") || lower.Contains("berry") ||
                lower.Contains("sweet") || lower.Contains("smoothie") || lower.Contains("shake") ||
                lower.Contains("candy") || lower.Contains("marmalade") || lower.Contains("cream") ||
                lower.Contains("jelly"))
                cats |= FoodCategoryFlags.Sweet;
            if (lower.Contains("meat") || lower.Contains("steak") || lower.Contains("sausage") ||
                lower.Contains("skewer") || lower.Contains("roast") || lower.Contains("kebab") ||
                lower.Contains("boar") || lower.Contains("deer") || lower.Contains("wolf") ||
                lower.Contains("lox") || lower.Contains("chicken") || lower.Contains("hare") ||
                lower.Contains("bear") || lower.Contains("moose"))
                cats |= FoodCategoryFlags.Meat;
            // Eitr is flagged by amount, not by name: 15 or more sets it.
            if (eitr >= 15f)
                cats |= FoodCategoryFlags.Eitr;

            // A food is raw if any one of four tests passes. The first test needs a short, weak
            // food: burn 900 or less, regen 1 or less, total 65 or less, and no soup, baked, feast
            // or jerky flag. The other tests are a name starting with "raw", a berry name with
            // none of the prepared-dish words, or a mushroom name with none of its dish words.
            bool isRaw =
                (burn <= 900f && shared.m_foodRegen <= 1f && total <= 65f &&
                 (cats & (FoodCategoryFlags.SoupStew | FoodCategoryFlags.Baked |
                          FoodCategoryFlags.Feast | FoodCategoryFlags.Jerky)) == 0) ||
                lower.StartsWith("raw") ||
                (lower.Contains("berry") && !lower.Contains("jam") && !lower.Contains("pie") &&
                 !lower.Contains("broth") && !lower.Contains("smoothie") && !lower.Contains("dricka") &&
                 !lower.Contains("cake")) ||
                (lower.Contains("mushroom") && !lower.Contains("soup") && !lower.Contains("omelette") &&
                 !lower.Contains("stuffed") && !lower.Contains("shake") && !lower.Contains("stew"));

            // Raw foods get the Raw flag, no signature stat and zero long-term strength. This
            // matches the raw entries in the curated table.
            if (isRaw)
            {
                cats |= FoodCategoryFlags.Raw;
                return new FoodProfile(
                    prefabName: prefabName,
                    biome: biome,
                    categories: cats,
                    signatureStat: null,
                    signatureValue: 0f,
                    longTermStrength: 0f,
                    longTermDurationMultiplier: 1f,
                    baseMultiplierOverride: null,
                    isAutoClassified: true);
            }

            // Checks flags in this priority: Eitr, Fish, Jerky, Feast, Sweet, then SoupStew, and
            // after that the health-to-stamina ratio. For example, health 50 and stamina 30 gives
            // 50 > 37.5, so MaxHealth, or BlackMetal if the food is baked. Equal values fall
            // through to AttackSpeed.
            CharacterStatType sigStat =
                (cats & FoodCategoryFlags.Eitr) != 0
                    ? (eitr >= health ? CharacterStatType.AttackStamina : CharacterStatType.MaxEitr)
                : (cats & FoodCategoryFlags.Fish) != 0 ? CharacterStatType.Speed
                : (cats & FoodCategoryFlags.Jerky) != 0 ? CharacterStatType.Carryweight
                : (cats & FoodCategoryFlags.Feast) != 0 ? CharacterStatType.StaminaRegen
                : (cats & FoodCategoryFlags.Sweet) != 0 ? CharacterStatType.AttackSpeed
                : (cats & FoodCategoryFlags.SoupStew) != 0 ? (health >= stamina ? CharacterStatType.Jump : CharacterStatType.Carryweight)
                : health > stamina * 1.25f ? ((cats & FoodCategoryFlags.Baked) != 0 ? CharacterStatType.BlackMetal : CharacterStatType.MaxHealth)
                : stamina > health * 1.25f ? ((cats & FoodCategoryFlags.Baked) != 0 ? CharacterStatType.CriticalDamage : CharacterStatType.MaxStamina)
                : CharacterStatType.AttackSpeed;

            // Higher tiers get a smaller factor, which shrinks their larger totals before
            // interpolation, so late-game foods do not run far past the top of the range.
            float biomeScale;
            switch (biome)
            {
                case FoodBiomeTier.Meadows: biomeScale = 0.85f; break;
                case FoodBiomeTier.BlackForest:
                case FoodBiomeTier.Ocean: biomeScale = 0.82f; break;
                case FoodBiomeTier.Swamp: biomeScale = 0.79f; break;
                case FoodBiomeTier.Mountain: biomeScale = 0.75f; break;
                case FoodBiomeTier.Plains: biomeScale = 0.71f; break;
                case FoodBiomeTier.Mistlands: biomeScale = 0.67f; break;
                case FoodBiomeTier.Ashlands: biomeScale = 0.63f; break;
                default: biomeScale = 0.6f; break;
            }

            // Example: a Plains total of 100 gives 100 × 0.71 = 71, and (71 − 25) / 75 ≈ 0.613.
            // Any scaled total of 25 or less maps to 0, and 100 or more maps to 1.
            float t = Mathf.Clamp01((total * biomeScale - 25f) / 75f);

            // BlackMetal and Jump use their own ranges because their values are on a different
            // scale from the fractional stats.
            float rawSig;
            switch (sigStat)
            {
                case CharacterStatType.BlackMetal:
                    rawSig = Mathf.Lerp(1.5f, 4.5f, t);
                    break;
                case CharacterStatType.Jump:
                    rawSig = Mathf.Lerp(0.10f, 0.35f, t);
                    break;
                case CharacterStatType.SwimSpeed:
                case CharacterStatType.WalkSpeed:
                case CharacterStatType.RunSpeed:
                    rawSig = Mathf.Lerp(0.03f, 0.07f, t);
                    break;
                default:
                    rawSig = Mathf.Lerp(0.03f, 0.075f, t);
                    break;
            }

            // Jump is rounded to steps of 0.05, BlackMetal to steps of 0.5, and the rest to steps
            // of 0.005. For example, the default range at t ≈ 0.613 gives 0.03 + 0.045 × 0.613 ≈
            // 0.0576, which rounds to 0.06.
            float sigVal = sigStat switch
            {
                CharacterStatType.Jump => Mathf.Round(rawSig * 20f) / 20f,
                CharacterStatType.BlackMetal => Mathf.Round(rawSig * 2f) / 2f,
                _ => Mathf.Round(rawSig * 200f) / 200f,
            };

            // These are the same long-term strengths the curated table uses: 0.13 for feasts, 0.02
            // for jerky and 0.10 otherwise. Feast takes priority when a food is both.
            float lt = (cats & FoodCategoryFlags.Feast) != 0 ? 0.13f : (cats & FoodCategoryFlags.Jerky) != 0 ? 0.02f : 0.10f;

            return new FoodProfile(
                prefabName: prefabName,
                biome: biome,
                categories: cats,
                signatureStat: sigStat,
                signatureValue: sigVal,
                longTermStrength: lt,
                longTermDurationMultiplier: 1f,
                baseMultiplierOverride: null,
                isAutoClassified: true);
        }

        /// <summary>
        /// Writes straight into the profile dictionary, so a repeated prefab name replaces the
        /// earlier entry. Long-term strength defaults to 0.10 unless passed, and these profiles are
        /// marked as not auto-classified.
        /// </summary>
        private static void Add(string prefab, FoodBiomeTier biome, FoodCategoryFlags cats,
            CharacterStatType? sigStat, float sigVal,
            float ltStrength = 0.10f, float ltDurMult = 1f)
        {
            _profiles[prefab] = new FoodProfile(
                prefabName: prefab,
                biome: biome,
                categories: cats,
                signatureStat: sigStat,
                signatureValue: sigVal,
                longTermStrength: ltStrength,
                longTermDurationMultiplier: ltDurMult,
                baseMultiplierOverride: null,
                isAutoClassified: false);
        }

        /// <summary>
        /// Raw entries pass 0 long-term strength explicitly, because the default would otherwise
        /// give them 0.10. Feasts pass 0.13 and jerky passes 0.02, matching what AutoClassify
        /// assigns.
        /// </summary>
        private static void PopulateCuratedCatalog()
        {
            // Meadows
            Add("Raspberry", FoodBiomeTier.Meadows, FoodCategoryFlags.Raw | FoodCategoryFlags.Sweet, null, 0f, 0f);
            Add("Mushroom", FoodBiomeTier.Meadows, FoodCategoryFlags.Raw, null, 0f, 0f);
            Add("Honey", FoodBiomeTier.Meadows, FoodCategoryFlags.Raw | FoodCategoryFlags.Sweet, null, 0f, 0f);
            Add("NeckTailGrilled", FoodBiomeTier.Meadows, FoodCategoryFlags.Meat, CharacterStatType.Speed, 0.035f);
            Add("CookedMeat", FoodBiomeTier.Meadows, FoodCategoryFlags.Meat, CharacterStatType.MaxHealth, 0.025f);
            Add("CookedDeerMeat", FoodBiomeTier.Meadows, FoodCategoryFlags.Meat, CharacterStatType.CriticalDamage, 0.030f);
            Add("CookedEgg", FoodBiomeTier.Meadows, FoodCategoryFlags.Meat, CharacterStatType.Jump, 0.10f);
            Add("BoarJerky", FoodBiomeTier.Meadows, FoodCategoryFlags.Meat | FoodCategoryFlags.Jerky, CharacterStatType.Carryweight, 0.035f, 0.02f, 1f);
            Add("FeastMeadows", FoodBiomeTier.Meadows, FoodCategoryFlags.Meat | FoodCategoryFlags.Sweet | FoodCategoryFlags.Feast, CharacterStatType.StaggerResistance, 0.05f, 0.13f, 1f);

            // Black Forest
            Add("Blueberries", FoodBiomeTier.BlackForest, FoodCategoryFlags.Raw | FoodCategoryFlags.Sweet, null, 0f, 0f);
            Add("MushroomYellow", FoodBiomeTier.BlackForest, FoodCategoryFlags.Raw, null, 0f, 0f);
            Add("MushroomBlue", FoodBiomeTier.BlackForest, FoodCategoryFlags.Raw, null, 0f, 0f);
            Add("Carrot", FoodBiomeTier.BlackForest, FoodCategoryFlags.Raw, null, 0f, 0f);
            Add("CookedBjornMeat", FoodBiomeTier.BlackForest, FoodCategoryFlags.Meat, CharacterStatType.HealthRegen, 0.04f);
            // BlackMetal entries use whole or half numbers such as 2 and 3.5, unlike the
            // fractional stats around them.
            Add("PulledBear", FoodBiomeTier.BlackForest, FoodCategoryFlags.Meat, CharacterStatType.BlackMetal, 2f);
            Add("MinceMeatSauce", FoodBiomeTier.BlackForest, FoodCategoryFlags.Meat | FoodCategoryFlags.SoupStew, CharacterStatType.MaxHealth, 0.035f);
            Add("QueensJam", FoodBiomeTier.BlackForest, FoodCategoryFlags.Sweet, CharacterStatType.AttackSpeed, 0.04f);
            Add("CarrotSoup", FoodBiomeTier.BlackForest, FoodCategoryFlags.SoupStew, CharacterStatType.Carryweight, 0.045f);
            Add("FishCooked", FoodBiomeTier.BlackForest, FoodCategoryFlags.Fish, CharacterStatType.Speed, 0.045f);
            Add("DeerStew", FoodBiomeTier.BlackForest, FoodCategoryFlags.Meat | FoodCategoryFlags.SoupStew, CharacterStatType.Jump, 0.15f);
            Add("FeastBlackforest", FoodBiomeTier.BlackForest, FoodCategoryFlags.Meat | FoodCategoryFlags.SoupStew | FoodCategoryFlags.Feast, CharacterStatType.SwimSpeed, 0.04f, 0.13f, 1f);

            // Ocean
            Add("SerpentMeatCooked", FoodBiomeTier.Ocean, FoodCategoryFlags.Meat | FoodCategoryFlags.Fish, CharacterStatType.Speed, 0.06f);
            Add("SerpentStew", FoodBiomeTier.Ocean, FoodCategoryFlags.Fish | FoodCategoryFlags.SoupStew, CharacterStatType.StaminaRegen, 0.065f);
            Add("FeastOceans", FoodBiomeTier.Ocean, FoodCategoryFlags.Fish | FoodCategoryFlags.Feast, CharacterStatType.Speed, 0.07f, 0.13f, 1f);

            // Swamp
            Add("ShocklateSmoothie", FoodBiomeTier.Swamp, FoodCategoryFlags.Sweet, CharacterStatType.CriticalDamage, 0.045f);
            Add("BlackSoup", FoodBiomeTier.Swamp, FoodCategoryFlags.Meat | FoodCategoryFlags.SoupStew, CharacterStatType.RunSpeed, 0.05f);
            Add("TurnipStew", FoodBiomeTier.Swamp, FoodCategoryFlags.Meat | FoodCategoryFlags.SoupStew, CharacterStatType.StaggerResistance, 0.055f);
            Add("Sausages", FoodBiomeTier.Swamp, FoodCategoryFlags.Meat, CharacterStatType.MaxHealth, 0.045f);
            Add("FeastSwamps", FoodBiomeTier.Swamp, FoodCategoryFlags.Meat | FoodCategoryFlags.SoupStew | FoodCategoryFlags.Feast, CharacterStatType.RunSpeed, 0.065f, 0.13f, 1f);

            // Mountain
            Add("Onion", FoodBiomeTier.Mountain, FoodCategoryFlags.Raw, null, 0f, 0f);
            Add("CookedWolfMeat", FoodBiomeTier.Mountain, FoodCategoryFlags.Meat, CharacterStatType.MaxStamina, 0.04f);
            Add("WolfJerky", FoodBiomeTier.Mountain, FoodCategoryFlags.Meat | FoodCategoryFlags.Jerky, CharacterStatType.Carryweight, 0.045f, 0.02f, 1f);
            Add("OnionSoup", FoodBiomeTier.Mountain, FoodCategoryFlags.SoupStew, CharacterStatType.AttackSpeed, 0.055f);
            Add("WolfMeatSkewer", FoodBiomeTier.Mountain, FoodCategoryFlags.Meat, CharacterStatType.Armor, 0.05f);
            Add("VikingCupcake", FoodBiomeTier.Mountain, FoodCategoryFlags.Baked | FoodCategoryFlags.Sweet, CharacterStatType.Jump, 0.20f);
            Add("Eyescream", FoodBiomeTier.Mountain, FoodCategoryFlags.Sweet, CharacterStatType.WalkSpeed, 0.05f);
            Add("FeastMountains", FoodBiomeTier.Mountain, FoodCategoryFlags.Meat | FoodCategoryFlags.Feast, CharacterStatType.HealthRegen, 0.06f, 0.13f, 1f);

            // Plains
            Add("Cloudberry", FoodBiomeTier.Plains, FoodCategoryFlags.Raw | FoodCategoryFlags.Sweet, null, 0f, 0f);
            Add("CookedLoxMeat", FoodBiomeTier.Plains, FoodCategoryFlags.Meat, CharacterStatType.BlackMetal, 3f);
            Add("Bread", FoodBiomeTier.Plains, FoodCategoryFlags.Baked, CharacterStatType.Carryweight, 0.06f);
            Add("FishWraps", FoodBiomeTier.Plains, FoodCategoryFlags.Fish | FoodCategoryFlags.Baked, CharacterStatType.MaxStamina, 0.055f);
            Add("LoxPie", FoodBiomeTier.Plains, FoodCategoryFlags.Meat | FoodCategoryFlags.Baked, CharacterStatType.SwimSpeed, 0.055f);
            Add("BloodPudding", FoodBiomeTier.Plains, FoodCategoryFlags.Meat | FoodCategoryFlags.Baked, CharacterStatType.CriticalDamage, 0.055f);
            Add("FeastPlains", FoodBiomeTier.Plains, FoodCategoryFlags.Meat | FoodCategoryFlags.Baked | FoodCategoryFlags.Feast, CharacterStatType.StaminaRegen, 0.065f, 0.13f, 1f);

            // Mistlands
            Add("RoyalJelly", FoodBiomeTier.Mistlands, FoodCategoryFlags.Raw | FoodCategoryFlags.Sweet, null, 0f, 0f);
            Add("MushroomJotunPuffs", FoodBiomeTier.Mistlands, FoodCategoryFlags.Raw, null, 0f, 0f);
            // Raw entries can carry the Eitr flag while still having no signature stat.
            Add("MushroomMagecap", FoodBiomeTier.Mistlands, FoodCategoryFlags.Raw | FoodCategoryFlags.Eitr, null, 0f, 0f);
            Add("CookedChickenMeat", FoodBiomeTier.Mistlands, FoodCategoryFlags.Meat, CharacterStatType.Jump, 0.25f);
            Add("CookedBugMeat", FoodBiomeTier.Mistlands, FoodCategoryFlags.Meat, CharacterStatType.BlackMetal, 3.5f);
            Add("CookedHareMeat", FoodBiomeTier.Mistlands, FoodCategoryFlags.Meat, CharacterStatType.CriticalDamage, 0.055f);
            Add("MeatPlatter", FoodBiomeTier.Mistlands, FoodCategoryFlags.Meat | FoodCategoryFlags.Baked, CharacterStatType.MaxHealth, 0.065f);
            Add("HoneyGlazedChicken", FoodBiomeTier.Mistlands, FoodCategoryFlags.Meat | FoodCategoryFlags.Baked | FoodCategoryFlags.Sweet, CharacterStatType.Jump, 0.30f);
            // A food with no category flags still gets a signature stat.
            Add("Salad", FoodBiomeTier.Mistlands, FoodCategoryFlags.None, CharacterStatType.AttackSpeed, 0.065f);
            Add("MagicallyStuffedShroom", FoodBiomeTier.Mistlands, FoodCategoryFlags.Baked | FoodCategoryFlags.Eitr, CharacterStatType.AttackStamina, 0.065f);
            Add("MisthareSupreme", FoodBiomeTier.Mistlands, FoodCategoryFlags.Meat | FoodCategoryFlags.Baked, CharacterStatType.Armor, 0.065f);
            Add("MushroomOmelette", FoodBiomeTier.Mistlands, FoodCategoryFlags.Baked, CharacterStatType.StaggerResistance, 0.070f);
            Add("FishAndBread", FoodBiomeTier.Mistlands, FoodCategoryFlags.Fish | FoodCategoryFlags.Baked, CharacterStatType.Carryweight, 0.070f);
            Add("YggdrasilPorridge", FoodBiomeTier.Mistlands, FoodCategoryFlags.SoupStew | FoodCategoryFlags.Eitr, CharacterStatType.MaxEitr, 0.065f);
            Add("SeekerAspic", FoodBiomeTier.Mistlands, FoodCategoryFlags.Meat | FoodCategoryFlags.Eitr, CharacterStatType.WalkSpeed, 0.065f);
            Add("FeastMistlands", FoodBiomeTier.Mistlands, FoodCategoryFlags.Meat | FoodCategoryFlags.Eitr | FoodCategoryFlags.Feast, CharacterStatType.MaxEitr, 0.075f, 0.13f, 1f);

            // Ashlands
            Add("MushroomSmokePuff", FoodBiomeTier.Ashlands, FoodCategoryFlags.Raw, null, 0f, 0f);
            Add("Fiddleheadfern", FoodBiomeTier.Ashlands, FoodCategoryFlags.Raw, null, 0f, 0f);
            Add("Vineberry", FoodBiomeTier.Ashlands, FoodCategoryFlags.Raw | FoodCategoryFlags.Sweet | FoodCategoryFlags.Eitr, null, 0f, 0f);
            Add("CookedVoltureMeat", FoodBiomeTier.Ashlands, FoodCategoryFlags.Meat, CharacterStatType.Armor, 0.065f);
            Add("CookedAsksvinMeat", FoodBiomeTier.Ashlands, FoodCategoryFlags.Meat, CharacterStatType.HealthRegen, 0.065f);
            Add("CookedBoneMawSerpentMeat", FoodBiomeTier.Ashlands, FoodCategoryFlags.Meat | FoodCategoryFlags.Fish, CharacterStatType.Speed, 0.075f);
            Add("SpicyMarmalade", FoodBiomeTier.Ashlands, FoodCategoryFlags.Sweet, CharacterStatType.MaxStamina, 0.065f);
            Add("ScorchingMedley", FoodBiomeTier.Ashlands, FoodCategoryFlags.SoupStew, CharacterStatType.CriticalDamage, 0.070f);
            Add("SizzlingBerryBroth", FoodBiomeTier.Ashlands, FoodCategoryFlags.SoupStew | FoodCategoryFlags.Sweet | FoodCategoryFlags.Eitr, CharacterStatType.AttackStamina, 0.075f);
            Add("FierySvinstew", FoodBiomeTier.Ashlands, FoodCategoryFlags.Meat | FoodCategoryFlags.SoupStew, CharacterStatType.MaxHealth, 0.075f);
            Add("RoastedCrustPie", FoodBiomeTier.Ashlands, FoodCategoryFlags.Baked, CharacterStatType.AttackSpeed, 0.075f);
            Add("MashedMeat", FoodBiomeTier.Ashlands, FoodCategoryFlags.Meat, CharacterStatType.BlackMetal, 4.5f);
            Add("SparklingShroomshake", FoodBiomeTier.Ashlands, FoodCategoryFlags.Sweet | FoodCategoryFlags.Eitr, CharacterStatType.MaxEitr, 0.075f);
            Add("PiquantPie", FoodBiomeTier.Ashlands, FoodCategoryFlags.Meat | FoodCategoryFlags.Baked, CharacterStatType.StaminaRegen, 0.075f);
            Add("MarinatedGreens", FoodBiomeTier.Ashlands, FoodCategoryFlags.Eitr, CharacterStatType.WalkSpeed, 0.070f);
            Add("FeastAshlands", FoodBiomeTier.Ashlands, FoodCategoryFlags.Meat | FoodCategoryFlags.Eitr | FoodCategoryFlags.Feast, CharacterStatType.SwimSpeed, 0.070f, 0.13f, 1f);

            // Deep North
            Add("GlowWorm", FoodBiomeTier.DeepNorth, FoodCategoryFlags.Raw, null, 0f, 0f);
            Add("Oat", FoodBiomeTier.DeepNorth, FoodCategoryFlags.Raw, null, 0f, 0f);
            Add("Lingonberry", FoodBiomeTier.DeepNorth, FoodCategoryFlags.Raw | FoodCategoryFlags.Sweet, null, 0f, 0f);
            Add("Kale", FoodBiomeTier.DeepNorth, FoodCategoryFlags.Raw, null, 0f, 0f);
            Add("Poteitr", FoodBiomeTier.DeepNorth, FoodCategoryFlags.Raw | FoodCategoryFlags.Eitr, null, 0f, 0f);
            Add("CookedSealBlubber", FoodBiomeTier.DeepNorth, FoodCategoryFlags.Meat, CharacterStatType.WalkSpeed, 0.065f);
            Add("CookedMooseMeat", FoodBiomeTier.DeepNorth, FoodCategoryFlags.Meat, CharacterStatType.HealthRegen, 0.070f);
            Add("KaleChips", FoodBiomeTier.DeepNorth, FoodCategoryFlags.Baked, CharacterStatType.Carryweight, 0.080f);
            // This value of 5.0 is above the 4.5 ceiling that AutoClassify can produce for
            // BlackMetal.
            Add("SmokedMooseMeat", FoodBiomeTier.DeepNorth, FoodCategoryFlags.Meat, CharacterStatType.BlackMetal, 5.0f);
            Add("Lingondricka", FoodBiomeTier.DeepNorth, FoodCategoryFlags.Sweet, CharacterStatType.AttackSpeed, 0.080f);
            Add("SmokedFish", FoodBiomeTier.DeepNorth, FoodCategoryFlags.Fish | FoodCategoryFlags.Eitr, CharacterStatType.AttackStamina, 0.080f);
            Add("MooseKebab", FoodBiomeTier.DeepNorth, FoodCategoryFlags.Meat, CharacterStatType.MaxHealth, 0.085f);
            Add("OatMilk", FoodBiomeTier.DeepNorth, FoodCategoryFlags.Sweet, CharacterStatType.StaggerResistance, 0.085f);
            Add("SealSoup", FoodBiomeTier.DeepNorth, FoodCategoryFlags.Meat | FoodCategoryFlags.SoupStew, CharacterStatType.Jump, 0.40f);
            Add("BakedPoteitr", FoodBiomeTier.DeepNorth, FoodCategoryFlags.Baked | FoodCategoryFlags.Eitr, CharacterStatType.MaxEitr, 0.085f);
            Add("Pancakes", FoodBiomeTier.DeepNorth, FoodCategoryFlags.Baked | FoodCategoryFlags.Sweet, CharacterStatType.CriticalDamage, 0.080f);
            Add("MeatballsMashedPoteitr", FoodBiomeTier.DeepNorth, FoodCategoryFlags.Meat | FoodCategoryFlags.Eitr, CharacterStatType.Armor, 0.085f);
            Add("FishSoup", FoodBiomeTier.DeepNorth, FoodCategoryFlags.Fish | FoodCategoryFlags.SoupStew | FoodCategoryFlags.Eitr, CharacterStatType.Speed, 0.085f);
            Add("OvenPancake", FoodBiomeTier.DeepNorth, FoodCategoryFlags.Baked | FoodCategoryFlags.Sweet | FoodCategoryFlags.Eitr, CharacterStatType.MaxStamina, 0.080f);
            Add("OatmealLingonberryJam", FoodBiomeTier.DeepNorth, FoodCategoryFlags.SoupStew | FoodCategoryFlags.Sweet | FoodCategoryFlags.Eitr, CharacterStatType.StaminaRegen, 0.090f);
            // As the last Add call, this entry ends the curated table; every profile added after
            // this point comes from overrides or auto-classification.
            Add("FeastDeepNorth", FoodBiomeTier.DeepNorth, FoodCategoryFlags.Meat | FoodCategoryFlags.Eitr | FoodCategoryFlags.Feast, CharacterStatType.WalkSpeed, 0.075f, 0.13f, 1f);
        }
    }
}
