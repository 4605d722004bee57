/*
 * Defines the mod's BepInEx settings in five ordered sections and exposes each entry as a static
 * property for the rest of the mod to read. Init must run once before anything touches these
 * properties; until then every property holds null and reading its Value throws. Each entry goes
 * through the Bind helper, which attaches the section, a display order and an admin-only flag. Any
 * later change to the config file is forwarded to the parameterless OnConfigChanged event.
 * GetBiomeMultiplier turns a food tier into the matching multiplier entry.
 */
using BepInEx.Configuration;
using UnityEngine;
using VikingNutrition.Data;

namespace VikingNutrition.Config
{
    public static class ModConfig
    {
        /// <summary>
        /// Each string is used both as the BepInEx section name and as the Category attribute in
        /// Bind. Renaming one changes where its values are bound, so values saved under the old
        /// name are no longer read.
        /// </summary>
        private const string SectionGeneral = "01 - General";
        private const string SectionBiomeScaling = "02 - Biome Scaling";
        private const string SectionActiveMeals = "03 - Active Meals";
        private const string SectionLongHorizon = "04 - Long Horizon";
        private const string SectionAchievements = "05 - Achievements";

        /// <summary>
        /// Only Init assigns these, through the private setters. The null! initializer only
        /// silences the nullable warning, so each one really is null before Init runs.
        /// </summary>
        public static ConfigEntry<bool> Enabled { get; private set; } = null!;
        public static ConfigEntry<KeyCode> HubHotkey { get; private set; } = null!;
        public static ConfigEntry<bool> ShowUnlockToasts { get; private set; } = null!;
        public static ConfigEntry<bool> EnableDebugLogging { get; private set; } = null!;

        /// <summary>
        /// The toggle comes first, then one multiplier for jerky and one for each biome tier.
        /// GetBiomeMultiplier reads the tier multipliers.
        /// </summary>
        public static ConfigEntry<bool> EnableBiomeTrim { get; private set; } = null!;
        public static ConfigEntry<float> JerkyBaseMultiplier { get; private set; } = null!;
        public static ConfigEntry<float> MeadowsMultiplier { get; private set; } = null!;
        public static ConfigEntry<float> BlackForestMultiplier { get; private set; } = null!;
        public static ConfigEntry<float> OceanMultiplier { get; private set; } = null!;
        public static ConfigEntry<float> SwampMultiplier { get; private set; } = null!;
        public static ConfigEntry<float> MountainMultiplier { get; private set; } = null!;
        public static ConfigEntry<float> PlainsMultiplier { get; private set; } = null!;
        public static ConfigEntry<float> MistlandsMultiplier { get; private set; } = null!;
        public static ConfigEntry<float> AshlandsMultiplier { get; private set; } = null!;
        public static ConfigEntry<float> DeepNorthMultiplier { get; private set; } = null!;

        public static ConfigEntry<bool> EnableSignatureStats { get; private set; } = null!;
        public static ConfigEntry<float> SignatureStatScale { get; private set; } = null!;

        public static ConfigEntry<bool> EnableLongHorizonEchoes { get; private set; } = null!;
        public static ConfigEntry<float> DefaultEchoStrength { get; private set; } = null!;
        public static ConfigEntry<float> DefaultEchoDurationMultiplier { get; private set; } = null!;
        public static ConfigEntry<float> EchoFalloffExponent { get; private set; } = null!;
        public static ConfigEntry<float> DigestionGatePercent { get; private set; } = null!;
        public static ConfigEntry<float> DeathDurationLossPercent { get; private set; } = null!;

        public static ConfigEntry<bool> EnableAchievements { get; private set; } = null!;
        public static ConfigEntry<float> AchievementRewardScale { get; private set; } = null!;
        public static ConfigEntry<float> AchievementRequirementScale { get; private set; } = null!;

        /// <summary>
        /// Raised with no arguments for any changed setting. Subscribers cannot tell which entry
        /// changed and must read again every value they depend on.
        /// </summary>
        public static event System.Action? OnConfigChanged;

