/*
 * Holds one food's nutrition settings as an immutable object. Changes are made by building a new
 * profile through WithOverride, which copies every value and replaces only the ones passed in.
 */
using VikingLib.Stats;

namespace VikingNutrition.Data
{
    public sealed class FoodProfile
    {
        public string PrefabName { get; }
        public FoodBiomeTier Biome { get; }
        public FoodCategoryFlags Categories { get; }
        public float? BaseMultiplierOverride { get; }
        public CharacterStatType? SignatureStat { get; }
        public float SignatureValue { get; }
        public float LongTermStrength { get; }
        public float LongTermDurationMultiplier { get; }
        public bool IsAutoClassified { get; }
        public bool IsOverridden { get; }

        /// <summary>
        /// A food counts as trivial raw only when it has the Raw flag and its long-term strength is
        /// at most 0.0001.
        /// </summary>
        public bool IsTrivialRaw => (Categories & FoodCategoryFlags.Raw) != 0
            && LongTermStrength <= 0.0001f;

        public bool IsJerky => (Categories & FoodCategoryFlags.Jerky) != 0;

        public bool IsFeast => (Categories & FoodCategoryFlags.Feast) != 0;

        public FoodProfile(
            string prefabName,
            FoodBiomeTier biome,
            FoodCategoryFlags categories,
            CharacterStatType? signatureStat,
            float signatureValue,
            float longTermStrength = 0.1f,
            float longTermDurationMultiplier = 1f,
            float? baseMultiplierOverride = null,
            bool isAutoClassified = false,
            bool isOverridden = false)
        {
            PrefabName = prefabName;
            Biome = biome;
            Categories = categories;
            SignatureStat = signatureStat;
            // The constructor normalizes its inputs: the signature value is forced to 0 when there
            // is no signature stat, a negative strength becomes 0, and a duration multiplier of
            // 0.01 or less falls back to 1, so 0.005 becomes 1.
            SignatureValue = signatureStat.HasValue ? signatureValue : 0f;
            LongTermStrength = longTermStrength < 0f ? 0f : longTermStrength;
            LongTermDurationMultiplier = longTermDurationMultiplier > 0.01f ? longTermDurationMultiplier : 1f;
            BaseMultiplierOverride = baseMultiplierOverride;
            IsAutoClassified = isAutoClassified;
            IsOverridden = isOverridden;
        }

        public FoodProfile WithOverride(
            FoodBiomeTier? biome = null,
            FoodCategoryFlags? categories = null,
            float? baseMultiplierOverride = null,
            bool clearBaseOverride = false,
            CharacterStatType? signatureStat = null,
            bool clearSignatureStat = false,
            float? signatureValue = null,
            float? longTermStrength = null,
            float? longTermDurationMultiplier = null)
        {
            // Clear flags win over supplied values: when clearSignatureStat is true, any
            // signatureStat argument is ignored and the new profile has no signature, so the
            // constructor sets its SignatureValue to 0.
            var newSignature = clearSignatureStat ? null : (signatureStat ?? SignatureStat);
            float? newBaseOverride = clearBaseOverride ? null : (baseMultiplierOverride ?? BaseMultiplierOverride);
            // IsAutoClassified carries over while IsOverridden is always true, and every value
            // passes through the constructor again, so the same normalization applies.
            return new FoodProfile(
                prefabName: PrefabName,
                biome: biome ?? Biome,
                categories: categories ?? Categories,
                signatureStat: newSignature,
                signatureValue: signatureValue ?? SignatureValue,
                longTermStrength: longTermStrength ?? LongTermStrength,
                longTermDurationMultiplier: longTermDurationMultiplier ?? LongTermDurationMultiplier,
                baseMultiplierOverride: newBaseOverride,
                isAutoClassified: IsAutoClassified,
                isOverridden: true);
        }
    }
}
