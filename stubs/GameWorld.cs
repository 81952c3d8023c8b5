// Stand-in for the game's world classes (global namespace, as the game names them): the player and
// its controller, status effects, environment, camera, localization, input, items and inventories,
// stations with their network data, and the object database. Plain, but real: handlers change the
// state that the next frame reads.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.InputSystem;

public struct Vector2i
{
    public int x, y;
    public Vector2i(int x, int y) { this.x = x; this.y = y; }
}

public sealed class Localization
{
    public static Localization instance { get; set; }
    public string m_language = "English";
    public readonly Dictionary<string, string> m_translations = new Dictionary<string, string>();

    public string GetSelectedLanguage() => m_language;

    // Replaces each $token that has a translation.
    public string Localize(string text) =>
        text == null ? string.Empty : Regex.Replace(text, @"\$[A-Za-z0-9_]+", m => m_translations.TryGetValue(m.Value.Substring(1), out var t) ? t : m.Value);
}

public sealed class ZInput
{
    public static ZInput instance { get; set; }
    public readonly Dictionary<string, string> m_bindings = new Dictionary<string, string>();
    public string GetBoundKeyString(string name, bool emptyNoKeyboard = false) => m_bindings.TryGetValue(name, out var key) ? key : string.Empty;
    public static float GetMouseScrollWheel() => Mouse.current != null ? Mouse.current.scroll.ReadValue().y : 0f;
}

// The game's own text prompt; every hotkey of the game checks it first.
public static class TextInput
{
    public static bool m_visible;
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static bool IsVisible() => m_visible;
}

// Moves the player forward on W and interacts on E while the game takes player input.
public sealed class PlayerController : MonoBehaviour
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool TakeInput() => !TextInput.IsVisible() && !Menu.IsVisible() && !InventoryGui.IsVisible();

    private void Update()
    {
        var player = GetComponent<Player>();
        var keys = Keyboard.current;
        if (player == null || keys == null || !TakeInput()) return;
        if (keys[Key.W].isPressed) transform.position += transform.forward * player.m_speed * Time.deltaTime;
        if (keys[Key.E].wasPressedThisFrame) player.Interact();
    }
}

/// <summary>
/// Derives straight from UnityEngine.Object and is made with new, whereas the game's status effects
/// are ScriptableObject assets.
/// </summary>
public class StatusEffect : UnityEngine.Object
{
    public string m_name = string.Empty;
    public Sprite m_icon;
    public float m_ttl;
    public float m_time;
    public string m_iconText = string.Empty;
    public string GetIconText() => m_iconText;
    public float GetRemaningTime() => m_ttl - m_time;
}

public sealed class SEMan
{
    public readonly List<StatusEffect> m_statusEffects = new List<StatusEffect>();
    public List<StatusEffect> GetStatusEffects() => m_statusEffects;

    public void Update(float dt)
    {
        foreach (var effect in m_statusEffects) effect.m_time += dt;
        m_statusEffects.RemoveAll(e => e.m_ttl > 0f && e.m_time >= e.m_ttl);
    }
}

public sealed class EnvMan : MonoBehaviour
{
    public static EnvMan instance { get; private set; }
    public Vector3 m_windDir = new Vector3(0f, 0f, 1f);
    public float m_windIntensity = .5f;
    public int m_day = 1;
    public float m_dayFraction = .5f;
    public float m_dayLengthSec = 1200f;

    private void Awake() => instance = this;

    private void Update()
    {
        m_dayFraction += Time.deltaTime / m_dayLengthSec;
        if (m_dayFraction >= 1f) { m_dayFraction -= 1f; m_day++; }
    }

    public Vector3 GetWindDir() => m_windDir;
    public float GetWindIntensity() => m_windIntensity;
    public int GetDay() => m_day;
    public float GetDayFraction() => m_dayFraction;
}

public sealed class GameCamera : MonoBehaviour
{
    public static GameCamera instance { get; private set; }
    private void Awake() => instance = this;
}