        /// <summary>
        /// Binds every entry in turn. Each call also adds another SettingChanged handler, so
        /// calling it twice fires OnConfigChanged twice per change.
        /// </summary>
        public static void Init(ConfigFile config)
        {
            // The number after the description becomes the Order attribute. Higher values are
            // given to the more important entries within each section.
            Enabled = Bind(config, SectionGeneral, "Enabled", true,
                "Master switch to enable or disable all VikingNutrition systems.",
                100, isAdminOnly: true);

            // KeyCode.None is the default and turns the hotkey off.
            HubHotkey = Bind(config, SectionGeneral, "HubHotkey", KeyCode.None,
                "Optional client-side hotkey to jump directly to the Nutrition tab inside VikingHub (None disables direct hotkey).",
                80);

            ShowUnlockToasts = Bind(config, SectionGeneral, "ShowUnlockToasts", true,
                "If true, displays top-left Valheim HUD notifications when Spice of Life achievements unlock.",
                70);

            EnableDebugLogging = Bind(config, SectionGeneral, "EnableDebugLogging", false,
                "If true, logs detailed meal lock-in, echo tick, and auto-classification diagnostics to the BepInEx console.",
                60);

            EnableBiomeTrim = Bind(config, SectionBiomeScaling, "EnableBiomeTrim", true,
                "If true, non-destructively compresses raw vanilla food HP, Stamina, and Eitr pools by biome tier to re-budget power into signature stats, echoes, and achievements.",
                100, isAdminOnly: true);

            // AcceptableValueRange limits every food multiplier to 0.25–1.50. BepInEx clamps
            // values outside that range rather than rejecting them.
            JerkyBaseMultiplier = Bind(config, SectionBiomeScaling, "JerkyBaseMultiplier", 0.95f,
                "Base stat multiplier (x) applied to Jerky ration foods (Boar Jerky, Wolf Jerky, etc.). Default 0.95x keeps jerky punchy short-term.",
                90, new AcceptableValueRange<float>(0.25f, 1.50f), isAdminOnly: true);

            // Example: a Meadows food with 40 raw health at the default 0.85 gives 40 × 0.85 = 34.
            MeadowsMultiplier = Bind(config, SectionBiomeScaling, "MeadowsMultiplier", 0.85f,
                "Base stat multiplier (x) for Meadows tier foods. Default 0.85x (-15% trim).",
                80, new AcceptableValueRange<float>(0.25f, 1.50f), isAdminOnly: true);

            BlackForestMultiplier = Bind(config, SectionBiomeScaling, "BlackForestMultiplier", 0.82f,
                "Base stat multiplier (x) for Black Forest tier foods. Default 0.82x (-18% trim).",
                75, new AcceptableValueRange<float>(0.25f, 1.50f), isAdminOnly: true);

            OceanMultiplier = Bind(config, SectionBiomeScaling, "OceanMultiplier", 0.82f,
                "Base stat multiplier (x) for Ocean tier foods (Serpent Meat, Serpent Stew, Ocean Feast). Default 0.82x (-18% trim).",
                70, new AcceptableValueRange<float>(0.25f, 1.50f), isAdminOnly: true);

            // The defaults shrink with each later tier (0.85 down to 0.60), so later foods lose a
            // larger share of their raw pools.
            SwampMultiplier = Bind(config, SectionBiomeScaling, "SwampMultiplier", 0.79f,
                "Base stat multiplier (x) for Swamp tier foods. Default 0.79x (-21% trim).",
                65, new AcceptableValueRange<float>(0.25f, 1.50f), isAdminOnly: true);

            MountainMultiplier = Bind(config, SectionBiomeScaling, "MountainMultiplier", 0.75f,
                "Base stat multiplier (x) for Mountain tier foods. Default 0.75x (-25% trim).",
                60, new AcceptableValueRange<float>(0.25f, 1.50f), isAdminOnly: true);

            PlainsMultiplier = Bind(config, SectionBiomeScaling, "PlainsMultiplier", 0.71f,
                "Base stat multiplier (x) for Plains tier foods. Default 0.71x (-29% trim).",
                55, new AcceptableValueRange<float>(0.25f, 1.50f), isAdminOnly: true);

            MistlandsMultiplier = Bind(config, SectionBiomeScaling, "MistlandsMultiplier", 0.67f,
                "Base stat multiplier (x) for Mistlands tier foods. Default 0.67x (-33% trim).",
                50, new AcceptableValueRange<float>(0.25f, 1.50f), isAdminOnly: true);

            AshlandsMultiplier = Bind(config, SectionBiomeScaling, "AshlandsMultiplier", 0.63f,
                "Base stat multiplier (x) for Ashlands tier foods. Default 0.63x (-37% trim).",
                45, new AcceptableValueRange<float>(0.25f, 1.50f), isAdminOnly: true);

            // The last of the nine tier entries that GetBiomeMultiplier reads. A new tier needs
            // both an entry here and a case there.
            DeepNorthMultiplier = Bind(config, SectionBiomeScaling, "DeepNorthMultiplier", 0.60f,
                "Base stat multiplier (x) for Deep North tier foods. Default 0.60x (-40% trim).",
                40, new AcceptableValueRange<float>(0.25f, 1.50f), isAdminOnly: true);

            EnableSignatureStats = Bind(config, SectionActiveMeals, "EnableSignatureStats", true,
                "If true, prepared foods grant their 1 curated signature stat while active (fading uniformly alongside the meal).",
                100, isAdminOnly: true);

            // A value of 0 is allowed and brings every signature stat magnitude to zero.
            // CreateModifier then returns no modifier for those stats.
            SignatureStatScale = Bind(config, SectionActiveMeals, "SignatureStatScale", 1.0f,
                "Global scale multiplier (x) applied to all food signature stat magnitudes (both active meals and echoes). Default 1.0x (100%).",
                80, new AcceptableValueRange<float>(0.0f, 3.00f), isAdminOnly: true);

            EnableLongHorizonEchoes = Bind(config, SectionLongHorizon, "EnableLongHorizonEchoes", true,
                "If true, meals that cross the digestion gate lock in a slowly decaying Long-Horizon Echo granting a fraction of their stats over an extended duration.",
                100, isAdminOnly: true);

            // The range stops at 0.50, so an echo carries at most half of a meal's effective
            // stats.
            DefaultEchoStrength = Bind(config, SectionLongHorizon, "DefaultEchoStrength", 0.10f,
                "Baseline strength fraction of a meal's effective stats carried into its Long-Horizon Echo (0.10 = 10%). Scales non-zero per-item echo strengths proportionally.",
                80, new AcceptableValueRange<float>(0.0f, 0.50f), isAdminOnly: true);

            // Worked example: 25 minutes is 1500 s, and 1500 × 8 = 12000 s. FormatDuration(12000)
            // gives "3h 20m".
            DefaultEchoDurationMultiplier = Bind(config, SectionLongHorizon, "DefaultEchoDurationMultiplier", 8.0f,
                "Baseline duration multiplier (x) of a food's normal burn time for Long-Horizon Echoes (8.0x turns a 25m meal into a 3h 20m echo).",
                70, new AcceptableValueRange<float>(1.0f, 24.0f), isAdminOnly: true);

            // LongTermEchoEntry.CurrentFactor reads this value live. At half the time left,
            // 0.5^0.3 ≈ 0.81, while an exponent of 1 gives a straight 0.5.
            EchoFalloffExponent = Bind(config, SectionLongHorizon, "EchoFalloffExponent", 0.30f,
                "Decay falloff exponent for Long-Horizon Echoes: factor = (remaining / max)^p. Default 0.30 matches vanilla Valheim food decay; set 0.0 for flat non-decaying echoes.",
                60, new AcceptableValueRange<float>(0.0f, 2.0f), isAdminOnly: true);

            // The 0.1–0.9 range is narrower than the 0.05–0.95 clamp in DigestionGateProgress, so
            // that clamp only matters if the range is widened.
            DigestionGatePercent = Bind(config, SectionLongHorizon, "DigestionGatePercent", 0.50f,
                "Remaining meal time fraction (0.50 = 50% remaining, matching Valheim's CanEatAgain threshold) at which a meal completes digestion and locks in its echo and achievement credit.",
                50, new AcceptableValueRange<float>(0.1f, 0.9f), isAdminOnly: true);

            // The default of 0 means nothing is lost on death. A value of 1.0 removes all of the
            // remaining echo duration.
            DeathDurationLossPercent = Bind(config, SectionLongHorizon, "DeathDurationLossPercent", 0.0f,
                "Fraction of remaining Long-Horizon Echo duration lost upon player death (0.0 = 0% loss, full persistence; 0.25 = lose 25% remaining duration).",
                40, new AcceptableValueRange<float>(0.0f, 1.0f), isAdminOnly: true);

            EnableAchievements = Bind(config, SectionAchievements, "EnableAchievements", true,
                "If true, enables Spice of Life culinary achievements and their permanent character stat rewards.",
                100, isAdminOnly: true);
            // Like SignatureStatScale, the minimum of 0 lets achievements unlock while granting no
            // stat reward.
            AchievementRewardScale = Bind(config, SectionAchievements, "AchievementRewardScale", 1.0f,
                "Global scale multiplier (x) applied to permanent stat rewards granted by unlocked achievements. Default 1.0x (100%).",
                80, new AcceptableValueRange<float>(0.0f, 3.00f), isAdminOnly: true);
            // The floor is 0.25 rather than 0, unlike the reward scale, so the serving
            // requirements never scale down to nothing.
            AchievementRequirementScale = Bind(config, SectionAchievements, "AchievementRequirementScale", 1.0f,
                "Global scale multiplier (x) applied to serving count requirements for achievements. Default 1.0x (100%).",
                70, new AcceptableValueRange<float>(0.25f, 3.00f), isAdminOnly: true);

            // Any entry change on this ConfigFile is forwarded to OnConfigChanged. The
            // null-conditional call means a change with no subscribers does nothing.
            config.SettingChanged += (_, _) => OnConfigChanged?.Invoke();
        }

