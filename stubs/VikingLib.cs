// Stand-in for VikingLib, the shared library the plug-in builds on, which is not to be had here:
// character stats (modifiers kept per player and owner), the food base value pipeline, the
// ObjectDB-ready hook and the hub (tab registry, view nodes as plain data). Only the members the
// plug-in and its host call. The hub's renderer is not rebuilt: HubTextRenderer dumps a view's
// node tree as plain text in its place.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using BepInEx.Configuration;
using UnityEngine;
using VikingLib.Stats;
using VikingLib.UI.Hub.Core;
using VikingLib.UI.Hub.Rendering;

namespace VikingLib.Configuration
{
    /// <summary>VikingLib's own settings; they stay unbound (null) until VikingLib's plug-in binds them.</summary>
    public static class ModConfig
    {
        public static ConfigEntry<bool> ModEnabled { get; set; }
        public static ConfigEntry<bool> EnableCharacterStats { get; set; }
    }

    /// <summary>Display hints that a settings manager reads from an entry's tags.</summary>
    public sealed class ConfigurationManagerAttributes
    {
        public int? Order;
        public string Category;
        public bool? IsAdminOnly;
    }
}

namespace VikingLib.Prefabs
{
    public static class PrefabModifierRegistry
    {
        /// <summary>Raised once the game's item database holds its items.</summary>
        public static event Action<ObjectDB> OnObjectDBReady;

        public static void RaiseObjectDBReady(ObjectDB db) => OnObjectDBReady?.Invoke(db);
    }
}

namespace VikingLib.Stats
{
    public enum CharacterStatType
    {
        Health, Stamina, Eitr, MaxHealth, MaxStamina, MaxEitr, HealthRegen, StaminaRegen, EitrRegen,
        HealthRegenMultiplier, StaminaRegenMultiplier, EitrRegenMultiplier, BodyArmor, BlockPower,
        BlockStaminaUse, BlockStaminaDrain, AttackStaminaUse, AttackSpeed, Accuracy, KnockbackForce,
        StaggerLimit, StaggerPowerMultiplier, MovementSpeed, MovementSpeedModifier, SprintSpeed,
        SprintEfficiency, RunStaminaDrainModifier, SneakSpeed, SwimSpeed, Jump, FallDamageModifier,
        MountStaminaDrain, ItemCarryWeight, ItemCapacityMultiplier, EquipmentAll, EquipmentAccumulativeClamp,
        GatherTools, GatherHoes, ToolStaminaEfficiency, Poison, FoodDuration, BossDamageMult,
        MeleeDamageMultiplier, RangedDamageMultiplier, MagicDamageMultiplier, BowSkillModifier,
        ClubSkillModifier, KnifeSkillModifier, SpearSkillModifier, PickaxeSkillModifier,
        UnarmedSkillModifier, SwimSkillModifier, CookingSkillModifier, RaiseSkillModifier,
        DamageResistMultiplier, DamageResistPhysicalMultiplier, DamageResistElementsMultiplier,
        DamageResistBluntMultiplier, DamageResistSlashMultiplier, DamageResistPierceMultiplier,
        DamageResistFireMultiplier, DamageResistFrostMultiplier, DamageResistLightningMultiplier,
        DamageResistPoisonMultiplier, DamageResistSpiritMultiplier, DamageResistEitrMultiplier,
        DamageResistBleedMultiplier, Homestead_FoodHealthEffectiveness, Homestead_FoodStaminaEffectiveness,
        Homestead_FoodEitrEffectiveness, Homestead_FoodRegenEffectiveness
    }

    /// <summary>A stat measured in points (health, armour) rather than as a factor.</summary>
    public sealed class PhysicalStat
    {
        public CharacterStatType Type { get; }

        public PhysicalStat(CharacterStatType type) { Type = type; }
    }

    public static class CharacterStats
    {
        public static readonly PhysicalStat MaxHealth = new PhysicalStat(CharacterStatType.MaxHealth);
        public static readonly PhysicalStat MaxStamina = new PhysicalStat(CharacterStatType.MaxStamina);
        public static readonly PhysicalStat MaxEitr = new PhysicalStat(CharacterStatType.MaxEitr);
        public static readonly PhysicalStat BodyArmor = new PhysicalStat(CharacterStatType.BodyArmor);
        public static readonly PhysicalStat HealthRegen = new PhysicalStat(CharacterStatType.HealthRegen);
    }

    public enum StatModifierKind { Flat, Increased, Multiplier }

