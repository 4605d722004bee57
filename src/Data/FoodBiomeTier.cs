using System;

namespace VikingNutrition.Data
{
    /// <summary>
    /// The realm tier a food belongs to; it picks the biome multiplier and the biome achievement.
    /// </summary>
    public enum FoodBiomeTier
    {
        Meadows,
        BlackForest,
        Ocean,
        Swamp,
        Mountain,
        Plains,
        Mistlands,
        Ashlands,
        DeepNorth
    }

    /// <summary>
    /// Kinds of dish. A food may carry several, for example Meat | SoupStew.
    /// </summary>
    [Flags]
    public enum FoodCategoryFlags
    {
        None = 0,
        Raw = 1,
        Meat = 2,
        Fish = 4,
        SoupStew = 8,
        Baked = 16,
        Sweet = 32,
        Eitr = 64,
        Feast = 128,
        Jerky = 256
    }
}