public sealed class ObjectDB : MonoBehaviour
{
    public static ObjectDB instance { get; private set; }
    public readonly List<GameObject> m_items = new List<GameObject>();
    public readonly List<Recipe> m_recipes = new List<Recipe>();
    private void Awake() => instance = this;
    public GameObject GetItemPrefab(string name) => m_items.FirstOrDefault(i => i.name == name);
}

public sealed class ItemDrop : MonoBehaviour
{
    public ItemData m_itemData = new ItemData();

    public sealed class ItemData
    {
        public SharedData m_shared = new SharedData();
        public int m_stack = 1;
        public int m_quality = 1;
        public float m_durability = 100f;
        public bool m_equipped;
        public GameObject m_dropPrefab;
        public Vector2i m_gridPos;

        public Sprite GetIcon() => m_shared.m_icons.Length > 0 ? m_shared.m_icons[0] : null;
        public float GetMaxDurability() => m_shared.m_maxDurability + Math.Max(0, m_quality - 1) * m_shared.m_durabilityPerLevel;
        public float GetWeight() => m_shared.m_weight * m_stack;

        public string GetTooltip()
        {
            var text = m_shared.m_description;
            if (m_shared.m_maxStackSize > 1) text += "\nStack: " + m_stack + "/" + m_shared.m_maxStackSize;
            text += "\nWeight: " + GetWeight().ToString("0.0", System.Globalization.CultureInfo.InvariantCulture);
            if (m_shared.m_useDurability) text += "\nDurability: " + Mathf.CeilToInt(m_durability) + "/" + Mathf.CeilToInt(GetMaxDurability());
            if (m_shared.m_armor > 0f) text += "\nArmor: " + m_shared.m_armor;
            return text;
        }

        public ItemData Clone() => (ItemData)MemberwiseClone();

        public sealed class SharedData
        {
            public string m_name = string.Empty;
            public string m_description = string.Empty;
            public Sprite[] m_icons = Array.Empty<Sprite>();
            public int m_maxStackSize = 1;
            public float m_weight = 1f;
            public int m_maxQuality = 1;
            public bool m_useDurability;
            public float m_maxDurability = 100f;
            public float m_durabilityPerLevel = 50f;
            public float m_foodBurnTime;
            public float m_food;
            public string m_ammoType = string.Empty;
            public bool m_isAmmo;
            public float m_armor;
            public bool m_equipable;
        }
    }
}

public sealed class Inventory
{
    private readonly List<ItemDrop.ItemData> m_inventory = new List<ItemDrop.ItemData>();
    private readonly int m_width, m_height;

    public Inventory(string name, int width, int height) { m_name = name; m_width = width; m_height = height; }

    public string m_name;
    public Action m_onChanged;

    public int GetWidth() => m_width;
    public int GetHeight() => m_height;
    public List<ItemDrop.ItemData> GetAllItems() => m_inventory;
    public int NrOfItems() => m_inventory.Count;
    public float GetTotalWeight() => m_inventory.Sum(i => i.GetWeight());
    public bool ContainsItem(ItemDrop.ItemData item) => m_inventory.Contains(item);
    public ItemDrop.ItemData GetItemAt(int x, int y) => m_inventory.FirstOrDefault(i => i.m_gridPos.x == x && i.m_gridPos.y == y);

    public ItemDrop.ItemData GetAmmoItem(string ammoName, string matchPrefabName = null) =>
        m_inventory.FirstOrDefault(i => i.m_shared.m_isAmmo && i.m_shared.m_ammoType == ammoName);

    public int CountItems(string name, int quality = -1, bool matchWorldLevel = true) =>
        m_inventory.Where(i => i.m_shared.m_name == name && (quality < 0 || i.m_quality == quality)).Sum(i => i.m_stack);

    // Puts the item at a cell, stacking onto the same item or into the first free cell when none is given.
    public bool AddItem(ItemDrop.ItemData item, Vector2i? at = null)
    {
        var pos = at ?? FreeCell(item);
        if (pos.x < 0 || pos.x >= m_width || pos.y < 0 || pos.y >= m_height) return false;
        var there = GetItemAt(pos.x, pos.y);
        if (there != null)
        {
            if (there.m_shared != item.m_shared || there.m_stack + item.m_stack > there.m_shared.m_maxStackSize) return false;
            there.m_stack += item.m_stack;
        }
        else
        {
            item.m_gridPos = pos;
            m_inventory.Add(item);
        }
        m_onChanged?.Invoke();
        return true;
    }

