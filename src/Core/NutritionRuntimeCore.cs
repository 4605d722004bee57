/*
 * Holds the nutrition runtime's data shapes and stat helpers. ActiveMealSnapshot is a read-only
 * view of one active meal for display. LongTermEchoEntry stores an echo's locked-in values and
 * works out its decayed live contribution from the time left. PlayerNutritionState holds the
 * per-player tracking dictionaries and sync flags, and the Persisted classes mirror echoes,
 * digestion counts and locked slots in a serializable form. NutritionStatHelper turns magnitudes
 * into StatModifiers and formats stats and durations as text. Both the snapshot and the echo read
 * ModConfig when a property is accessed, so config changes show up without rebuilding the objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using HarmonyLib;
using UnityEngine;
using VikingLib.Stats;
using VikingNutrition.Config;
using VikingNutrition.Data;

namespace VikingNutrition.Core
{
    /// <summary>
    /// Immutable: every value, including the live fade and signature values, is computed by whoever
    /// builds it. Only DigestionGateProgress is derived here.
    /// </summary>
    public sealed class ActiveMealSnapshot
    {
        public string PrefabName { get; }
        public string DisplayName { get; }
        public Sprite? Icon { get; }
        public float TimeRemaining { get; }
        public float BurnTime { get; }
        public bool IsEchoLocked { get; }

        public float EffectiveHealth { get; }
        public float EffectiveStamina { get; }
        public float EffectiveEitr { get; }

        public float LiveFadeRatio { get; }
        public CharacterStatType? SignatureStat { get; }
        public float BaseSignatureValue { get; }
        public float LiveSignatureValue { get; }

        public FoodProfile Profile { get; }

        /// <summary>
        /// Gives 0–1 progress toward the digestion gate, measured over the part of the burn time
        /// that must pass. Example: BurnTime 1500, TimeRemaining 1125, gate 0.5 gives consumed 0.25
        /// ÷ 0.5 = 0.5. At 750 remaining the progress reaches 1.
        /// </summary>
        public float DigestionGateProgress
        {
            get
            {
                if (IsEchoLocked)
                {
                    return 1f;
                }

                // A burn time near zero would divide by zero below, so it counts as fully
                // digested.
                if (BurnTime <= 0.001f)
                {
                    return 1f;
                }

                // The gate is clamped to 0.05–0.95, and the normalizer is floored at 0.05, so the
                // division below always has a non-zero divisor.
                float gate = Mathf.Clamp(ModConfig.DigestionGatePercent.Value, 0.05f, 0.95f);
                float consumedFraction = Mathf.Clamp01(1f - (TimeRemaining / BurnTime));
                float normalizer = Mathf.Max(0.05f, 1f - gate);

                return Mathf.Clamp01(consumedFraction / normalizer);
            }
        }

        public ActiveMealSnapshot(
            string prefabName,
            string displayName,
            Sprite? icon,
            float timeRemaining,
            float burnTime,
            bool isEchoLocked,
            float effectiveHealth,
            float effectiveStamina,
            float effectiveEitr,
            float liveFadeRatio,
            CharacterStatType? signatureStat,
            float baseSignatureValue,
            float liveSignatureValue,
            FoodProfile profile)
        {
            PrefabName = prefabName;
            DisplayName = displayName;
            Icon = icon;
            TimeRemaining = timeRemaining;
            BurnTime = burnTime;
            IsEchoLocked = isEchoLocked;
            EffectiveHealth = effectiveHealth;
            EffectiveStamina = effectiveStamina;
            EffectiveEitr = effectiveEitr;
            LiveFadeRatio = liveFadeRatio;
            SignatureStat = signatureStat;
            BaseSignatureValue = baseSignatureValue;
            LiveSignatureValue = liveSignatureValue;
            Profile = profile;
        }
    }

    /// <summary>
    /// Only this assembly can change the setters, for example to count down RemainingTime.
    /// PrefabName is fixed once the entry is built.
    /// </summary>
    public sealed class LongTermEchoEntry
    {
        public string PrefabName { get; }
        public float RemainingTime { get; internal set; }
        public float MaxDuration { get; internal set; }
        public float EffectiveBaseHealth { get; internal set; }
        public float EffectiveBaseStamina { get; internal set; }
        public float EffectiveBaseEitr { get; internal set; }
        public CharacterStatType? SignatureStat { get; internal set; }
        public float BaseSignatureValue { get; internal set; }
        public float LongTermStrength { get; internal set; }

        /// <summary>
        /// Linear fraction of time left, for display. Unlike CurrentFactor, it does not apply the
        /// falloff exponent.
        /// </summary>
        public float TimeRatio => MaxDuration <= 0.001f ? 0f : Mathf.Clamp01(RemainingTime / MaxDuration);

        /// <summary>
        /// Multiplier for every live value. Example: 6000 of 12000 s left at exponent 0.3 gives
        /// 0.5^0.3 ≈ 0.81. An expired entry, or one with no duration, gives 0.
        /// </summary>
        public float CurrentFactor
        {
            get
            {
                if (RemainingTime <= 0f || MaxDuration <= 0.001f)
                {
                    return 0f;
                }

                float ratio = Mathf.Clamp01(RemainingTime / MaxDuration);
                // The null check lets this run before ModConfig.Init. The fallback of 0.3 equals
                // the configured default.
                float exponent = ModConfig.EchoFalloffExponent != null ? ModConfig.EchoFalloffExponent.Value : 0.3f;

                // A near-zero exponent means a flat echo: full strength until RemainingTime
                // reaches 0.
                if (exponent <= 0.0001f)
                {
                    return 1f;
                }

                return Mathf.Pow(ratio, exponent);
            }
        }

        /// <summary>
        /// Example: base health 40, strength 0.10 and factor 0.81 give 40 × 0.10 × 0.81 ≈ 3.24
        /// health.
        /// </summary>
        public float LiveHealth => EffectiveBaseHealth * LongTermStrength * CurrentFactor;
        public float LiveStamina => EffectiveBaseStamina * LongTermStrength * CurrentFactor;
        public float LiveEitr => EffectiveBaseEitr * LongTermStrength * CurrentFactor;

        public float LiveSignatureValue
        {
            get
            {
                // With no signature stat the result is 0, even if BaseSignatureValue is non-zero.
                if (!SignatureStat.HasValue)
                {
                    return 0f;
                }

                return BaseSignatureValue * LongTermStrength * CurrentFactor;
            }
        }

        public LongTermEchoEntry(
            string prefabName,
            float remainingTime,
            float maxDuration,
            float effectiveBaseHealth,
            float effectiveBaseStamina,
            float effectiveBaseEitr,
            CharacterStatType? signatureStat,
            float baseSignatureValue,
            float longTermStrength)
        {
            PrefabName = prefabName;
            RemainingTime = remainingTime;
            MaxDuration = maxDuration;
            EffectiveBaseHealth = effectiveBaseHealth;
            EffectiveBaseStamina = effectiveBaseStamina;
            EffectiveBaseEitr = effectiveBaseEitr;
            SignatureStat = signatureStat;
            BaseSignatureValue = baseSignatureValue;
            LongTermStrength = longTermStrength;
        }
    }

    /// <summary>
    /// Mutable per-slot record keyed by prefab in PlayerNutritionState.ActiveSlots. EchoLocked
    /// marks a slot whose meal has already locked in its echo.
    /// </summary>
    internal sealed class ActiveSlotTrack
    {
        public string PrefabName;
        public bool EchoLocked;
        public float LastObservedTime;

        public ActiveSlotTrack(string prefabName, bool echoLocked, float lastObservedTime)
        {
            PrefabName = prefabName;
            EchoLocked = echoLocked;
            LastObservedTime = lastObservedTime;
        }
    }

    internal sealed class PlayerNutritionState
    {
        /// <summary>
        /// All three dictionaries ignore case on prefab names, so names that differ only in case
        /// share one entry.
        /// </summary>
        public readonly Dictionary<string, ActiveSlotTrack> ActiveSlots = new(StringComparer.OrdinalIgnoreCase);
        public readonly Dictionary<string, LongTermEchoEntry> Echoes = new(StringComparer.OrdinalIgnoreCase);
        public readonly Dictionary<string, int> DigestedCounts = new(StringComparer.OrdinalIgnoreCase);

        public bool IsLoadedFromCustomData;
        /// <summary>
        /// Starts true, so a new state reads as needing a modifier sync before any meal has
        /// changed. PersistenceDirty starts false.
        /// </summary>
        public bool ModifiersDirty = true;
        public bool PersistenceDirty;
        public float ModifierSyncAccumulator;
        public float PersistenceSaveAccumulator;
    }

    /// <summary>
    /// Fields are public and the collections start out created, so a new or deserialized object has
    /// no null lists unless the data sets them to null.
    /// </summary>
    [Serializable]
    public sealed class PersistedNutritionData
    {
        /// <summary>
        /// Schema version for the persisted layout. This class only sets its initial value.
        /// </summary>
        public int Version = 1;
        public List<PersistedEchoRecord> Echoes = new();
        public List<PersistedDigestedCount> Digested = new();
        public List<string> LockedActiveSlots = new();
    }

    [Serializable]
    public sealed class PersistedEchoRecord
    {
        public string Prefab = string.Empty;
        public float Remaining;
        public float MaxDuration;
        public float BaseHp;
        public float BaseStam;
        public float BaseEitr;
        /// <summary>
        /// The signature stat is stored as text rather than as the enum, unlike
        /// LongTermEchoEntry.SignatureStat.
        /// </summary>
        public string SigStat = string.Empty;
        public float BaseSigVal;
        public float Strength;
    }

    [Serializable]
    public sealed class PersistedDigestedCount
    {
        public string Prefab = string.Empty;
        public int Count;
    }

    public static class NutritionStatHelper
    {
        /// <summary>
        /// These 17 stats are accepted as food signature stats. MaxHealth, MaxStamina and MaxEitr
        /// are not among them, nor are most single-element resistances.
        /// </summary>
        private static readonly HashSet<CharacterStatType> AllowedSignatureStats = new()
        {
            CharacterStatType.MeleeDamageMultiplier,
            CharacterStatType.RangedDamageMultiplier,
            CharacterStatType.MagicDamageMultiplier,
            CharacterStatType.AttackSpeed,
            CharacterStatType.BossDamageMult,
            CharacterStatType.StaggerPowerMultiplier,
            CharacterStatType.SprintSpeed,
            CharacterStatType.SwimSpeed,
            CharacterStatType.SprintEfficiency,
            CharacterStatType.DamageResistPhysicalMultiplier,
            CharacterStatType.DamageResistElementsMultiplier,
            CharacterStatType.DamageResistPoisonMultiplier,
            CharacterStatType.BodyArmor,
            CharacterStatType.HealthRegen,
            CharacterStatType.StaminaRegen,
            CharacterStatType.EitrRegen,
            CharacterStatType.ToolStaminaEfficiency
        };

        public static bool IsAllowedSignatureStat(CharacterStatType stat) => AllowedSignatureStats.Contains(stat);

        /// <summary>
        /// These 13 resistance stats are treated as damage-taken multipliers. CreateModifier and
        /// CreateResistanceMultiplierModifier both branch on this.
        /// </summary>
        public static bool IsResistanceStat(CharacterStatType stat)
        {
            return stat switch
            {
                CharacterStatType.DamageResistMultiplier or
                CharacterStatType.DamageResistSlashMultiplier or
                CharacterStatType.DamageResistBluntMultiplier or
                CharacterStatType.DamageResistPierceMultiplier or
                CharacterStatType.DamageResistFireMultiplier or
                CharacterStatType.DamageResistFrostMultiplier or
                CharacterStatType.DamageResistLightningMultiplier or
                CharacterStatType.DamageResistElementsMultiplier or
                CharacterStatType.DamageResistPhysicalMultiplier or
                CharacterStatType.DamageResistPoisonMultiplier or
                CharacterStatType.DamageResistSpiritMultiplier or
                CharacterStatType.DamageResistEitrMultiplier or
                CharacterStatType.DamageResistBleedMultiplier => true,
                _ => false,
            };
        }

        /// <summary>
        /// These five stats take absolute amounts rather than fractions. This decides both the Flat
        /// modifier route and the number format. HealthRegen is formatted separately first.
        /// </summary>
        public static bool IsFlatStat(CharacterStatType stat)
        {
            return stat == CharacterStatType.MaxHealth ||
                   stat == CharacterStatType.MaxStamina ||
                   stat == CharacterStatType.MaxEitr ||
                   stat == CharacterStatType.BodyArmor ||
                   stat == CharacterStatType.HealthRegen;
        }

        /// <summary>
        /// Returns null for a magnitude near 0. Resistance stats become a damage-taken multiplier
        /// of 1 − magnitude, clamped to 0.2–1. For example, 0.15 gives 0.85, 0.9 is clamped to 0.2,
        /// and −0.1 is clamped to 1.0, which returns null. Flat stats map to a PhysicalStat Flat
        /// modifier, and everything else becomes an Increased modifier.
        /// </summary>
        public static StatModifier? CreateModifier(CharacterStatType stat, float magnitude, string source, object? owner)
        {
            if (Mathf.Abs(magnitude) <= 0.0001f)
            {
                return null;
            }

            if (IsResistanceStat(stat))
            {
                float clampedResist = Mathf.Clamp(1f - magnitude, 0.2f, 1.0f);
                if (Mathf.Abs(clampedResist - 1f) <= 0.0001f)
                {
                    return null;
                }

                return StatModifier.Multiplier(stat, clampedResist, source, null, owner);
            }

            if (IsFlatStat(stat))
            {
                // Each of the five flat stats has a mapping. A stat without one falls through to
                // the Increased modifier below.
                PhysicalStat? physicalStat = stat switch
                {
                    CharacterStatType.MaxHealth => CharacterStats.MaxHealth,
                    CharacterStatType.MaxStamina => CharacterStats.MaxStamina,
                    CharacterStatType.MaxEitr => CharacterStats.MaxEitr,
                    CharacterStatType.BodyArmor => CharacterStats.BodyArmor,
                    CharacterStatType.HealthRegen => CharacterStats.HealthRegen,
                    _ => null,
                };

                if (physicalStat != null)
                {
                    return StatModifier.Flat(physicalStat, magnitude, source, null, owner);
                }
            }

            return StatModifier.Increased(stat, magnitude, source, null, owner);
        }

        /// <summary>
        /// Takes the damage-taken multiplier directly, so 0.85 means 15% less damage. Stats that
        /// are not resistances, and values that clamp to 1, return null.
        /// </summary>
        public static StatModifier? CreateResistanceMultiplierModifier(CharacterStatType stat, float damageTakenMultiplier, string source, object? owner)
        {
            if (!IsResistanceStat(stat))
            {
                return null;
            }

            float clampedMul = Mathf.Clamp(damageTakenMultiplier, 0.2f, 1.0f);
            if (Mathf.Abs(clampedMul - 1f) <= 0.0001f)
            {
                return null;
            }

            return StatModifier.Multiplier(stat, clampedMul, source, null, owner);
        }

        /// <summary>
        /// Stats without a case fall back to the enum name.
        /// </summary>
        public static string GetDisplayName(CharacterStatType stat)
        {
            return stat switch
            {
                CharacterStatType.MaxHealth => "Max Health",
                CharacterStatType.MaxStamina => "Max Stamina",
                CharacterStatType.MaxEitr => "Max Eitr",
                CharacterStatType.MeleeDamageMultiplier => "Melee Damage",
                CharacterStatType.RangedDamageMultiplier => "Ranged Damage",
                CharacterStatType.MagicDamageMultiplier => "Magic Damage",
                CharacterStatType.AttackSpeed => "Attack Speed",
                CharacterStatType.BossDamageMult => "Boss Damage",
                CharacterStatType.StaggerPowerMultiplier => "Stagger Power",
                CharacterStatType.SprintSpeed => "Sprint Speed",
                CharacterStatType.SwimSpeed => "Swim Speed",
                CharacterStatType.SprintEfficiency => "Sprint Efficiency",
                CharacterStatType.DamageResistPhysicalMultiplier => "Physical Resistance",
                CharacterStatType.DamageResistElementsMultiplier => "Elemental Resistance",
                CharacterStatType.DamageResistPoisonMultiplier => "Poison Resistance",
                CharacterStatType.BodyArmor => "Body Armor",
                CharacterStatType.HealthRegen => "Health Regen",
                CharacterStatType.StaminaRegen => "Stamina Regen",
                CharacterStatType.EitrRegen => "Eitr Regen",
                CharacterStatType.ToolStaminaEfficiency => "Tool Stamina Efficiency",
                CharacterStatType.Homestead_FoodHealthEffectiveness => "Food Health Effectiveness",
                CharacterStatType.Homestead_FoodStaminaEffectiveness => "Food Stamina Effectiveness",
                CharacterStatType.Homestead_FoodEitrEffectiveness => "Food Eitr Effectiveness",
                CharacterStatType.Homestead_FoodRegenEffectiveness => "Food Regen Effectiveness",
                _ => stat.ToString(),
            };
        }

        public static string FormatStatBonus(CharacterStatType stat, float magnitude, bool includeLabel = true)
        {
            string valStr = FormatStatValueOnly(stat, magnitude);

            if (!includeLabel)
            {
                return valStr;
            }

            return $"{valStr} {GetDisplayName(stat)}";
        }

        /// <summary>
        /// HealthRegen is checked before IsFlatStat, so it gets two decimals and "HP/s". Flat
        /// values within 0.05 of a whole number drop their decimals: 4.97 gives "+5", while 4.8
        /// gives "+4.8". Other stats are fractions: 0.15 gives "+15%" and 0.125 gives "+12.5%".
        /// Negative values carry their own minus sign.
        /// </summary>
        public static string FormatStatValueOnly(CharacterStatType stat, float magnitude)
        {
            string sign = magnitude >= 0f ? "+" : "";

            if (stat == CharacterStatType.HealthRegen)
            {
                return $"{sign}{magnitude:0.00} HP/s";
            }

            if (IsFlatStat(stat))
            {
                float rounded = Mathf.Round(magnitude);
                if (Mathf.Abs(magnitude - rounded) < 0.05f)
                {
                    return $"{sign}{rounded:0}";
                }

                return $"{sign}{magnitude:0.0}";
            }

            float percentValue = magnitude * 100f;
            float pctRounded = Mathf.Round(percentValue);
            if (Mathf.Abs(percentValue - pctRounded) < 0.05f)
            {
                return $"{sign}{pctRounded:0}%";
            }

            return $"{sign}{percentValue:0.0}%";
        }

        public static string GetBiomeDisplayName(FoodBiomeTier biome)
        {
            return biome switch
            {
                FoodBiomeTier.Meadows => "Meadows",
                FoodBiomeTier.BlackForest => "Black Forest",
                FoodBiomeTier.Ocean => "Ocean",
                FoodBiomeTier.Swamp => "Swamp",
                FoodBiomeTier.Mountain => "Mountain",
                FoodBiomeTier.Plains => "Plains",
                FoodBiomeTier.Mistlands => "Mistlands",
                FoodBiomeTier.Ashlands => "Ashlands",
                FoodBiomeTier.DeepNorth => "Deep North",
                _ => biome.ToString(),
            };
        }

        /// <summary>
        /// Rounds up to whole seconds. When hours are shown, seconds are dropped: 12000 gives "3h
        /// 20m" and 3600 gives "1h". From 10 minutes up, seconds are also dropped: 125 gives "2m
        /// 5s" and 630 gives "10m". Zero or negative input gives "0s".
        /// </summary>
        public static string FormatDuration(float seconds)
        {
            if (seconds <= 0f)
            {
                return "0s";
            }

            int totalSec = Mathf.CeilToInt(seconds);
            int hours = totalSec / 3600;
            int minutes = (totalSec % 3600) / 60;
            int secs = totalSec % 60;

            if (hours > 0)
            {
                return minutes > 0 ? $"{hours}h {minutes}m" : $"{hours}h";
            }

            if (minutes > 0)
            {
                return secs != 0 && minutes < 10 ? $"{minutes}m {secs}s" : $"{minutes}m";
            }

            return $"{secs}s";
        }
    }
}