    /// <summary>One change to a stat: points added, a fraction added to its factor, or a multiplier.</summary>
    public sealed class StatModifier
    {
        public CharacterStatType Stat { get; }
        public StatModifierKind Kind { get; }
        public float Value { get; }
        public string Source { get; }
        public string Detail { get; }
        public object Owner { get; }

        private StatModifier(CharacterStatType stat, StatModifierKind kind, float value, string source, string detail, object owner)
        {
            Stat = stat;
            Kind = kind;
            Value = value;
            Source = source;
            Detail = detail;
            Owner = owner;
        }

        public static StatModifier Flat(PhysicalStat stat, float value, string source, string detail, object owner) =>
            new StatModifier(stat.Type, StatModifierKind.Flat, value, source, detail, owner);

        public static StatModifier Increased(CharacterStatType stat, float value, string source, string detail, object owner) =>
            new StatModifier(stat, StatModifierKind.Increased, value, source, detail, owner);

        public static StatModifier Multiplier(CharacterStatType stat, float value, string source, string detail, object owner) =>
            new StatModifier(stat, StatModifierKind.Multiplier, value, source, detail, owner);
    }

    /// <summary>
    /// Keeps each player's stat modifiers grouped by owner. A stat is its base, plus the flat
    /// modifiers, times one plus the increases, times every multiplier.
    /// </summary>
    public static class CharacterStatManager
    {
        private static readonly ConditionalWeakTable<Player, Dictionary<object, List<StatModifier>>> _modifiers =
            new ConditionalWeakTable<Player, Dictionary<object, List<StatModifier>>>();

        /// <summary>A player with no food has 25 health and 50 stamina; other factors start at 1.</summary>
        private static float GetBase(CharacterStatType stat) => stat switch
        {
            CharacterStatType.MaxHealth => 25f,
            CharacterStatType.MaxStamina => 50f,
            CharacterStatType.MaxEitr or CharacterStatType.BodyArmor or CharacterStatType.HealthRegen => 0f,
            _ => 1f,
        };

        public static float GetStat(Player player, CharacterStatType stat)
        {
            float flat = GetBase(stat), increased = 0f, multiplier = 1f;
            if (player != null && _modifiers.TryGetValue(player, out var owners))
            {
                foreach (var mod in owners.Values.SelectMany(list => list).Where(m => m.Stat == stat))
                {
                    if (mod.Kind == StatModifierKind.Flat) flat += mod.Value;
                    else if (mod.Kind == StatModifierKind.Increased) increased += mod.Value;
                    else multiplier *= mod.Value;
                }
            }
            return flat * (1f + increased) * multiplier;
        }

        public static void ReplaceModifiersByOwner(Player player, object owner, IEnumerable<StatModifier> modifiers)
        {
            if (player == null)
                return;
            _modifiers.GetOrCreateValue(player)[owner] = new List<StatModifier>(modifiers);
        }

        public static void RemoveModifiersByOwner(Player player, object owner)
        {
            if (player != null && _modifiers.TryGetValue(player, out var owners))
                owners.Remove(owner);
        }
    }

    /// <summary>Changes the base health, stamina, eitr and regen an item gives when eaten.</summary>
    public interface IFoodBaseModifier
    {
        void ModifyFoodBase(ItemDrop.ItemData item, ref float health, ref float stamina, ref float eitr, ref float regen);
    }

    /// <summary>Runs the registered modifiers, lowest priority first, over an item's base food values.</summary>
    public static class FoodModifierRegistry
    {
        private static readonly List<(IFoodBaseModifier modifier, int priority)> _modifiers = new List<(IFoodBaseModifier, int)>();

        public static void Register(IFoodBaseModifier modifier, int priority)
        {
            Unregister(modifier);
            int index = _modifiers.FindIndex(entry => entry.priority > priority);
            _modifiers.Insert(index < 0 ? _modifiers.Count : index, (modifier, priority));
        }

        public static void Unregister(IFoodBaseModifier modifier) => _modifiers.RemoveAll(entry => entry.modifier == modifier);

        public static void EvaluateBaseValues(ItemDrop.ItemData item, out float health, out float stamina, out float eitr, out float regen)
        {
            var shared = item.m_shared;
            health = shared.m_food;
            stamina = shared.m_foodStamina;
            eitr = shared.m_foodEitr;
            regen = shared.m_foodRegen;
            foreach (var entry in _modifiers.ToArray())
                entry.modifier.ModifyFoodBase(item, ref health, ref stamina, ref eitr, ref regen);
        }
    }

