/*
 * Hooks the game's item database and player food events through Harmony and forwards each one to
 * FoodCatalog or NutritionManager, so this class keeps no state of its own. ObjectDB Awake and
 * CopyOtherDB both rescan the item database into the food catalog. Player food updates, eating,
 * removing one food, clearing food, death, save, load and spawn are passed on with the player and,
 * where vanilla returns one, its result. The tooltip postfix rebuilds the finished tooltip string
 * for edible foods, adding a signature line and a count of servings eaten.
 */
using System.Text;

using HarmonyLib;
using UnityEngine;

using VikingNutrition.Config;
using VikingNutrition.Core;
using VikingNutrition.Data;

namespace VikingNutrition.Patches
{
    /// <summary>
    /// Harmony patches for Viking Nutrition.
    /// </summary>
    [HarmonyPatch]
    public static class NutritionPatches
    {
        // ---- ObjectDB lifecycle -------------------------------------------

        [HarmonyPatch(typeof(ObjectDB), "Awake")]
        [HarmonyPostfix]
        public static void PostfixObjectDBAwake(ObjectDB __instance)
        {
            FoodCatalog.ScanObjectDB(__instance);
        }

        /// <summary>
        /// The rescan also runs after CopyOtherDB, so the catalog is rebuilt when the database is
        /// filled from another instance and not only on Awake.
        /// </summary>
        [HarmonyPatch(typeof(ObjectDB), nameof(ObjectDB.CopyOtherDB))]
        [HarmonyPostfix]
        public static void PostfixObjectDBCopyOtherDB(ObjectDB __instance)
        {
            FoodCatalog.ScanObjectDB(__instance);
        }

        // ---- Food lifecycle ------------------------------------------------

        [HarmonyPatch(typeof(Player), "UpdateFood", new[] { typeof(float), typeof(bool) })]
        [HarmonyPostfix]
        public static void PostfixPlayerUpdateFood(Player __instance, float dt, bool forceUpdate)
        {
            NutritionManager.OnUpdateFood(__instance, dt, forceUpdate);
        }

        /// <summary>
        /// A prefix and this postfix pair on the same EatFood overload to bracket the vanilla call,
        /// and the prefix runs before vanilla touches the player's food.
        /// </summary>
        [HarmonyPatch(typeof(Player), nameof(Player.EatFood), new[] { typeof(ItemDrop.ItemData) })]
        [HarmonyPrefix]
        public static void PrefixPlayerEatFood(Player __instance)
        {
            NutritionManager.OnBeforeEatFood(__instance);
        }

        [HarmonyPatch(typeof(Player), nameof(Player.EatFood), new[] { typeof(ItemDrop.ItemData) })]
        [HarmonyPostfix]
        public static void PostfixPlayerEatFood(
            Player __instance,
            ItemDrop.ItemData item,
            bool __result)
        {
            // __result is vanilla's return value, passed on so the manager can act on whether
            // EatFood succeeded.
            NutritionManager.OnAfterEatFood(__instance, item, __result);
        }

        [HarmonyPatch(typeof(Player), nameof(Player.RemoveOneFood))]
        [HarmonyPostfix]
        public static void PostfixPlayerRemoveOneFood(Player __instance, bool __result)
        {
            // As with EatFood, the vanilla bool result goes along so a failed removal can be told
            // apart from a real one.
            NutritionManager.OnRemoveOneFood(__instance, __result);
        }

        [HarmonyPatch(typeof(Player), nameof(Player.ClearFood))]
        [HarmonyPostfix]
        public static void PostfixPlayerClearFood(Player __instance)
        {
            NutritionManager.OnClearFood(__instance);
        }

        [HarmonyPatch(typeof(Player), "OnDeath")]
        [HarmonyPostfix]
        public static void PostfixPlayerOnDeath(Player __instance)
        {
            NutritionManager.OnPlayerDeath(__instance);
        }