    private Vector2i FreeCell(ItemDrop.ItemData item)
    {
        var stack = m_inventory.FirstOrDefault(i => i.m_shared == item.m_shared && i.m_stack + item.m_stack <= i.m_shared.m_maxStackSize);
        if (stack != null) return stack.m_gridPos;
        for (int y = 0; y < m_height; y++)
            for (int x = 0; x < m_width; x++)
                if (GetItemAt(x, y) == null) return new Vector2i(x, y);
        return new Vector2i(-1, -1);
    }

    public void RemoveItem(ItemDrop.ItemData item, int amount)
    {
        item.m_stack -= amount;
        if (item.m_stack <= 0) m_inventory.Remove(item);
        m_onChanged?.Invoke();
    }

    // Takes the whole stack out of the grid; the item keeps its count, to be put elsewhere.
    public void RemoveItem(ItemDrop.ItemData item)
    {
        m_inventory.Remove(item);
        m_onChanged?.Invoke();
    }

    public void RemoveItem(string name, int amount)
    {
        foreach (var item in m_inventory.Where(i => i.m_shared.m_name == name).ToList())
        {
            int take = Math.Min(amount, item.m_stack);
            RemoveItem(item, take);
            amount -= take;
            if (amount <= 0) break;
        }
    }
}

public sealed class Player : MonoBehaviour
{
    public static Player m_localPlayer;

    public string m_name = "Player";
    public float m_health = 25f, m_maxHealth = 25f;
    public float m_stamina = 50f, m_maxStamina = 50f;
    public float m_eitr, m_maxEitr;
    public float m_adrenaline, m_maxAdrenaline;
    public float m_speed = 4f;
    public float m_maxCarryWeight = 300f;
    public string m_currentBiome = "Meadows";
    public bool m_noCostCheat;
    public StatusEffect m_guardianSE;
    public float m_guardianPowerCooldown;
    public GameObject m_hovering;
    public CraftingStation m_currentStation;
    public PieceTable m_buildPieces;
    public GameObject m_placementGhost;
    public ItemDrop.ItemData m_ammoItem;
    public readonly List<Food> m_foods = new List<Food>();
    private readonly SEMan m_seman = new SEMan();
    private readonly Inventory m_inventory = new Inventory("Inventory", 8, 4);

    public sealed class Food
    {
        public ItemDrop.ItemData m_item;
        public float m_time;
    }

    private void Awake() => m_localPlayer = this;

    private void Update()
    {
        float dt = Time.deltaTime;
        foreach (var food in m_foods) food.m_time -= dt;
        m_foods.RemoveAll(f => f.m_time <= 0f);
        m_seman.Update(dt);
        if (m_guardianPowerCooldown > 0f) m_guardianPowerCooldown = Math.Max(0f, m_guardianPowerCooldown - dt);
    }

    public float GetHealth() => m_health;
    public float GetMaxHealth() => m_maxHealth + m_foods.Sum(f => f.m_item.m_shared.m_food);
    public float GetStamina() => m_stamina;
    public float GetMaxStamina() => m_maxStamina;
    public float GetEitr() => m_eitr;
    public float GetMaxEitr() => m_maxEitr;
    public float GetAdrenaline() => m_adrenaline;
    public float GetMaxAdrenaline() => m_maxAdrenaline;
    public List<Food> GetFoods() => m_foods;
    public SEMan GetSEMan() => m_seman;
    public Inventory GetInventory() => m_inventory;
    public float GetMaxCarryWeight() => m_maxCarryWeight;
    public float GetBodyArmor() => m_inventory.GetAllItems().Where(i => i.m_equipped).Sum(i => i.m_shared.m_armor);
    public ItemDrop.ItemData GetCurrentWeapon() => m_inventory.GetAllItems().FirstOrDefault(i => i.m_equipped && i.m_shared.m_armor <= 0f);
    public ItemDrop.ItemData GetAmmoItem() => m_ammoItem;
    public CraftingStation GetCurrentCraftingStation() => m_currentStation;
    public bool NoCostCheat() => m_noCostCheat;
    public string GetPlayerName() => m_name;
    public GameObject GetHoverObject() => m_hovering;
    public string GetCurrentBiome() => m_currentBiome;