    /// <summary>Turns the player's eaten food into max health, stamina and eitr modifiers.</summary>
    public static class VanillaFoodAdapter
    {
        public const string OwnerKey = "VikingLib_Food";

        /// <summary>Each food gives its evaluated base values, shrinking as the food burns down.</summary>
        public static void SyncFood(Player player)
        {
            var mods = new List<StatModifier>();
            foreach (var food in player.GetFoods())
            {
                var shared = food.m_item.m_shared;
                FoodModifierRegistry.EvaluateBaseValues(food.m_item, out var health, out var stamina, out var eitr, out _);
                string source = Localization.instance.Localize(shared.m_name);
                if (shared.m_food > 0f) mods.Add(StatModifier.Flat(CharacterStats.MaxHealth, health * food.m_health / shared.m_food, source, null, OwnerKey));
                if (shared.m_foodStamina > 0f) mods.Add(StatModifier.Flat(CharacterStats.MaxStamina, stamina * food.m_stamina / shared.m_foodStamina, source, null, OwnerKey));
                if (shared.m_foodEitr > 0f) mods.Add(StatModifier.Flat(CharacterStats.MaxEitr, eitr * food.m_eitr / shared.m_foodEitr, source, null, OwnerKey));
            }
            CharacterStatManager.ReplaceModifiersByOwner(player, OwnerKey, mods);
        }
    }

    /// <summary>One line of a vital's breakdown in the character panel.</summary>
    public sealed class StatBreakdownEntry
    {
        public string Label { get; }
        public string Value { get; }
        public string ToneKey { get; }

        public StatBreakdownEntry(string label, string value, string toneKey)
        {
            Label = label;
            Value = value;
            ToneKey = toneKey;
        }
    }
}

namespace VikingLib.UI.Hub
{
    /// <summary>
    /// The hub's tabs and which one is open. The renderer is not rebuilt: RenderActiveView and
    /// RenderPortal give a plain text dump, and Click does what clicking a chip does.
    /// </summary>
    public static class VikingHubRegistry
    {
        private static readonly Dictionary<string, IStructuredHubTab> _tabs = new Dictionary<string, IStructuredHubTab>(StringComparer.OrdinalIgnoreCase);
        private static readonly Dictionary<string, HubViewContext> _contexts = new Dictionary<string, HubViewContext>(StringComparer.OrdinalIgnoreCase);

        public static bool IsOpen { get; private set; }
        public static string ActiveTabId { get; private set; }

        public static bool IsRegistered(string tabId) => _tabs.ContainsKey(tabId);

        public static void RegisterTab(IStructuredHubTab tab) => _tabs[tab.Id] = tab;

        public static void UnregisterTab(string tabId)
        {
            if (string.Equals(ActiveTabId, tabId, StringComparison.OrdinalIgnoreCase))
                CloseHub();
            _tabs.Remove(tabId);
        }

        public static void OpenHub(string tabId)
        {
            IsOpen = true;
            SwitchTab(tabId);
        }

        public static void SwitchTab(string tabId)
        {
            if (!_tabs.TryGetValue(tabId, out var tab))
                return;
            ActiveTab?.OnHide();
            ActiveTabId = tab.Id;
            tab.OnShow();
        }

        public static void CloseHub()
        {
            ActiveTab?.OnHide();
            IsOpen = false;
            ActiveTabId = null;
        }

        public static void RefreshActiveTab() => ActiveTab?.OnRefresh();

        private static IStructuredHubTab ActiveTab =>
            IsOpen && ActiveTabId != null && _tabs.TryGetValue(ActiveTabId, out var tab) ? tab : null;

        private static HubViewContext ActiveContext
        {
            get
            {
                if (!_contexts.TryGetValue(ActiveTabId, out var ctx))
                    _contexts[ActiveTabId] = ctx = new HubViewContext();
                return ctx;
            }
        }

        /// <summary>The active tab's view as text, or null when the hub is closed.</summary>
        public static string RenderActiveView() => ActiveTab == null ? null : HubTextRenderer.Render(ActiveTab.BuildView(ActiveContext));

        /// <summary>Every tab's portal card as text, in sort order.</summary>
        public static string RenderPortal() =>
            string.Join("\n", _tabs.Values.OrderBy(tab => tab.SortOrder).Select(tab => HubTextRenderer.RenderPortal(tab)));

