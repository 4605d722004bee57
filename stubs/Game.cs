// Stand-in for the survival game, which cannot be had here: the player's food slots, the item
// database, the item tooltip and the few UI states the plug-in reads, each doing the plainest game
// behaviour. The methods the plug-in patches keep the names and parameters the patches name.
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using UnityEngine;

public class Game
{
    /// <summary>How fast eaten food burns; 1 is normal.</summary>
    public static float m_foodRate = 1f;
}

public class Player : MonoBehaviour
{
    public const int MaxFoods = 3;

    public static Player m_localPlayer;

    public List<Food> m_foods = new List<Food>();
    public Dictionary<string, string> m_customData = new Dictionary<string, string>();
    public float m_maxHealth = 25f;
    public float m_maxStamina = 50f;
    public float m_maxEitr;
    public readonly List<string> m_messages = new List<string>();

    public class Food
    {
        public string m_name = string.Empty;
        public ItemDrop.ItemData m_item;
        public float m_time;
        public float m_health;
        public float m_stamina;
        public float m_eitr;

        /// <summary>Sets what is left of the food from the time left, falling with it.</summary>
        public void SetTimeLeft(float time)
        {
            m_time = time;
            var shared = m_item.m_shared;
            float ratio = shared.m_foodBurnTime > 0f ? Mathf.Clamp01(time / shared.m_foodBurnTime) : 0f;
            m_health = shared.m_food * ratio;
            m_stamina = shared.m_foodStamina * ratio;
            m_eitr = shared.m_foodEitr * ratio;
        }
    }

    public List<Food> GetFoods() => m_foods;

    /// <summary>
    /// Eats a food: a dish already eaten is refreshed once less than half its time is left,
    /// otherwise it is refused; a new dish takes a free slot of the three.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool EatFood(ItemDrop.ItemData item)
    {
        var shared = item?.m_shared;
        if (shared == null || (shared.m_food <= 0f && shared.m_foodStamina <= 0f && shared.m_foodEitr <= 0f))
            return false;

        string name = item.m_dropPrefab != null ? item.m_dropPrefab.name : shared.m_name;
        foreach (var food in m_foods)
        {
            if (food.m_name != name)
                continue;
            if (food.m_time > shared.m_foodBurnTime / 2f)
            {
                Message(MessageHud.MessageType.Center, "You can't eat more of that yet");
                return false;
            }
            food.SetTimeLeft(shared.m_foodBurnTime);
            return true;
        }

        if (m_foods.Count >= MaxFoods)
        {
            Message(MessageHud.MessageType.Center, "You are too full to eat more");
            return false;
        }

        var eaten = new Food { m_name = name, m_item = item };
        eaten.SetTimeLeft(shared.m_foodBurnTime);
        m_foods.Add(eaten);
        return true;
    }

    /// <summary>Burns the eaten food by dt seconds and drops what has run out.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void UpdateFood(float dt, bool forceUpdate)
    {
        foreach (var food in m_foods)
            food.SetTimeLeft(food.m_time - dt * Game.m_foodRate);
        m_foods.RemoveAll(food => food.m_time <= 0f);
    }

    /// <summary>The game's per-tick call into UpdateFood.</summary>
    public void Tick(float dt) => UpdateFood(dt, false);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool RemoveOneFood()
    {
        if (m_foods.Count == 0)
            return false;
        m_foods.RemoveAt(0);
        return true;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ClearFood() => m_foods.Clear();

    /// <summary>A dead player loses every meal.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    protected void OnDeath() => m_foods.Clear();

    /// <summary>The game's death of the player, which runs OnDeath.</summary>
    public void Die() => OnDeath();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnSpawned(bool spawnValkyrie) { }

    /// <summary>Writes the eaten foods and the custom data.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Save(ZPackage pkg)
    {
        pkg.Write(m_foods.Count);
        foreach (var food in m_foods)
        {
            pkg.Write(food.m_name);
            pkg.Write(food.m_time);
        }
        pkg.Write(m_customData.Count);
        foreach (var kvp in m_customData)
        {
            pkg.Write(kvp.Key);
            pkg.Write(kvp.Value);
        }
    }

    /// <summary>Reads what Save wrote; foods come back from their item in ObjectDB.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Load(ZPackage pkg)
    {
        m_foods.Clear();
        int foods = pkg.ReadInt();
        for (int i = 0; i < foods; i++)
        {
            string name = pkg.ReadString();
            float time = pkg.ReadSingle();
            var item = ObjectDB.instance?.GetItemPrefab(name)?.GetComponent<ItemDrop>()?.m_itemData;
            if (item == null)
                continue;
            var food = new Food { m_name = name, m_item = item };
            food.SetTimeLeft(time);
            m_foods.Add(food);
        }

        m_customData.Clear();
        int entries = pkg.ReadInt();
        for (int i = 0; i < entries; i++)
            m_customData[pkg.ReadString()] = pkg.ReadString();
    }

    public void SetMaxHealth(float health, bool flashBar) => m_maxHealth = health;

    public void SetMaxStamina(float stamina, bool flashBar) => m_maxStamina = stamina;

    private void SetMaxEitr(float eitr, bool flashBar) => m_maxEitr = eitr;

    /// <summary>Shows a message to the player; it is kept and written to the console.</summary>
    public void Message(MessageHud.MessageType type, string msg)
    {
        m_messages.Add(msg);
        System.Console.WriteLine($"[{type}] {msg}");
    }
}

public class MessageHud
{
    public enum MessageType
    {
        TopLeft = 1,
        Center = 2
    }
}

public class ItemDrop : MonoBehaviour
{
    public ItemData m_itemData = new ItemData();