    public void GetGuardianPowerHUD(out StatusEffect se, out float cooldown)
    {
        se = m_guardianSE;
        cooldown = m_guardianPowerCooldown;
    }

    // Eats a food or equips and unequips anything else.
    public void UseItem(Inventory inventory, ItemDrop.ItemData item)
    {
        if (item.m_shared.m_foodBurnTime > 0f)
        {
            if (m_foods.Count >= 3 || m_foods.Any(f => f.m_item.m_shared == item.m_shared)) return;
            var eaten = item.Clone();
            eaten.m_stack = 1;
            m_foods.Add(new Food { m_item = eaten, m_time = item.m_shared.m_foodBurnTime });
            inventory.RemoveItem(item, 1);
        }
        else if (item.m_shared.m_equipable) item.m_equipped = !item.m_equipped;
    }

    // Opens the hovered container, as E does.
    public void Interact()
    {
        var container = m_hovering != null ? m_hovering.GetComponentInParent<Container>() : null;
        if (container != null && InventoryGui.instance != null) InventoryGui.instance.Show(container);
    }

    // Chooses a piece of the build table, and so the ghost that the game places.
    public void SetSelectedPiece(Vector2Int p)
    {
        if (m_buildPieces == null) return;
        m_buildPieces.SetSelected(p);
        var piece = m_buildPieces.GetSelectedPiece();
        if (m_placementGhost != null) Destroy(m_placementGhost);
        m_placementGhost = piece != null ? new GameObject(piece.gameObject.name + " (ghost)") : null;
    }

    public Piece GetSelectedPiece() => m_buildPieces?.GetSelectedPiece();
}

public sealed class Container : MonoBehaviour
{
    public string m_name = "Chest";
    public int m_width = 5, m_height = 2;
    private Inventory m_inventory;
    public Inventory GetInventory() => m_inventory ??= new Inventory(m_name, m_width, m_height);
}

public sealed class CraftingStation : MonoBehaviour
{
    public string m_name = "Workbench";
    public int m_level = 1;
    public int GetLevel() => m_level;
}

/// <summary>
/// Derives straight from UnityEngine.Object, whereas the game's recipes are ScriptableObject
/// assets.
/// </summary>
public sealed class Recipe : UnityEngine.Object
{
    public ItemDrop m_item;
    public int m_amount = 1;
    public Piece.Requirement[] m_resources = Array.Empty<Piece.Requirement>();
}

public sealed class ZDO
{
    private readonly Dictionary<string, object> m_values = new Dictionary<string, object>();
    public void Set(string name, object value) => m_values[name] = value;
    public string GetString(string name, string defaultValue = "") => m_values.TryGetValue(name, out var v) && v is string s ? s : defaultValue;
    public float GetFloat(string name, float defaultValue = 0f) => m_values.TryGetValue(name, out var v) && v is float f ? f : defaultValue;
    public int GetInt(string name, int defaultValue = 0) => m_values.TryGetValue(name, out var v) && v is int i ? i : defaultValue;
}

public sealed class ZNetView : MonoBehaviour
{
    private readonly ZDO m_zdo = new ZDO();
    public ZDO GetZDO() => m_zdo;
}

// Smelts its queue, kept in the network data as item0..itemN, while fuel lasts.
public sealed class Smelter : MonoBehaviour
{
    public string m_name = "Smelter";
    public ItemDrop m_fuelItem;
    public int m_maxFuel = 20;
    public int m_maxOre = 10;
    public int m_fuelPerProduct = 2;
    public float m_secPerProduct = 30f;
    private ZNetView m_nview;

    private void Awake() => m_nview = GetComponent<ZNetView>() ?? gameObject.AddComponent<ZNetView>();

    private float GetFuel() => m_nview.GetZDO().GetFloat("fuel");
    private int GetQueueSize() => m_nview.GetZDO().GetInt("queued");
    private float GetBakeTimer() => m_nview.GetZDO().GetFloat("bakeTimer");