        /// <summary>Clicks a chip of the active view: a sub-tab is selected, a filter becomes the category.</summary>
        public static bool Click(string chipId)
        {
            if (ActiveTab == null)
                return false;
            var ctx = ActiveContext;
            foreach (var node in HubTextRenderer.Walk(ActiveTab.BuildView(ctx).Root))
            {
                if (node is SubTabBarNode bar && bar.Tabs.Any(chip => chip.Id == chipId))
                {
                    bar.OnTabSelected?.Invoke(chipId);
                    return true;
                }
                if (node is FilterBarNode filters && filters.Chips.Any(chip => chip.Id == chipId))
                {
                    ctx.ActiveCategory = chipId;
                    return true;
                }
            }
            return false;
        }
    }

    public static class VikingHubTheme
    {
        /// <summary>Loads a PNG embedded in the assembly as a sprite of its size; null when it is missing.</summary>
        public static Sprite LoadEmbeddedSprite(Assembly assembly, string resourceName)
        {
            string name = assembly.GetManifestResourceNames().FirstOrDefault(n => n.EndsWith(resourceName, StringComparison.OrdinalIgnoreCase));
            using var stream = name != null ? assembly.GetManifestResourceStream(name) : null;
            if (stream == null)
                return null;
            // Only the image size is read here: the big-endian width and height at bytes 16 and 20
            // of the PNG header. No pixels are decoded, so the sprite carries just a name and a
            // size, unlike a loader that builds the image from the PNG.
            var header = new byte[24];
            if (stream.Read(header, 0, header.Length) < header.Length)
                return null;
            int ReadInt(int offset) => (header[offset] << 24) | (header[offset + 1] << 16) | (header[offset + 2] << 8) | header[offset + 3];
            return new Sprite(resourceName, ReadInt(16), ReadInt(20));
        }
    }

    /// <summary>The character panel; other mods add lines to a vital's breakdown.</summary>
    public static class CharacterStatsHubTab
    {
        public static event Action<Player, string, List<StatBreakdownEntry>> OnCollectVitalSources;

        public static List<StatBreakdownEntry> CollectVitalBreakdown(Player player, string vitalKey)
        {
            var entries = new List<StatBreakdownEntry>();
            OnCollectVitalSources?.Invoke(player, vitalKey, entries);
            return entries;
        }
    }
}

namespace VikingLib.UI.Hub.Core
{
    public interface IStructuredHubTab
    {
        string Id { get; }
        string DisplayName { get; }
        int SortOrder { get; }
        Sprite HubIcon { get; }
        HubPortalSummary GetPortalSummary();
        HubView BuildView(HubViewContext ctx);
        void OnShow();
        void OnHide();
        void OnRefresh();
    }

    public sealed class HubPortalPip
    {
        public string Label { get; }
        public bool Filled { get; }
        public string ToneKey { get; }

        public HubPortalPip(string label, bool filled, string toneKey)
        {
            Label = label;
            Filled = filled;
            ToneKey = toneKey;
        }
    }

    public sealed class HubPortalSummary
    {
        public string Headline { get; }
        public string Secondary { get; }
        public string Description { get; }
        public List<HubPortalPip> Pips { get; }

        public HubPortalSummary(string headline, string secondary, string description, List<HubPortalPip> pips)
        {
            Headline = headline;
            Secondary = secondary;
            Description = description;
            Pips = pips;
        }
    }

    /// <summary>What a tab's view keeps between builds, such as the chosen filter.</summary>
    public sealed class HubViewContext
    {
        public string ActiveCategory { get; set; } = "all";
    }

    public sealed class HubView
    {
        public string ViewTitle;
        public bool ShowBackToHub;
        public HubNode Root;
    }

    public abstract class HubNode
    {
        public string Id;
    }

    public sealed class FilterChip
    {
        public string Id { get; }
        public string Label { get; }
        public bool IsActive { get; }

        public FilterChip(string id, string label, bool isActive)
        {
            Id = id;
            Label = label;
            IsActive = isActive;
        }
    }

    public sealed class SubTabBarNode : HubNode
    {
        public string SummaryText;
        public Action<string> OnTabSelected;
        public List<FilterChip> Tabs { get; } = new List<FilterChip>();
    }

    public sealed class FilterBarNode : HubNode
    {
        public bool ShowSearch;
        public string Placeholder;
        public List<FilterChip> Chips { get; } = new List<FilterChip>();
    }

    public sealed class SplitPaneNode : HubNode
    {
        public bool Horizontal;
        public float SplitRatio;
        public HubNode First;
        public HubNode Second;
    }