    public class ItemData
    {
        public SharedData m_shared = new SharedData();
        public GameObject m_dropPrefab;

        public Sprite GetIcon() => m_shared.m_icons[0];

        /// <summary>The item's tooltip: its name and what it gives when eaten.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetTooltip(ItemData item, int qualityLevel, bool crafting, float worldLevel, int stackOverride = -1, bool flag = false)
        {
            var shared = item.m_shared;
            var sb = new StringBuilder(Localization.instance.Localize(shared.m_name));
            if (shared.m_food > 0f || shared.m_foodStamina > 0f || shared.m_foodEitr > 0f)
            {
                sb.Append($"\nHealth: {shared.m_food:0}\nStamina: {shared.m_foodStamina:0}");
                if (shared.m_foodEitr > 0f)
                    sb.Append($"\nEitr: {shared.m_foodEitr:0}");
                sb.Append($"\nDuration: {shared.m_foodBurnTime / 60f:0}m\nHealing: {shared.m_foodRegen:0.#} hp/tick");
            }
            return sb.ToString();
        }

        public class SharedData
        {
            public string m_name = string.Empty;
            public float m_food;
            public float m_foodStamina;
            public float m_foodEitr;
            public float m_foodRegen;
            public float m_foodBurnTime;
            public Sprite[] m_icons = new Sprite[0];
        }
    }
}

public class ObjectDB : MonoBehaviour
{
    public static ObjectDB instance;

    public List<GameObject> m_items = new List<GameObject>();

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake() => instance = this;

    /// <summary>Adds the items of another database that this one does not hold yet.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void CopyOtherDB(ObjectDB other)
    {
        foreach (var item in other.m_items)
            if (GetItemPrefab(item.name) == null)
                m_items.Add(item);
    }

    public GameObject GetItemPrefab(string name) => m_items.Find(item => item.name == name);
}

public class Localization
{
    public static Localization instance { get; } = new Localization();

    private readonly Dictionary<string, string> m_translations = new Dictionary<string, string>();

    public void AddWord(string key, string text) => m_translations[key] = text;

    /// <summary>Replaces a "$key" text by its translation; unknown text is returned as it is.</summary>
    public string Localize(string text) =>
        text != null && text.StartsWith("$") && m_translations.TryGetValue(text.Substring(1), out var word) ? word : text;
}

public class Chat : MonoBehaviour
{
    public static Chat instance;
    public bool m_hasFocus;

    public bool HasFocus() => m_hasFocus;
}

public class Console : MonoBehaviour
{
    public static bool m_visible;

    public static bool IsVisible() => m_visible;
}

public class TextInput : MonoBehaviour
{
    public static bool m_visible;

    public static bool IsVisible() => m_visible;
}

public class Menu : MonoBehaviour
{
    public static bool m_visible;

    public static bool IsVisible() => m_visible;
}

public class Minimap : MonoBehaviour
{
    public static bool m_open;

    public static bool IsOpen() => m_open;
}

public class Container : MonoBehaviour { }

public class InventoryGui : MonoBehaviour
{
    public static InventoryGui instance;
    private static bool m_visible;

    public static bool IsVisible() => m_visible;

    public void Show(Container container, int activeGroup) => m_visible = true;

    public void Hide() => m_visible = false;
}

/// <summary>A save buffer that values are written into and read back from in the same order.</summary>
public class ZPackage
{
    private readonly MemoryStream m_stream;
    private readonly BinaryWriter m_writer;
    private readonly BinaryReader m_reader;

    public ZPackage() : this(new byte[0]) { }

    public ZPackage(byte[] data)
    {
        m_stream = new MemoryStream();
        m_stream.Write(data, 0, data.Length);
        m_stream.Position = 0;
        m_writer = new BinaryWriter(m_stream);
        m_reader = new BinaryReader(m_stream);
    }

    public byte[] GetArray() => m_stream.ToArray();

    public void Write(int value) => m_writer.Write(value);
    public void Write(float value) => m_writer.Write(value);
    public void Write(string value) => m_writer.Write(value);

    public int ReadInt() => m_reader.ReadInt32();
    public float ReadSingle() => m_reader.ReadSingle();
    public string ReadString() => m_reader.ReadString();
}
