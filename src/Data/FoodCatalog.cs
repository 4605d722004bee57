/*
 * Builds and serves a table of food profiles keyed by prefab name, ignoring case. Initialize loads
 * a fixed list of foods, then applies file overrides to matching entries and keeps every override
 * for later. ScanObjectDB and GetOrClassify add profiles for foods not yet in the table: they
 * derive tier, categories, bonus stat and after-effect strength from the item's nutrition values
 * and name, then apply a stored override if one matches. A second map from shared item names to
 * prefab names resolves items that have no drop prefab. The GetEffective methods combine a profile
 * with the mod's settings to produce the final numbers.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using VikingLib.Stats;
using VikingNutrition.Config;

namespace VikingNutrition.Data
{
    /// <summary>
    /// Catalog of food profiles.
    /// - curated base catalog
    /// - JSON food overrides
    /// - auto-classification from ObjectDB foods
    /// </summary>
    public static class FoodCatalog
    {
        /// <summary>
        /// Every profile, keyed by prefab name with any "(Clone)" suffix removed; lookups ignore
        /// case, so "cookedmeat" finds "CookedMeat".
        /// </summary>
        private static readonly Dictionary<string, FoodProfile> _profiles =
            new Dictionary<string, FoodProfile>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Maps an item's shared name to its prefab name, so ResolvePrefabName can still find a key
        /// when an item has no drop prefab. ScanObjectDB, GetOrClassify and the feast registration
        /// fill it. Clear is never called on it, so entries survive ReloadOverrides.
        /// </summary>
        private static readonly Dictionary<string, string> _sharedNameToPrefab =
            new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Every override loaded from file, kept even when no profile matched it yet, so foods
        /// classified later by ScanObjectDB or GetOrClassify still receive their override.
        /// </summary>
        private static readonly Dictionary<string, FoodOverrideStore.FoodOverrideEntry> _overrideEntries =
            new Dictionary<string, FoodOverrideStore.FoodOverrideEntry>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Set by Initialize. The lookup methods test it to build the table lazily on first use.
        /// </summary>
        private static bool _initialized;

        /// <summary>
        /// Reads the table as it stands and does not trigger Initialize, so it is zero before the
        /// first lookup.
        /// </summary>
        public static int Count => _profiles.Count;

        public static void Initialize()
        {
            if (_initialized)
            {
                return;
            }

            // The flag is set before the table is filled, so any nested call to Initialize during
            // population returns at once instead of starting again.
            _initialized = true;
            _profiles.Clear();
            _overrideEntries.Clear();

            // The fixed list must come first, because LoadAndApplyOverrides only rewrites profiles
            // that already exist when it runs.
            PopulateCuratedCatalog();
            LoadAndApplyOverrides();

            if (ModConfig.EnableDebugLogging != null && ModConfig.EnableDebugLogging.Value)
            {
                Plugin.Log.LogInfo(
                    "[VikingNutrition] Initialized curated catalog with " +
                    _profiles.Count + " foods and " +
                    _overrideEntries.Count + " JSON overrides.");
            }
        }

        public static void ReloadOverrides()
        {
            // Both tables are rebuilt from scratch, so overrides removed from the file no longer
            // apply. Profiles already handed out keep whatever values they had.
            _profiles.Clear();
            _overrideEntries.Clear();

            PopulateCuratedCatalog();
            LoadAndApplyOverrides();

            // Clearing dropped every auto-classified food, so the item database is scanned again
            // to restore them, this time with the new overrides. Without a live database they come
            // back one at a time through GetOrClassify.
            if (ObjectDB.instance != null)
            {
                ScanObjectDB(ObjectDB.instance);
            }
        }

        public static void ScanObjectDB(ObjectDB db)
        {
            if (!_initialized)
            {
                Initialize();
            }

            if (db == null || db.m_items == null)
            {
                return;
            }

            // Counts only profiles created in this pass; it is used for the debug log.
            int newProfiles = 0;

            for (int i = 0; i < db.m_items.Count; i++)
            {
                GameObject go = db.m_items[i];
                if (go == null)
                {
                    continue;
                }

                ItemDrop itemDrop = go.GetComponent<ItemDrop>();
                if (itemDrop == null || itemDrop.m_itemData?.m_shared == null)
                {
                    continue;
                }

                ItemDrop.ItemData.SharedData shared = itemDrop.m_itemData.m_shared;
                if (!IsEdibleFood(shared))
                {
                    continue;
                }

                // The key is the prefab's object name with "(Clone)" removed, so it matches names
                // used in the fixed list and in override files.
                string prefabName = StripCloneSuffix(go.name);
                if (string.IsNullOrEmpty(prefabName))
                {
                    continue;
                }

                // The shared-name mapping is refreshed even for foods already in the table, so
                // listed foods can also be resolved by shared name.
                if (!string.IsNullOrEmpty(shared.m_name))
                {
                    _sharedNameToPrefab[shared.m_name] = prefabName;
                }

                // Existing profiles, whether from the fixed list or an earlier scan, are never
                // reclassified. Calling this again only adds foods that are new.
                if (_profiles.ContainsKey(prefabName))
                {
                    continue;
                }

                FoodProfile profile = AutoClassify(prefabName, shared);

                // The override is applied on top of the derived profile, so a file entry can
                // correct any automatic guess.
                if (_overrideEntries.TryGetValue(prefabName, out FoodOverrideStore.FoodOverrideEntry overrideEntry))
                {
                    profile = FoodOverrideStore.ApplyOverride(profile, overrideEntry);
                }

                _profiles[prefabName] = profile;
                newProfiles++;
            }

            // Runs after the loop, so these fixed feast mappings replace any mapping the scan
            // found for the same shared names.
            RegisterKnownFeastSharedNames();

            if (newProfiles > 0 &&
                ModConfig.EnableDebugLogging != null &&
                ModConfig.EnableDebugLogging.Value)
            {
                Plugin.Log.LogInfo(
                    "[VikingNutrition] Auto-classified " +
                    newProfiles + " modded food item(s) from ObjectDB.");
            }
        }

        /// <summary>
        /// An item counts as food when any one of health, stamina or eitr is positive. An item with
        /// only zero or negative values, or with no data, is not food.
        /// </summary>
        public static bool IsEdibleFood(ItemDrop.ItemData.SharedData? shared)
        {
            if (shared == null)
            {
                return false;
            }

            return shared.m_food > 0f ||
                   shared.m_foodStamina > 0f ||
                   shared.m_foodEitr > 0f;
        }

        /// <summary>
        /// Prefers the drop prefab's name. Otherwise it uses the shared-name map, which only knows
        /// items seen by ScanObjectDB, GetOrClassify or the feast list. It returns an empty string,
        /// never null, when both fail.
        /// </summary>
        public static string ResolvePrefabName(ItemDrop.ItemData? item)
        {
            if (item == null)
            {
                return string.Empty;
            }

            if (item.m_dropPrefab != null && !string.IsNullOrEmpty(item.m_dropPrefab.name))
            {
                return StripCloneSuffix(item.m_dropPrefab.name);
            }

            string? sharedName = item.m_shared?.m_name;
            if (!string.IsNullOrEmpty(sharedName) &&
                _sharedNameToPrefab.TryGetValue(sharedName, out string mapped))
            {
                return mapped;
            }

            return string.Empty;
        }

        /// <summary>
        /// An active food entry is resolved by its own name first. Only when that name is empty
        /// does it fall back to the item it came from.
        /// </summary>
        public static string ResolvePrefabName(Player.Food? food)
        {
            if (food == null)
            {
                return string.Empty;
            }

            if (!string.IsNullOrEmpty(food.m_name))
            {
                return StripCloneSuffix(food.m_name);
            }

            return ResolvePrefabName(food.m_item);
        }

        /// <summary>
        /// The input is trimmed and has "(Clone)" removed before lookup, so "Bread(Clone)" finds
        /// "Bread". It triggers Initialize on first use but never classifies anything;
        /// GetOrClassify does that.
        /// </summary>
        public static bool TryGetProfile(string prefabName, out FoodProfile? profile)
        {
            if (!_initialized)
            {
                Initialize();
            }

            if (!string.IsNullOrEmpty(prefabName) &&
                _profiles.TryGetValue(StripCloneSuffix(prefabName), out FoodProfile found))
            {
                profile = found;
                return true;
            }

            profile = null;
            return false;
        }

        /// <summary>
        /// Returns null for anything that is not food. Otherwise it returns the cached profile, or
        /// classifies the item once, caches the result and maps its shared name. Because of the
        /// cache, an override is looked up only the first time a food is seen.
        /// </summary>
        public static FoodProfile? GetOrClassify(ItemDrop.ItemData? item)
        {
            if (!_initialized)
            {
                Initialize();
            }

            ItemDrop.ItemData.SharedData? shared = item?.m_shared;
            if (!IsEdibleFood(shared))
            {
                return null;
            }

            string prefabName = ResolvePrefabName(item);
            // When no prefab can be resolved, the shared name becomes the key, or "UnknownFood" if
            // that is missing too. Every such item with no name then shares one profile.
            if (string.IsNullOrEmpty(prefabName))
            {
                prefabName = shared?.m_name ?? "UnknownFood";
            }

            if (_profiles.TryGetValue(prefabName, out FoodProfile existing))
            {
                return existing;
            }

            FoodProfile profile = AutoClassify(prefabName, shared!);

            if (_overrideEntries.TryGetValue(prefabName, out FoodOverrideStore.FoodOverrideEntry overrideEntry))
            {
                profile = FoodOverrideStore.ApplyOverride(profile, overrideEntry);
            }

            _profiles[prefabName] = profile;

            if (!string.IsNullOrEmpty(shared!.m_name))
            {
                _sharedNameToPrefab[shared.m_name] = prefabName;
            }

            return profile;
        }

        /// <summary>
        /// Returns the live table, not a copy, so callers see later additions, and a reload clears
        /// and refills what they hold.
        /// </summary>
        public static IReadOnlyDictionary<string, FoodProfile> GetAllProfiles()
        {
            if (!_initialized)
            {
                Initialize();
            }

            return _profiles;
        }

        /// <summary>
        /// Yields 1 (no change) for a null profile, or when the mod or biome trimming is off.
        /// Otherwise the order is: a per-profile override value first, then the jerky setting for
        /// jerky, then the biome setting. Each result is floored at 0.1; for example, an override
        /// of 0 becomes 0.1.
        /// </summary>
        public static float GetEffectiveBaseMultiplier(FoodProfile? profile)
        {
            if (profile == null)
            {
                return 1f;
            }

            if (ModConfig.Enabled == null || !ModConfig.Enabled.Value)
            {
                return 1f;
            }

            if (ModConfig.EnableBiomeTrim == null || !ModConfig.EnableBiomeTrim.Value)
            {
                return 1f;
            }

            if (profile.BaseMultiplierOverride.HasValue)
            {
                return Mathf.Max(0.1f, profile.BaseMultiplierOverride.Value);
            }

            if (profile.IsJerky)
            {
                return Mathf.Max(0.1f, ModConfig.JerkyBaseMultiplier.Value);
            }

            return Mathf.Max(0.1f, ModConfig.GetBiomeMultiplier(profile.Biome));
        }

        /// <summary>
        /// Returns 0 when the profile has no long-term strength, when echoes are off, or when the
        /// configured echo strength is 0 or below.
        /// </summary>
        public static float GetEffectiveLongTermStrength(FoodProfile? profile)
        {
            if (profile == null || profile.LongTermStrength <= 0.0001f)
            {
                return 0f;
            }

            if (ModConfig.EnableLongHorizonEchoes == null || !ModConfig.EnableLongHorizonEchoes.Value)
            {
                return 0f;
            }

            float configuredEcho = ModConfig.DefaultEchoStrength != null ? ModConfig.DefaultEchoStrength.Value : 0.10f;
            if (configuredEcho <= 0.0001f)
            {
                return 0f;
            }

            // The configured value is read relative to 0.10, which is the value used when the
            // setting is missing. For example, a setting of 0.15 scales by 1.5, so a feast's 0.13
            // becomes 0.195. Results are clamped to 0..1.
            float normalizedEchoScale = configuredEcho / 0.10f;
            return Mathf.Clamp(profile.LongTermStrength * normalizedEchoScale, 0f, 1f);
        }

        /// <summary>
        /// The profile's strength is not checked here; callers get a duration even for foods whose
        /// echo strength is 0. A burn time of 0.001 or less yields 0.
        /// </summary>
        public static float GetEffectiveEchoDuration(FoodProfile? profile, float baseBurnTime)
        {
            if (baseBurnTime <= 0.001f)
            {
                return 0f;
            }

            float durationScale = ModConfig.DefaultEchoDurationMultiplier != null ? ModConfig.DefaultEchoDurationMultiplier.Value : 8f;
            float categoryScale = profile != null ? profile.LongTermDurationMultiplier : 1f;

            // For example, a burn time of 1200 with the fallback scale of 8 and a category scale
            // of 1 gives 9600. The combined scale is floored at 0.5, so a product of 0.2 still
            // gives 600.
            return baseBurnTime * Mathf.Max(0.5f, durationScale * categoryScale);
        }

        /// <summary>
        /// Yields 0 when the profile has no bonus stat or bonus stats are turned off. A negative
        /// scale setting is treated as 0, not as a sign flip.
        /// </summary>
        public static float GetEffectiveSignatureValue(FoodProfile? profile)
        {
            if (profile == null || !profile.SignatureStat.HasValue)
            {
                return 0f;
            }

            if (ModConfig.EnableSignatureStats == null || !ModConfig.EnableSignatureStats.Value)
            {
                return 0f;
            }

            float signatureScale = ModConfig.SignatureStatScale != null ? ModConfig.SignatureStatScale.Value : 1f;
            return profile.SignatureValue * Mathf.Max(0f, signatureScale);
        }

        /// <summary>
        /// The suffix match is exact and case-sensitive, and the result is trimmed, so "Bread
        /// (Clone)" and "Bread(Clone)" both become "Bread".
        /// </summary>
        private static string StripCloneSuffix(string name)
        {
            if (name.EndsWith("(Clone)", StringComparison.Ordinal))
            {
                return name.Substring(0, name.Length - "(Clone)".Length).Trim();
            }

            return name.Trim();
        }

        private static void LoadAndApplyOverrides()
        {
            List<FoodOverrideStore.FoodOverrideEntry> entries =
                FoodOverrideStore.LoadOverrides();

            // Entries are handled in file order. When one prefab appears twice, the map keeps only
            // the later entry, but a profile that already exists has both entries applied in turn,
            // each on the result of the previous one.
            for (int i = 0; i < entries.Count; i++)
            {
                FoodOverrideStore.FoodOverrideEntry entry = entries[i];

                // Trimmed so that stray spaces in the file still match the trimmed keys used
                // elsewhere.
                string prefab = entry.PrefabName.Trim();
                _overrideEntries[prefab] = entry;

                if (_profiles.TryGetValue(prefab, out FoodProfile existing))
                {
                    _profiles[prefab] = FoodOverrideStore.ApplyOverride(existing, entry);
                }
            }
        }

        /// <summary>
        /// These fixed shared-name mappings let feast items resolve to their prefab even when no
        /// drop prefab or scanned entry provides the name.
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
        /// Guesses a profile from nutrition values and the lowercase prefab name. Negative values
        /// are treated as 0. Raw foods return early with no bonus stat; all others get a stat, a
        /// value scaled by the food's total and tier, and a long-term strength chosen by category.
        /// </summary>
        private static FoodProfile AutoClassify(string prefabName, ItemDrop.ItemData.SharedData shared)
        {
            float food = Mathf.Max(0f, shared.m_food);
            float stam = Mathf.Max(0f, shared.m_foodStamina);
            float eitr = Mathf.Max(0f, shared.m_foodEitr);
            float total = food + stam + eitr;
            float burn = Mathf.Max(0f, shared.m_foodBurnTime);
            string lower = prefabName.ToLowerInvariant();

            // The tier comes only from the health + stamina + eitr total. For example, 30 + 20 +
            // 10 = 60 falls in the 49–64 band, giving BlackForest. Ocean is never chosen here;
            // only the fixed list assigns it.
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

            // A burn time of 2700 or more marks a feast even when the name says nothing.
            if (lower.Contains("feast") || lower.Contains("banquet") || burn >= 2700f)
                cats |= FoodCategoryFlags.Feast;

            // Jerky-style names also get the Meat flag, so they count as meat whatever else the
            // name says.
            if (lower.Contains("jerky") || lower.Contains("ration") || lower.Contains("pemmican"))
                cats |= FoodCategoryFlags.Meat | FoodCategoryFlags.Jerky;

            // Name matching is by substring, so one name can collect several flags, for example
            // both Fish and SoupStew from "fishsoup".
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

            // The eitr flag depends only on the eitr value (15 or more), not on the name.
            if (eitr >= 15f)
                cats |= FoodCategoryFlags.Eitr;

            // Because && binds tighter than ||, this is four alternatives. The first is a weak,
            // short-lived food not marked as soup, baked, feast or jerky. The second is any name
            // starting with "raw". The third is a berry name without a processed-food word. The
            // fourth is a mushroom name without a dish word. For example, "blueberries" is raw
            // while "blueberryjam" is not.
            bool isRaw =
                burn <= 900f &&
                shared.m_foodRegen <= 1f &&
                total <= 65f &&
                (cats & (FoodCategoryFlags.SoupStew | FoodCategoryFlags.Baked | FoodCategoryFlags.Feast | FoodCategoryFlags.Jerky)) == 0 ||
                lower.StartsWith("raw") ||
                lower.Contains("berry") &&
                    !lower.Contains("jam") &&
                    !lower.Contains("pie") &&
                    !lower.Contains("broth") &&
                    !lower.Contains("smoothie") &&
                    !lower.Contains("dricka") &&
                    !lower.Contains("cake") ||
                lower.Contains("mushroom") &&
                    !lower.Contains("soup") &&
                    !lower.Contains("omelette") &&
                    !lower.Contains("stuffed") &&
                    !lower.Contains("shake") &&
                    !lower.Contains("stew");

            if (isRaw)
            {
                cats |= FoodCategoryFlags.Raw;
                // Raw foods get no bonus stat and zero long-term strength, matching the raw
                // entries in the fixed list.
                return new FoodProfile(prefabName, biome, cats, null, 0f, 0f, 1f, null, true);
            }

            // The first matching branch wins, in this order: eitr, fish, jerky, feast, sweet,
            // soup, then the balance of health and stamina. For example, health 40 and stamina 20
            // gives 40 > 25, so ItemCarryWeight, or BlockStaminaUse if baked. When neither side
            // exceeds the other by 25%, it falls back to SneakSpeed.
            CharacterStatType signature =
                (cats & FoodCategoryFlags.Eitr) != 0 ? (eitr >= food ? CharacterStatType.Accuracy : CharacterStatType.BlockStaminaDrain) :
                (cats & FoodCategoryFlags.Fish) != 0 ? CharacterStatType.SwimSpeed :
                (cats & FoodCategoryFlags.Jerky) != 0 ? CharacterStatType.EquipmentAll :
                (cats & FoodCategoryFlags.Feast) != 0 ? CharacterStatType.GatherTools :
                (cats & FoodCategoryFlags.Sweet) != 0 ? CharacterStatType.SneakSpeed :
                (cats & FoodCategoryFlags.SoupStew) != 0 ? (food >= stam ? CharacterStatType.BlockPower : CharacterStatType.EquipmentAll) :
                food > stam * 1.25f ? ((cats & FoodCategoryFlags.Baked) != 0 ? CharacterStatType.BlockStaminaUse : CharacterStatType.ItemCarryWeight) :
                stam > food * 1.25f ? ((cats & FoodCategoryFlags.Baked) != 0 ? CharacterStatType.MountStaminaDrain : CharacterStatType.AttackStaminaUse) :
                CharacterStatType.SneakSpeed;

            // Higher tiers get a smaller factor, so their larger totals do not push every bonus to
            // the top of its range. Ocean shares the BlackForest factor, and DeepNorth or any
            // other value gets 0.60.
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
                default: biomeScale = 0.60f; break;
            }

            // Maps the scaled total onto 0..1. For example, a Mountain food totalling 80 gives 80
            // × 0.75 = 60, so (60 − 25) / 75 ≈ 0.467. Scaled totals of 25 or less give 0, and 100
            // or more give 1.
            float strengthNorm = Mathf.Clamp01((total * biomeScale - 25f) / 75f);

            // BlockStaminaUse is a flat amount from 1.5 to 4.5, and BlockPower runs from 0.1 to
            // 0.35. The rest are small fractions. With 0.467, the default branch gives 0.03 +
            // 0.045 × 0.467 ≈ 0.051.
            float sigVal =
                signature == CharacterStatType.BlockStaminaUse ? Mathf.Lerp(1.5f, 4.5f, strengthNorm) :
                signature == CharacterStatType.BlockPower ? Mathf.Lerp(0.1f, 0.35f, strengthNorm) :
                signature == CharacterStatType.StaggerLimit ||
                signature == CharacterStatType.EquipmentAccumulativeClamp ||
                signature == CharacterStatType.KnockbackForce ? Mathf.Lerp(0.03f, 0.07f, strengthNorm) :
                Mathf.Lerp(0.03f, 0.075f, strengthNorm);

            // Rounds to clean steps: BlockPower to 0.05, BlockStaminaUse to 0.5, the rest to
            // 0.005. For example, 0.051 × 200 = 10.2 rounds to 10, giving 0.05; and 2.9 × 2 = 5.8
            // rounds to 6, giving 3.0.
            sigVal =
                signature == CharacterStatType.BlockPower
                    ? Mathf.Round(sigVal * 20f) / 20f
                    : signature == CharacterStatType.BlockStaminaUse
                        ? Mathf.Round(sigVal * 2f) / 2f
                        : Mathf.Round(sigVal * 200f) / 200f;

            // Feast is checked before Jerky, so a name with both words gets 0.13. These values
            // match the defaults used by the fixed list.
            float ltStrength =
                (cats & FoodCategoryFlags.Feast) != 0 ? 0.13f :
                (cats & FoodCategoryFlags.Jerky) != 0 ? 0.02f :
                0.10f;

            // Profiles from this method always use a long-term duration multiplier of 1.
            return new FoodProfile(prefabName, biome, cats, signature, sigVal, ltStrength, 1f, null, true);
        }

        /// <summary>
        /// A later Add for the same prefab would replace the earlier one. Raw entries pass 0
        /// long-term strength explicitly. Jerky entries pass 0.02 and feast entries 0.13; all
        /// others take the 0.10 default. No entry passes a duration multiplier, so every fixed
        /// profile uses 1.
        /// </summary>
        private static void PopulateCuratedCatalog()
        {
            Add("Raspberry", FoodBiomeTier.Meadows, FoodCategoryFlags.Raw | FoodCategoryFlags.Sweet, null, 0f, 0f);
            Add("Mushroom", FoodBiomeTier.Meadows, FoodCategoryFlags.Raw, null, 0f, 0f);
            Add("Honey", FoodBiomeTier.Meadows, FoodCategoryFlags.Raw | FoodCategoryFlags.Sweet, null, 0f, 0f);
            Add("NeckTailGrilled", FoodBiomeTier.Meadows, FoodCategoryFlags.Meat, CharacterStatType.SwimSpeed, 0.035f);
            Add("CookedMeat", FoodBiomeTier.Meadows, FoodCategoryFlags.Meat, CharacterStatType.ItemCarryWeight, 0.025f);
            Add("CookedDeerMeat", FoodBiomeTier.Meadows, FoodCategoryFlags.Meat, CharacterStatType.MountStaminaDrain, 0.03f);
            Add("CookedEgg", FoodBiomeTier.Meadows, FoodCategoryFlags.Meat, CharacterStatType.BlockPower, 0.10f);
            Add("BoarJerky", FoodBiomeTier.Meadows, FoodCategoryFlags.Meat | FoodCategoryFlags.Jerky, CharacterStatType.EquipmentAll, 0.035f, 0.02f);
            Add("FeastMeadows", FoodBiomeTier.Meadows, FoodCategoryFlags.Meat | FoodCategoryFlags.Sweet | FoodCategoryFlags.Feast, CharacterStatType.Poison, 0.05f, 0.13f);

            Add("Blueberries", FoodBiomeTier.BlackForest, FoodCategoryFlags.Raw | FoodCategoryFlags.Sweet, null, 0f, 0f);
            Add("MushroomYellow", FoodBiomeTier.BlackForest, FoodCategoryFlags.Raw, null, 0f, 0f);
            Add("MushroomBlue", FoodBiomeTier.BlackForest, FoodCategoryFlags.Raw, null, 0f, 0f);
            Add("Carrot", FoodBiomeTier.BlackForest, FoodCategoryFlags.Raw, null, 0f, 0f);
            Add("CookedBjornMeat", FoodBiomeTier.BlackForest, FoodCategoryFlags.Meat, CharacterStatType.GatherHoes, 0.04f);
            Add("PulledBear", FoodBiomeTier.BlackForest, FoodCategoryFlags.Meat, CharacterStatType.BlockStaminaUse, 2.0f);
            Add("MinceMeatSauce", FoodBiomeTier.BlackForest, FoodCategoryFlags.Meat | FoodCategoryFlags.SoupStew, CharacterStatType.ItemCarryWeight, 0.035f);
            Add("QueensJam", FoodBiomeTier.BlackForest, FoodCategoryFlags.Sweet, CharacterStatType.SneakSpeed, 0.04f);
            Add("CarrotSoup", FoodBiomeTier.BlackForest, FoodCategoryFlags.SoupStew, CharacterStatType.EquipmentAll, 0.045f);
            Add("FishCooked", FoodBiomeTier.BlackForest, FoodCategoryFlags.Fish, CharacterStatType.SwimSpeed, 0.045f);
            Add("DeerStew", FoodBiomeTier.BlackForest, FoodCategoryFlags.Meat | FoodCategoryFlags.SoupStew, CharacterStatType.BlockPower, 0.15f);
            Add("FeastBlackforest", FoodBiomeTier.BlackForest, FoodCategoryFlags.Meat | FoodCategoryFlags.SoupStew | FoodCategoryFlags.Feast, CharacterStatType.StaggerLimit, 0.04f, 0.13f);

            Add("SerpentMeatCooked", FoodBiomeTier.Ocean, FoodCategoryFlags.Meat | FoodCategoryFlags.Fish, CharacterStatType.SwimSpeed, 0.06f);
            Add("SerpentStew", FoodBiomeTier.Ocean, FoodCategoryFlags.Fish | FoodCategoryFlags.SoupStew, CharacterStatType.GatherTools, 0.065f);
            Add("FeastOceans", FoodBiomeTier.Ocean, FoodCategoryFlags.Fish | FoodCategoryFlags.Feast, CharacterStatType.SwimSpeed, 0.07f, 0.13f);

            Add("ShocklateSmoothie", FoodBiomeTier.Swamp, FoodCategoryFlags.Sweet, CharacterStatType.MountStaminaDrain, 0.045f);
            Add("BlackSoup", FoodBiomeTier.Swamp, FoodCategoryFlags.Meat | FoodCategoryFlags.SoupStew, CharacterStatType.KnockbackForce, 0.05f);
            Add("TurnipStew", FoodBiomeTier.Swamp, FoodCategoryFlags.Meat | FoodCategoryFlags.SoupStew, CharacterStatType.Poison, 0.055f);
            Add("Sausages", FoodBiomeTier.Swamp, FoodCategoryFlags.Meat, CharacterStatType.ItemCarryWeight, 0.045f);
            Add("FeastSwamps", FoodBiomeTier.Swamp, FoodCategoryFlags.Meat | FoodCategoryFlags.SoupStew | FoodCategoryFlags.Feast, CharacterStatType.KnockbackForce, 0.065f, 0.13f);

            Add("Onion", FoodBiomeTier.Mountain, FoodCategoryFlags.Raw, null, 0f, 0f);
            Add("CookedWolfMeat", FoodBiomeTier.Mountain, FoodCategoryFlags.Meat, CharacterStatType.AttackStaminaUse, 0.04f);
            Add("WolfJerky", FoodBiomeTier.Mountain, FoodCategoryFlags.Meat | FoodCategoryFlags.Jerky, CharacterStatType.EquipmentAll, 0.045f, 0.02f);
            Add("OnionSoup", FoodBiomeTier.Mountain, FoodCategoryFlags.SoupStew, CharacterStatType.SneakSpeed, 0.055f);
            Add("WolfMeatSkewer", FoodBiomeTier.Mountain, FoodCategoryFlags.Meat, CharacterStatType.MovementSpeed, 0.05f);
            Add("VikingCupcake", FoodBiomeTier.Mountain, FoodCategoryFlags.Baked | FoodCategoryFlags.Sweet, CharacterStatType.BlockPower, 0.20f);
            Add("Eyescream", FoodBiomeTier.Mountain, FoodCategoryFlags.Sweet, CharacterStatType.EquipmentAccumulativeClamp, 0.05f);
            Add("FeastMountains", FoodBiomeTier.Mountain, FoodCategoryFlags.Meat | FoodCategoryFlags.Feast, CharacterStatType.GatherHoes, 0.06f, 0.13f);

            Add("Cloudberry", FoodBiomeTier.Plains, FoodCategoryFlags.Raw | FoodCategoryFlags.Sweet, null, 0f, 0f);
            Add("CookedLoxMeat", FoodBiomeTier.Plains, FoodCategoryFlags.Meat, CharacterStatType.BlockStaminaUse, 3.0f);
            Add("Bread", FoodBiomeTier.Plains, FoodCategoryFlags.Baked, CharacterStatType.EquipmentAll, 0.06f);
            Add("FishWraps", FoodBiomeTier.Plains, FoodCategoryFlags.Fish | FoodCategoryFlags.Baked, CharacterStatType.AttackStaminaUse, 0.055f);
            Add("LoxPie", FoodBiomeTier.Plains, FoodCategoryFlags.Meat | FoodCategoryFlags.Baked, CharacterStatType.StaggerLimit, 0.055f);
            Add("BloodPudding", FoodBiomeTier.Plains, FoodCategoryFlags.Meat | FoodCategoryFlags.Baked, CharacterStatType.MountStaminaDrain, 0.055f);
            Add("FeastPlains", FoodBiomeTier.Plains, FoodCategoryFlags.Meat | FoodCategoryFlags.Baked | FoodCategoryFlags.Feast, CharacterStatType.GatherTools, 0.065f, 0.13f);

            Add("RoyalJelly", FoodBiomeTier.Mistlands, FoodCategoryFlags.Raw | FoodCategoryFlags.Sweet, null, 0f, 0f);
            Add("MushroomJotunPuffs", FoodBiomeTier.Mistlands, FoodCategoryFlags.Raw, null, 0f, 0f);
            Add("MushroomMagecap", FoodBiomeTier.Mistlands, FoodCategoryFlags.Raw | FoodCategoryFlags.Eitr, null, 0f, 0f);
            Add("CookedChickenMeat", FoodBiomeTier.Mistlands, FoodCategoryFlags.Meat, CharacterStatType.BlockPower, 0.25f);
            Add("CookedBugMeat", FoodBiomeTier.Mistlands, FoodCategoryFlags.Meat, CharacterStatType.BlockStaminaUse, 3.5f);
            Add("CookedHareMeat", FoodBiomeTier.Mistlands, FoodCategoryFlags.Meat, CharacterStatType.MountStaminaDrain, 0.055f);
            Add("MeatPlatter", FoodBiomeTier.Mistlands, FoodCategoryFlags.Meat | FoodCategoryFlags.Baked, CharacterStatType.ItemCarryWeight, 0.065f);
            Add("HoneyGlazedChicken", FoodBiomeTier.Mistlands, FoodCategoryFlags.Meat | FoodCategoryFlags.Baked | FoodCategoryFlags.Sweet, CharacterStatType.BlockPower, 0.30f);
            Add("Salad", FoodBiomeTier.Mistlands, FoodCategoryFlags.None, CharacterStatType.SneakSpeed, 0.065f);
            Add("MagicallyStuffedShroom", FoodBiomeTier.Mistlands, FoodCategoryFlags.Baked | FoodCategoryFlags.Eitr, CharacterStatType.Accuracy, 0.065f);
            Add("MisthareSupreme", FoodBiomeTier.Mistlands, FoodCategoryFlags.Meat | FoodCategoryFlags.Baked, CharacterStatType.MovementSpeed, 0.065f);
            Add("MushroomOmelette", FoodBiomeTier.Mistlands, FoodCategoryFlags.Baked, CharacterStatType.Poison, 0.07f);
            Add("FishAndBread", FoodBiomeTier.Mistlands, FoodCategoryFlags.Fish | FoodCategoryFlags.Baked, CharacterStatType.EquipmentAll, 0.07f);
            Add("YggdrasilPorridge", FoodBiomeTier.Mistlands, FoodCategoryFlags.SoupStew | FoodCategoryFlags.Eitr, CharacterStatType.BlockStaminaDrain, 0.065f);
            Add("SeekerAspic", FoodBiomeTier.Mistlands, FoodCategoryFlags.Meat | FoodCategoryFlags.Eitr, CharacterStatType.EquipmentAccumulativeClamp, 0.065f);
            Add("FeastMistlands", FoodBiomeTier.Mistlands, FoodCategoryFlags.Meat | FoodCategoryFlags.Eitr | FoodCategoryFlags.Feast, CharacterStatType.BlockStaminaDrain, 0.075f, 0.13f);

            Add("MushroomSmokePuff", FoodBiomeTier.Ashlands, FoodCategoryFlags.Raw, null, 0f, 0f);
            Add("Fiddleheadfern", FoodBiomeTier.Ashlands, FoodCategoryFlags.Raw, null, 0f, 0f);
            Add("Vineberry", FoodBiomeTier.Ashlands, FoodCategoryFlags.Raw | FoodCategoryFlags.Sweet | FoodCategoryFlags.Eitr, null, 0f, 0f);
            Add("CookedVoltureMeat", FoodBiomeTier.Ashlands, FoodCategoryFlags.Meat, CharacterStatType.MovementSpeed, 0.065f);
            Add("CookedAsksvinMeat", FoodBiomeTier.Ashlands, FoodCategoryFlags.Meat, CharacterStatType.GatherHoes, 0.065f);
            Add("CookedBoneMawSerpentMeat", FoodBiomeTier.Ashlands, FoodCategoryFlags.Meat | FoodCategoryFlags.Fish, CharacterStatType.SwimSpeed, 0.075f);
            Add("SpicyMarmalade", FoodBiomeTier.Ashlands, FoodCategoryFlags.Sweet, CharacterStatType.AttackStaminaUse, 0.065f);
            Add("ScorchingMedley", FoodBiomeTier.Ashlands, FoodCategoryFlags.SoupStew, CharacterStatType.MountStaminaDrain, 0.07f);
            Add("SizzlingBerryBroth", FoodBiomeTier.Ashlands, FoodCategoryFlags.SoupStew | FoodCategoryFlags.Sweet | FoodCategoryFlags.Eitr, CharacterStatType.Accuracy, 0.075f);
            Add("FierySvinstew", FoodBiomeTier.Ashlands, FoodCategoryFlags.Meat | FoodCategoryFlags.SoupStew, CharacterStatType.ItemCarryWeight, 0.075f);
            Add("RoastedCrustPie", FoodBiomeTier.Ashlands, FoodCategoryFlags.Baked, CharacterStatType.SneakSpeed, 0.075f);
            Add("MashedMeat", FoodBiomeTier.Ashlands, FoodCategoryFlags.Meat, CharacterStatType.BlockStaminaUse, 4.5f);
            Add("SparklingShroomshake", FoodBiomeTier.Ashlands, FoodCategoryFlags.Sweet | FoodCategoryFlags.Eitr, CharacterStatType.BlockStaminaDrain, 0.075f);
            Add("PiquantPie", FoodBiomeTier.Ashlands, FoodCategoryFlags.Meat | FoodCategoryFlags.Baked, CharacterStatType.GatherTools, 0.075f);
            Add("MarinatedGreens", FoodBiomeTier.Ashlands, FoodCategoryFlags.Eitr, CharacterStatType.EquipmentAccumulativeClamp, 0.07f);
            Add("FeastAshlands", FoodBiomeTier.Ashlands, FoodCategoryFlags.Meat | FoodCategoryFlags.Eitr | FoodCategoryFlags.Feast, CharacterStatType.StaggerLimit, 0.07f, 0.13f);

            Add("GlowWorm", FoodBiomeTier.DeepNorth, FoodCategoryFlags.Raw, null, 0f, 0f);
            Add("Oat", FoodBiomeTier.DeepNorth, FoodCategoryFlags.Raw, null, 0f, 0f);
            Add("Lingonberry", FoodBiomeTier.DeepNorth, FoodCategoryFlags.Raw | FoodCategoryFlags.Sweet, null, 0f, 0f);
            Add("Kale", FoodBiomeTier.DeepNorth, FoodCategoryFlags.Raw, null, 0f, 0f);
            Add("Poteitr", FoodBiomeTier.DeepNorth, FoodCategoryFlags.Raw | FoodCategoryFlags.Eitr, null, 0f, 0f);
            Add("CookedSealBlubber", FoodBiomeTier.DeepNorth, FoodCategoryFlags.Meat, CharacterStatType.EquipmentAccumulativeClamp, 0.065f);
            Add("CookedMooseMeat", FoodBiomeTier.DeepNorth, FoodCategoryFlags.Meat, CharacterStatType.GatherHoes, 0.07f);
            Add("KaleChips", FoodBiomeTier.DeepNorth, FoodCategoryFlags.Baked, CharacterStatType.EquipmentAll, 0.08f);
            Add("SmokedMooseMeat", FoodBiomeTier.DeepNorth, FoodCategoryFlags.Meat, CharacterStatType.BlockStaminaUse, 5.0f);
            Add("Lingondricka", FoodBiomeTier.DeepNorth, FoodCategoryFlags.Sweet, CharacterStatType.SneakSpeed, 0.08f);
            Add("SmokedFish", FoodBiomeTier.DeepNorth, FoodCategoryFlags.Fish | FoodCategoryFlags.Eitr, CharacterStatType.Accuracy, 0.08f);
            Add("MooseKebab", FoodBiomeTier.DeepNorth, FoodCategoryFlags.Meat, CharacterStatType.ItemCarryWeight, 0.085f);
            Add("OatMilk", FoodBiomeTier.DeepNorth, FoodCategoryFlags.Sweet, CharacterStatType.Poison, 0.085f);
            Add("SealSoup", FoodBiomeTier.DeepNorth, FoodCategoryFlags.Meat | FoodCategoryFlags.SoupStew, CharacterStatType.BlockPower, 0.40f);
            Add("BakedPoteitr", FoodBiomeTier.DeepNorth, FoodCategoryFlags.Baked | FoodCategoryFlags.Eitr, CharacterStatType.BlockStaminaDrain, 0.085f);
            Add("Pancakes", FoodBiomeTier.DeepNorth, FoodCategoryFlags.Baked | FoodCategoryFlags.Sweet, CharacterStatType.MountStaminaDrain, 0.08f);
            Add("MeatballsMashedPoteitr", FoodBiomeTier.DeepNorth, FoodCategoryFlags.Meat | FoodCategoryFlags.Eitr, CharacterStatType.MovementSpeed, 0.085f);
            Add("FishSoup", FoodBiomeTier.DeepNorth, FoodCategoryFlags.Fish | FoodCategoryFlags.SoupStew | FoodCategoryFlags.Eitr, CharacterStatType.SwimSpeed, 0.085f);
            Add("OvenPancake", FoodBiomeTier.DeepNorth, FoodCategoryFlags.Baked | FoodCategoryFlags.Sweet | FoodCategoryFlags.Eitr, CharacterStatType.AttackStaminaUse, 0.08f);
            Add("OatmealLingonberryJam", FoodBiomeTier.DeepNorth, FoodCategoryFlags.SoupStew | FoodCategoryFlags.Sweet | FoodCategoryFlags.Eitr, CharacterStatType.GatherTools, 0.09f);
            Add("FeastDeepNorth", FoodBiomeTier.DeepNorth, FoodCategoryFlags.Meat | FoodCategoryFlags.Eitr | FoodCategoryFlags.Feast, CharacterStatType.EquipmentAccumulativeClamp, 0.075f, 0.13f);
        }

        /// <summary>
        /// Writes straight into the table, replacing any existing profile with that name. The
        /// parameter defaults give every unlisted value the same long-term numbers that
        /// AutoClassify uses for ordinary cooked food.
        /// </summary>
        private static void Add(
            string prefab,
            FoodBiomeTier biome,
            FoodCategoryFlags cats,
            CharacterStatType? sigStat,
            float sigVal,
            float ltStrength = 0.10f,
            float ltDurMult = 1f)
        {
            _profiles[prefab] = new FoodProfile(
                prefab,
                biome,
                cats,
                sigStat,
                sigVal,
                ltStrength,
                ltDurMult);
        }
    }
}
