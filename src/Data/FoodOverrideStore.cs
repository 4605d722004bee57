/*
 * Reads per-food overrides from a JSON file in the BepInEx config folder and turns each entry into
 * a changed FoodProfile. LoadOverrides writes a template file when none exists and returns an
 * empty list; otherwise it parses the file with Unity's JsonUtility and keeps the entries that
 * name a prefab. ApplyOverride parses an entry's string and numeric fields, treats empty strings
 * and negative numbers as unset, and passes only the set values to FoodProfile.WithOverride.
 */
using System;
using System.Collections.Generic;
using System.IO;
using BepInEx;
using UnityEngine;
using VikingLib.Stats;
using VikingNutrition.Core;

namespace VikingNutrition.Data
{
    public static class FoodOverrideStore
    {
        public const string FileName = "VikingNutrition_Overrides.json";

        public static string FilePath => Path.Combine(Paths.ConfigPath, FileName);

        public static List<FoodOverrideEntry> LoadOverrides()
        {
            var result = new List<FoodOverrideEntry>();
            // Any read or parse failure is logged as a warning and returns the entries collected
            // so far instead of throwing.
            try
            {
                if (!File.Exists(FilePath))
                {
                    // When the file is missing, a template is written and this call returns no
                    // overrides.
                    WriteTemplateFile();
                    return result;
                }

                string json = File.ReadAllText(FilePath);
                if (string.IsNullOrWhiteSpace(json))
                    return result;

                var fileSchema = JsonUtility.FromJson<OverrideFileSchema>(json);
                if (fileSchema?.Overrides == null)
                    return result;

                foreach (var entry in fileSchema.Overrides)
                {
                    // Null entries and blank prefab names are dropped, while entries that repeat a
                    // name are all kept.
                    if (entry == null || string.IsNullOrWhiteSpace(entry.PrefabName))
                        continue;
                    result.Add(entry);
                }
            }
            catch (Exception ex)
            {
                Plugin.Log.LogWarning($"[VikingNutrition] Failed to read {FileName}: {ex.Message}");
            }

            return result;
        }