    public void AddFuel(int amount) => m_nview.GetZDO().Set("fuel", Math.Min(m_maxFuel, GetFuel() + amount));

    public bool QueueOre(string name)
    {
        int size = GetQueueSize();
        if (size >= m_maxOre) return false;
        m_nview.GetZDO().Set("item" + size, name);
        m_nview.GetZDO().Set("queued", size + 1);
        return true;
    }

    private void Update()
    {
        var zdo = m_nview.GetZDO();
        int size = GetQueueSize();
        if (size == 0 || (m_fuelItem != null && GetFuel() < m_fuelPerProduct)) return;
        float bake = GetBakeTimer() + Time.deltaTime;
        if (bake >= m_secPerProduct)
        {
            for (int i = 1; i < size; i++) zdo.Set("item" + (i - 1), zdo.GetString("item" + i));
            zdo.Set("item" + (size - 1), "");
            zdo.Set("queued", size - 1);
            if (m_fuelItem != null) zdo.Set("fuel", GetFuel() - m_fuelPerProduct);
            bake = 0f;
        }
        zdo.Set("bakeTimer", bake);
    }
}

// Burns one unit of fuel every m_secPerFuel seconds.
public sealed class Fireplace : MonoBehaviour
{
    public string m_name = "Campfire";
    public ItemDrop m_fuelItem;
    public float m_maxFuel = 10f;
    public float m_secPerFuel = 3f;
    public bool m_infiniteFuel;
    private ZNetView m_nview;

    private void Awake() => m_nview = GetComponent<ZNetView>() ?? gameObject.AddComponent<ZNetView>();

    public void AddFuel(float amount) => m_nview.GetZDO().Set("fuel", Math.Min(m_maxFuel, m_nview.GetZDO().GetFloat("fuel") + amount));

    private void Update()
    {
        if (m_infiniteFuel) return;
        float fuel = m_nview.GetZDO().GetFloat("fuel");
        if (fuel > 0f) m_nview.GetZDO().Set("fuel", Math.Max(0f, fuel - Time.deltaTime / m_secPerFuel));
    }
}

public sealed class Piece : MonoBehaviour
{
    public enum PieceCategory { Misc, Crafting, BuildingWorkbench, BuildingStonecutter, Furniture, Max }

    public string m_name = string.Empty;
    public Sprite m_icon;
    public PieceCategory m_category;
    public string m_description = string.Empty;

    public sealed class Requirement
    {
        public ItemDrop m_resItem;
        public int m_amount = 1;
        public int m_amountPerLevel = 1;
        public int GetAmount(int qualityLevel) => qualityLevel <= 1 ? m_amount : (qualityLevel - 1) * m_amountPerLevel;
    }
}

// A tool's build pieces by category, with the chosen category and the chosen piece in each.
public sealed class PieceTable : MonoBehaviour
{
    public readonly List<Piece> m_pieces = new List<Piece>();
    public Piece.PieceCategory m_selectedCategory;
    private readonly Dictionary<Piece.PieceCategory, int> m_selectedPiece = new Dictionary<Piece.PieceCategory, int>();

    public List<Piece.PieceCategory> GetCategories() => m_pieces.Select(p => p.m_category).Distinct().OrderBy(c => c).ToList();
    public List<Piece> GetPiecesInCategory(Piece.PieceCategory category) => m_pieces.Where(p => p.m_category == category).ToList();
    public List<Piece> GetPiecesInSelectedCategory() => GetPiecesInCategory(m_selectedCategory);
    public void SetCategory(int index) => m_selectedCategory = (Piece.PieceCategory)index;

    // x is the index within the category, as the game's 15-column grid counts it.
    public void SetSelected(Vector2Int p) => m_selectedPiece[m_selectedCategory] = p.y * 15 + p.x;

    public Piece GetSelectedPiece()
    {
        var pieces = GetPiecesInSelectedCategory();
        int index = m_selectedPiece.TryGetValue(m_selectedCategory, out var i) ? i : 0;
        return index >= 0 && index < pieces.Count ? pieces[index] : null;
    }
}