    public sealed class ScrollColumnNode : HubNode
    {
        public float ItemGap;
        public List<HubNode> Children { get; } = new List<HubNode>();
    }

    public sealed class BentoGridNode : HubNode
    {
        public int Columns;
        public List<HubNode> Items { get; } = new List<HubNode>();
    }

    public class CardNode : HubNode
    {
        public string Title;
        public string HeaderBadge;
        public List<HubNode> Children { get; } = new List<HubNode>();
    }

    public sealed class SelectableCardNode : CardNode
    {
        public string IconKey;
        public string AlertBadge;
        public float MinHeight;
        public bool IsDimmed;
    }

    public enum TextStyle { Body, Muted, Caption }

    public sealed class TextNode : HubNode
    {
        public string Text { get; }
        public TextStyle Style { get; }

        public TextNode(string text, TextStyle style)
        {
            Text = text;
            Style = style;
        }
    }

    public sealed class ProgressBarNode : HubNode
    {
        public string Label;
        public float Value;
        public float Max;
        public string ValueText;
        public string ToneKey;
    }

    public sealed class StatRowNode : HubNode
    {
        public string Label;
        public string Value;
        public bool Highlight;
        public string ToneKey;
    }
}

namespace VikingLib.UI.Hub.Rendering
{
    /// <summary>Sprites that views name by key.</summary>
    public static class HubSpriteAtlas
    {
        private static readonly Dictionary<string, Sprite> _sprites = new Dictionary<string, Sprite>();

        public static void RegisterExternalSprite(string key, Sprite sprite) => _sprites[key] = sprite;
    }

    /// <summary>Stands in for the hub's renderer: one indented line of text per node.</summary>
    public static class HubTextRenderer
    {
        public static string RenderPortal(IStructuredHubTab tab)
        {
            var summary = tab.GetPortalSummary();
            var sb = new StringBuilder($"[{tab.DisplayName}] (icon {tab.HubIcon?.width ?? 0}x{tab.HubIcon?.height ?? 0}) {summary.Headline}");
            if (summary.Secondary != null) sb.Append($" | {summary.Secondary}");
            sb.Append($"\n  {summary.Description}");
            if (summary.Pips != null) sb.Append("\n  " + string.Join("  ", summary.Pips.Select(p => (p.Filled ? "(*) " : "( ) ") + p.Label)));
            return sb.ToString();
        }

        public static string Render(HubView view)
        {
            var sb = new StringBuilder($"# {view.ViewTitle}\n");
            Append(sb, view.Root, 0);
            return sb.ToString().TrimEnd();
        }

        /// <summary>The node and every node below it.</summary>
        public static IEnumerable<HubNode> Walk(HubNode node)
        {
            if (node == null)
                yield break;
            yield return node;
            foreach (var child in Children(node))
                foreach (var below in Walk(child))
                    yield return below;
        }

        private static IEnumerable<HubNode> Children(HubNode node) => node switch
        {
            SplitPaneNode split => new[] { split.First, split.Second },
            ScrollColumnNode column => column.Children,
            BentoGridNode grid => grid.Items,
            CardNode card => card.Children,
            _ => Enumerable.Empty<HubNode>(),
        };

        private static string Chips(List<FilterChip> chips) =>
            string.Join("  ", chips.Select(chip => (chip.IsActive ? "[" + chip.Label + "]" : chip.Label) + " <" + chip.Id + ">"));

        private static void Append(StringBuilder sb, HubNode node, int depth)
        {
            string line = node switch
            {
                SubTabBarNode bar => $"Tabs: {Chips(bar.Tabs)}\n{new string(' ', depth * 2)}{bar.SummaryText}",
                FilterBarNode filters => $"Filter: {Chips(filters.Chips)}",
                SelectableCardNode tile => $"* {tile.Title}{(tile.AlertBadge != null ? " (" + tile.AlertBadge + ")" : "")}{(tile.IsDimmed ? " (dimmed)" : "")}",
                CardNode card => $"== {card.Title}{(card.HeaderBadge != null ? " [" + card.HeaderBadge + "]" : "")} ==",
                TextNode text => text.Text,
                ProgressBarNode bar => $"{bar.Label}: {bar.ValueText}",
                StatRowNode row => $"{row.Label}: {row.Value}",
                _ => null,
            };
            if (line != null)
                sb.Append(new string(' ', depth * 2)).Append(line).Append('\n');
            foreach (var child in Children(node))
                Append(sb, child, line != null ? depth + 1 : depth);
        }
    }
}