        /// <summary>
        /// Reads Value on every call, so a changed multiplier takes effect immediately. An unlisted
        /// tier gets the Meadows multiplier rather than an error.
        /// </summary>
        public static float GetBiomeMultiplier(FoodBiomeTier biome)
        {
            return biome switch
            {
                FoodBiomeTier.Meadows => MeadowsMultiplier.Value,
                FoodBiomeTier.BlackForest => BlackForestMultiplier.Value,
                FoodBiomeTier.Ocean => OceanMultiplier.Value,
                FoodBiomeTier.Swamp => SwampMultiplier.Value,
                FoodBiomeTier.Mountain => MountainMultiplier.Value,
                FoodBiomeTier.Plains => PlainsMultiplier.Value,
                FoodBiomeTier.Mistlands => MistlandsMultiplier.Value,
                FoodBiomeTier.Ashlands => AshlandsMultiplier.Value,
                FoodBiomeTier.DeepNorth => DeepNorthMultiplier.Value,
                _ => MeadowsMultiplier.Value,
            };
        }

        /// <summary>
        /// Wraps config.Bind so that every entry carries the same metadata. The acceptableValues
        /// argument is null for entries without a range, which bool and KeyCode entries always use.
        /// </summary>
        private static ConfigEntry<T> Bind<T>(
            ConfigFile config,
            string section,
            string key,
            T defaultValue,
            string description,
            int order,
            AcceptableValueBase? acceptableValues = null,
            bool isAdminOnly = false)
        {
            // This attributes object from VikingLib goes into the tags of the ConfigDescription,
            // where a config manager UI can read the order, the category and the admin-only flag.
            var attributes = new VikingLib.Configuration.ConfigurationManagerAttributes
            {
                Order = order,
                Category = section,
                IsAdminOnly = isAdminOnly,
            };

            ConfigDescription desc = new(description, acceptableValues, attributes);
            return config.Bind(section, key, defaultValue, desc);
        }
    }
}
