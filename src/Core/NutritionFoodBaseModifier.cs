/*
 * When the mod and its biome trim option are both enabled and the item resolves to a food profile,
 * multiplies the food's health, stamina and eitr in place by that profile's effective base
 * multiplier.
 */
using VikingNutrition.Config;
using VikingNutrition.Data;
using VikingLib.Stats;

namespace VikingNutrition.Core
{
    /// <summary>
    /// Scales the food's base health, stamina and eitr values by the
    /// effective base multiplier of its food profile.
    /// </summary>
    public sealed class NutritionFoodBaseModifier : IFoodBaseModifier
    {
        public void ModifyFoodBase(ItemDrop.ItemData item, ref float health, ref float stamina, ref float eitr, ref float regen)
        {
            if (item?.m_shared == null)
                return;

            if (ModConfig.Enabled == null || !ModConfig.Enabled.Value)
                return;

            if (ModConfig.EnableBiomeTrim == null || !ModConfig.EnableBiomeTrim.Value)
                return;

            var profile = FoodCatalog.GetOrClassify(item);
            if (profile == null)
                return;

            float biomeMultiplier = FoodCatalog.GetEffectiveBaseMultiplier(profile);
            // Skips multipliers at or below 0.001 and those within 0.0001 of 1, so a 1.0
            // multiplier leaves the values untouched; regen is not scaled in any case.
            if (biomeMultiplier <= 0.001f || System.Math.Abs(biomeMultiplier - 1f) <= 0.0001f)
                return;

            health = health * biomeMultiplier;
            stamina = stamina * biomeMultiplier;
            eitr = eitr * biomeMultiplier;
        }
    }
}