        public static FoodProfile ApplyOverride(FoodProfile baseProfile, FoodOverrideEntry entry)
        {
            // Parsing trims the text and ignores case, so 'blackforest ' becomes BlackForest; an
            // unknown name logs a warning and leaves the biome unchanged.
            FoodBiomeTier? biome = null;
            if (!string.IsNullOrWhiteSpace(entry.Biome))
            {
                if (Enum.TryParse(entry.Biome.Trim(), true, out FoodBiomeTier parsedBiome))
                    biome = parsedBiome;
                else
                    Plugin.Log.LogWarning($"[VikingNutrition] Override for '{entry.PrefabName}' has unknown Biome '{entry.Biome}'.");
            }

            FoodCategoryFlags? categories = null;
            if (!string.IsNullOrWhiteSpace(entry.Categories))
            {
                // Enum.TryParse accepts comma-separated flag names such as 'Raw, Jerky' and
                // combines them into one FoodCategoryFlags value.
                if (Enum.TryParse(entry.Categories.Trim(), true, out FoodCategoryFlags parsedCategories))
                    categories = parsedCategories;
                else
                    Plugin.Log.LogWarning($"[VikingNutrition] Override for '{entry.PrefabName}' has unknown Categories '{entry.Categories}'.");
            }

            // A negative value means unset; any other value is clamped to 0.1 through 3.0, so 5
            // becomes 3 and 0 becomes 0.1.
            float? baseOverride = entry.BaseMultiplierOverride >= 0f
                ? Mathf.Clamp(entry.BaseMultiplierOverride, 0.1f, 3.0f)
                : null;

            CharacterStatType? signature = null;
            bool clearSignature = false;
            if (!string.IsNullOrWhiteSpace(entry.SignatureStat))
            {
                string raw = entry.SignatureStat.Trim();
                // 'None' differs from an empty field: it sets clearSignature so WithOverride
                // removes an existing signature stat, while an empty field keeps it.
                if (raw.Equals("None", StringComparison.OrdinalIgnoreCase))
                {
                    clearSignature = true;
                }
                else if (Enum.TryParse(raw, true, out CharacterStatType parsedSignature))
                {
                    // A parsed stat outside the allowed set is ignored with a warning, which
                    // leaves the base profile's signature in place.
                    if (NutritionStatHelper.IsAllowedSignatureStat(parsedSignature))
                        signature = parsedSignature;
                    else
                        Plugin.Log.LogWarning($"[VikingNutrition] Override for '{entry.PrefabName}' requested disallowed SignatureStat '{parsedSignature}'. Ignored.");
                }
                else
                {
                    Plugin.Log.LogWarning($"[VikingNutrition] Override for '{entry.PrefabName}' has unknown SignatureStat '{entry.SignatureStat}'.");
                }
            }

            // Zero counts as set for the value and the strength, but the duration needs a positive
            // number; strength is clamped to 0 through 1 and duration to 0.1 through 10, so a
            // duration of 20 becomes 10.
            float? signatureValue = entry.SignatureValue >= 0f ? entry.SignatureValue : null;
            float? longTermStrength = entry.LongTermStrength >= 0f ? Mathf.Clamp(entry.LongTermStrength, 0f, 1f) : null;
            float? longTermDurationMultiplier = entry.LongTermDurationMultiplier > 0f ? Mathf.Clamp(entry.LongTermDurationMultiplier, 0.1f, 10f) : null;

            // Null arguments make WithOverride keep the base profile's values, and the returned
            // profile is marked as overridden.
            return baseProfile.WithOverride(
                biome: biome,
                categories: categories,
                baseMultiplierOverride: baseOverride,
                signatureStat: signature,
                clearSignatureStat: clearSignature,
                signatureValue: signatureValue,
                longTermStrength: longTermStrength,
                longTermDurationMultiplier: longTermDurationMultiplier);
        }

        private static void WriteTemplateFile()
        {
            try
            {
                Directory.CreateDirectory(Paths.ConfigPath);
                var template = new OverrideFileSchema();
                // Serializes a default schema, so the template is pretty-printed with the notes,
                // version 1 and an empty Overrides list.
                string json = JsonUtility.ToJson(template, true);
                File.WriteAllText(FilePath, json);
            }
            catch (Exception ex)
            {
                Plugin.Log.LogWarning($"[VikingNutrition] Could not write template {FileName}: {ex.Message}");
            }
        }

        [Serializable]
        public sealed class OverrideFileSchema
        {
            public int SchemaVersion = 1;
            public string Notes = "Optional per-food overrides for VikingNutrition. Leave string fields empty or numeric fields at -1 to keep catalog/auto defaults. Valid Biomes: Meadows, BlackForest, Ocean, Swamp, Mountain, Plains, Mistlands, Ashlands, DeepNorth. Valid SignatureStats: None, DamageMelee, DamageRanged, DamageMagic, AttackSpeed, DamageAgainstBosses, StaggerDamage, RunSpeed, SwimSpeed, SprintEfficiency, ResistancePhysical, ResistanceElemental, ResistancePoison, BodyArmor, HealthRegen, StaminaRegen, EitrRegen, ToolStaminaEfficiency.";
            public List<FoodOverrideEntry> Overrides = new List<FoodOverrideEntry>();
        }

        [Serializable]
        public sealed class FoodOverrideEntry
        {
            public string PrefabName = string.Empty;
            public string Biome = string.Empty;
            public string Categories = string.Empty;
            /// <summary>
            /// These -1 defaults are the unset markers that ApplyOverride detects with its &gt;= 0
            /// and &gt; 0 checks.
            /// </summary>
            public float BaseMultiplierOverride = -1f;
            public string SignatureStat = string.Empty;
            public float SignatureValue = -1f;
            public float LongTermStrength = -1f;
            public float LongTermDurationMultiplier = -1f;
        }
    }
}