        [HarmonyPatch(typeof(Player), nameof(Player.Save), new[] { typeof(ZPackage) })]
        [HarmonyPrefix]
        public static void PrefixPlayerSave(Player __instance)
        {
            // Prefix: runs before vanilla writes its own data.
            NutritionManager.OnPlayerSave(__instance);
        }

        [HarmonyPatch(typeof(Player), nameof(Player.Load), new[] { typeof(ZPackage) })]
        [HarmonyPostfix]
        public static void PostfixPlayerLoad(Player __instance)
        {
            // Postfix: runs after vanilla has loaded its own data.
            NutritionManager.OnPlayerLoad(__instance);
        }

        [HarmonyPatch(typeof(Player), nameof(Player.OnSpawned), new[] { typeof(bool) })]
        [HarmonyPostfix]
        public static void PostfixPlayerOnSpawned(Player __instance)
        {
            NutritionManager.OnPlayerSpawned(__instance);
        }

        // ---- Tooltips ------------------------------------------------------
        // Appends the signature effect (if EnableSignatureStats is true) and
        // the number of servings eaten (if a local player exists) to food tooltips.

        [HarmonyPatch(typeof(ItemDrop.ItemData), nameof(ItemDrop.ItemData.GetTooltip), new[] { typeof(ItemDrop.ItemData), typeof(int), typeof(bool), typeof(float), typeof(int), typeof(bool) })]
        [HarmonyPostfix]
        public static void PostfixGetTooltip(
            ItemDrop.ItemData item,
            ref string __result)
        {
            // A missing item or shared data, or an empty vanilla tooltip, leaves the tooltip as
            // vanilla built it.
            if (item?.m_shared == null || string.IsNullOrEmpty(__result))
            {
                return;
            }

            // A null Enabled entry counts as disabled, so the tooltip is not changed before the
            // config is bound.
            if (ModConfig.Enabled == null || !ModConfig.Enabled.Value)
            {
                return;
            }

            if (!FoodCatalog.IsEdibleFood(item.m_shared))
            {
                return;
            }

            // Only foods the catalog can classify get extra lines; a null profile leaves the
            // vanilla text.
            FoodProfile profile = FoodCatalog.GetOrClassify(item);
            if (profile == null)
            {
                return;
            }

            // The capacity is the vanilla length plus room for the appended sections, so the
            // builder seldom has to grow.
            StringBuilder sb = new StringBuilder(__result.Length + 160);
            sb.Append(__result);

            // 1. Signature effect section
            if (ModConfig.EnableSignatureStats.Value && profile.SignatureStat.HasValue)
            {
                // The effective value comes from the catalog rather than straight from the
                // profile, and this value is both tested and shown.
                float effectiveSignatureValue =
                    FoodCatalog.GetEffectiveSignatureValue(profile);

                // Values within 0.0001 of zero count as no bonus, so for example 0.00005 adds no
                // signature line.
                if (Mathf.Abs(effectiveSignatureValue) > 0.0001f)
                {
                    string signatureText =
                        NutritionStatHelper.FormatStatBonus(
                            profile.SignatureStat.Value,
                            effectiveSignatureValue,
                            true);

                    sb.Append("\n<color=#E5A93C>Signature:</color> <color=#F4D38B>");
                    sb.Append(signatureText);
                    sb.Append("</color>");
                }
            }

            // 2. Past servings section
            Player player = Player.m_localPlayer;
            // With no local player there is no count to read, so the servings section is left out.
            if (player != null)
            {
                int count = NutritionManager.GetDigestedCount(player, profile.PrefabName);
                // A count of zero or below is shown as a new dish, and any positive count is
                // printed as is.
                if (count <= 0)
                {
                    sb.Append("\n<color=#F59E0B>Servings Eaten: 0 (New Dish)</color>");
                }
                else
                {
                    sb.Append("\n<color=#8FBC8F>Servings Eaten: ");
                    sb.Append(count);
                    sb.Append("</color>");
                }
            }

            // __result is a ref, so this assignment replaces the tooltip that vanilla returns.
            __result = sb.ToString();
        }
    }
}
