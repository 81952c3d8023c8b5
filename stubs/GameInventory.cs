// Stand-in for the game's inventory window (InventoryGui, InventoryGrid; global namespace). Its
// handlers do the plainest real thing: pick up, place, move, split, use, drop, take all, stack all,
// craft after the craft time, repair and open the game's dialogs. Non-public members carry the names
// and types that the game has.
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public sealed class InventoryGrid : MonoBehaviour
{
    public enum Modifier { Select, Split, Move }

    public Action<InventoryGrid, ItemDrop.ItemData, Vector2i, Modifier> m_onSelected;
    public Action<InventoryGrid, ItemDrop.ItemData, Vector2i> m_onRightClick;
    private Inventory m_inventory;

    public void UpdateInventory(Inventory inventory) => m_inventory = inventory;
    public Inventory GetInventory() => m_inventory;
}

public sealed class InventoryGui : MonoBehaviour
{
    public static InventoryGui instance { get; private set; }

    private class RecipeDataPair
    {
        public RecipeDataPair(Recipe recipe, ItemDrop.ItemData item, bool canCraft) { Recipe = recipe; ItemData = item; CanCraft = canCraft; }
        public Recipe Recipe { get; }
        public ItemDrop.ItemData ItemData { get; }
        public bool CanCraft { get; }
    }

    public RectTransform m_inventoryRoot;
    public TMP_Text m_playerName;
    public InventoryGrid m_playerGrid;
    private InventoryGrid m_containerGrid;
    private Container m_currentContainer;
    private ItemDrop.ItemData m_dragItem;
    private Inventory m_dragInventory;
    private int m_dragAmount = 1;
    private GameObject m_dragGo;
    public RectTransform m_splitDialog, m_skillsDialog, m_textsDialog, m_variantDialog;
    public GameObject m_trophiesPanel;
    public Button m_takeAllButton, m_stackAllButton, m_dropButton;
    public Toggle m_pvp;
    public Button m_tabCraft, m_tabUpgrade, m_craftButton, m_repairButton, m_variantButton;
    public float m_craftDuration = 2f;
    public GameObject[] m_recipeRequirementList = Array.Empty<GameObject>();
    private readonly List<RecipeDataPair> m_availableRecipes = new List<RecipeDataPair>();
    private RecipeDataPair m_selectedRecipe;
    private float m_craftTimer = -1f;
    private bool m_visible;

    private void Awake()
    {
        instance = this;
        GetComponent<Canvas>().sortingOrder = 10;
        m_inventoryRoot = GameUi.Panel(transform, "root", Vector2.zero, new Vector2(1400f, 800f), new Color(.25f, .2f, .15f, .95f));
        var root = m_inventoryRoot;
        m_playerName = GameUi.Text(root, "PlayerName", "", new Vector2(-500f, 370f), new Vector2(300f, 40f));
        m_playerName.font = new TMP_FontAsset { name = "Norse", material = new Material((Shader)null) { name = "Norse SDF" } };
        m_playerGrid = GameUi.Panel(root, "PlayerGrid", new Vector2(-300f, 100f), new Vector2(600f, 300f), new Color(0f, 0f, 0f, .3f)).gameObject.AddComponent<InventoryGrid>();
        m_containerGrid = GameUi.Panel(root, "ContainerGrid", new Vector2(-300f, -250f), new Vector2(600f, 200f), new Color(0f, 0f, 0f, .3f)).gameObject.AddComponent<InventoryGrid>();
        foreach (var grid in new[] { m_playerGrid, m_containerGrid })
        {
            grid.m_onSelected = OnSelectedItem;
            grid.m_onRightClick = OnRightClickItem;
        }
        m_takeAllButton = GameUi.Button(root, "TakeAll", "Take all", new Vector2(-500f, -370f), OnTakeAll);
        m_stackAllButton = GameUi.Button(root, "StackAll", "Place stacks", new Vector2(-280f, -370f), OnStackAll);
        m_dropButton = GameUi.Button(root, "DropAll", "Drop all", new Vector2(-60f, -370f), OnDropAll);
        m_pvp = GameUi.Panel(root, "PVP", new Vector2(-600f, 370f), new Vector2(40f, 40f), Color.gray).gameObject.AddComponent<Toggle>();
        m_tabCraft = GameUi.Button(root, "TabCraft", "Craft", new Vector2(300f, 370f), OnTabCraftPressed);
        m_tabUpgrade = GameUi.Button(root, "TabUpgrade", "Upgrade", new Vector2(520f, 370f), OnTabUpgradePressed);
        m_craftButton = GameUi.Button(root, "Craft", "Craft", new Vector2(520f, -370f), OnCraftPressed);
        m_repairButton = GameUi.Button(root, "Repair", "Repair", new Vector2(300f, -370f), OnRepairPressed);
        m_variantButton = GameUi.Button(root, "Style", "Style", new Vector2(300f, -320f), () => m_variantDialog.gameObject.SetActive(true));
        m_splitDialog = Dialog("SplitDialog");
        m_skillsDialog = Dialog("SkillsDialog");
        m_textsDialog = Dialog("TextsDialog");
        m_variantDialog = Dialog("VariantDialog");
        m_trophiesPanel = Dialog("TrophiesFrame").gameObject;
        m_tabCraft.interactable = false;
        gameObject.SetActive(true);
        m_inventoryRoot.gameObject.SetActive(false);
    }

    // A dialog of the game's own over the inventory, closed by its Close button.
    private RectTransform Dialog(string name)
    {
        var dialog = GameUi.Panel(transform, name, Vector2.zero, new Vector2(700f, 500f), new Color(.3f, .25f, .2f));
        GameUi.Button(dialog, "Close", "Close", new Vector2(0f, -220f), () => dialog.gameObject.SetActive(false));
        dialog.gameObject.SetActive(false);
        return dialog;
    }

    public static bool IsVisible() => instance != null && instance.m_visible;
    public bool InCraftTab() => !m_tabCraft.interactable;

    public void Show(Container container)
    {
        var player = Player.m_localPlayer;
        m_visible = true;
        m_inventoryRoot.gameObject.SetActive(true);
        m_currentContainer = container;
        m_playerGrid.UpdateInventory(player?.GetInventory());
        m_containerGrid.UpdateInventory(container?.GetInventory());
        m_containerGrid.gameObject.SetActive(container != null);
        m_playerName.text = player?.GetPlayerName() ?? "";
        m_pvp.isOn = false;
        UpdateCraftingPanel();
    }

    public void Hide()
    {
        m_visible = false;
        m_currentContainer = null;
        m_containerGrid.UpdateInventory(null);
        SetupDragItem(null, null, 1);
        m_inventoryRoot.gameObject.SetActive(false);
    }

    private void Update()
    {
        var keys = Keyboard.current;
        if (keys != null && keys[Key.Tab].wasPressedThisFrame && !TextInput.IsVisible() && !Menu.IsVisible())
        {
            if (m_visible) Hide(); else Show(null);
        }
        if (!m_visible) return;
        bool showContainerButtons = m_currentContainer != null;
        m_takeAllButton.gameObject.SetActive(showContainerButtons);
        m_stackAllButton.gameObject.SetActive(showContainerButtons);
        m_dropButton.gameObject.SetActive(showContainerButtons);
        m_repairButton.interactable = Player.m_localPlayer?.GetCurrentCraftingStation() != null && Damaged() != null;
        m_craftButton.interactable = m_selectedRecipe != null && m_selectedRecipe.CanCraft && m_craftTimer < 0f;
        if (m_craftTimer >= 0f)
        {
            m_craftTimer += Time.deltaTime;
            if (m_craftTimer >= m_craftDuration)
            {
                m_craftTimer = -1f;
                DoCrafting(Player.m_localPlayer);
            }
        }
    }

    private void SetupDragItem(ItemDrop.ItemData item, Inventory inventory, int amount)
    {
        if (m_dragGo != null) { Destroy(m_dragGo); m_dragGo = null; }
        m_dragItem = item;
        m_dragInventory = inventory;
        m_dragAmount = amount;
        if (item != null) m_dragGo = GameUi.Panel(transform, "DragItem", Vector2.zero, new Vector2(64f, 64f), Color.white).gameObject;
    }

    private void OnSelectedItem(InventoryGrid grid, ItemDrop.ItemData item, Vector2i pos, InventoryGrid.Modifier mod)
    {
        var player = Player.m_localPlayer;
        if (m_dragItem != null)
        {
            // Places the held stack (or the split part of it) at the cell.
            var target = grid.GetInventory();
            if (item == m_dragItem) { SetupDragItem(null, null, 1); return; }
            if (m_dragAmount < m_dragItem.m_stack)
            {
                var part = m_dragItem.Clone();
                part.m_stack = m_dragAmount;
                if (target.AddItem(part, pos)) m_dragInventory.RemoveItem(m_dragItem, m_dragAmount);
            }
            else if (item == null || item.m_shared == m_dragItem.m_shared)
            {
                m_dragInventory.RemoveItem(m_dragItem);
                if (!target.AddItem(m_dragItem, pos)) m_dragInventory.AddItem(m_dragItem, m_dragItem.m_gridPos);
            }
            else
            {
                // Swaps the two stacks.
                var from = m_dragItem.m_gridPos;
                m_dragInventory.RemoveItem(m_dragItem);
                target.RemoveItem(item);
                target.AddItem(m_dragItem, pos);
                m_dragInventory.AddItem(item, from);
            }
            SetupDragItem(null, null, 1);
            return;
        }
        if (item == null) return;
        var inventory = grid.GetInventory();
        if (mod == InventoryGrid.Modifier.Move && m_currentContainer != null)
        {
            var other = inventory == player.GetInventory() ? m_currentContainer.GetInventory() : player.GetInventory();
            inventory.RemoveItem(item);
            if (!other.AddItem(item)) inventory.AddItem(item, item.m_gridPos);
        }
        else if (mod == InventoryGrid.Modifier.Split && item.m_stack > 1)
            SetupDragItem(item, inventory, item.m_stack / 2);
        else
            SetupDragItem(item, inventory, item.m_stack);
    }

    private void OnRightClickItem(InventoryGrid grid, ItemDrop.ItemData item, Vector2i pos)
    {
        if (item != null && Player.m_localPlayer != null) Player.m_localPlayer.UseItem(grid.GetInventory(), item);
    }

    // Drops the held stack out of the inventory, into the world.
    private void OnDropOutside()
    {
        if (m_dragItem == null) return;
        var dropped = m_dragItem.Clone();
        dropped.m_stack = m_dragAmount;
        m_dragInventory.RemoveItem(m_dragItem, m_dragAmount);
        m_dropped.Add(dropped);
        SetupDragItem(null, null, 1);
    }

    /// <summary>
    /// Dropped stacks are only gathered in this list here; the game puts dropped items into the
    /// world as pickups.
    /// </summary>
    public readonly List<ItemDrop.ItemData> m_dropped = new List<ItemDrop.ItemData>();

    private void OnTakeAll()
    {
        var player = Player.m_localPlayer.GetInventory();
        var chest = m_currentContainer.GetInventory();
        foreach (var item in chest.GetAllItems().ToList())
        {
            chest.RemoveItem(item);
            if (!player.AddItem(item)) { chest.AddItem(item, item.m_gridPos); }
        }
    }

    private void OnStackAll()
    {
        var player = Player.m_localPlayer.GetInventory();
        var chest = m_currentContainer.GetInventory();
        foreach (var item in player.GetAllItems().Where(i => chest.GetAllItems().Any(c => c.m_shared == i.m_shared)).ToList())
        {
            player.RemoveItem(item);
            if (!chest.AddItem(item)) player.AddItem(item, item.m_gridPos);
        }
    }

    private void OnDropAll()
    {
        var chest = m_currentContainer.GetInventory();
        foreach (var item in chest.GetAllItems().ToList())
        {
            chest.RemoveItem(item);
            m_dropped.Add(item);
        }
    }

    public void OnOpenSkills() => m_skillsDialog.gameObject.SetActive(true);
    public void OnOpenTrophies() => m_trophiesPanel.SetActive(true);
    public void OnOpenTexts() => m_textsDialog.gameObject.SetActive(true);

    private void OnTabCraftPressed()
    {
        m_tabCraft.interactable = false;
        m_tabUpgrade.interactable = true;
        UpdateCraftingPanel();
    }

    private void OnTabUpgradePressed()
    {
        m_tabCraft.interactable = true;
        m_tabUpgrade.interactable = false;
        UpdateCraftingPanel();
    }

    // Craft tab: every known recipe, craftable when the player holds its resources. Upgrade tab: the
    // player's items of a recipe below their top quality.
    private void UpdateCraftingPanel()
    {
        var player = Player.m_localPlayer;
        m_availableRecipes.Clear();
        if (player == null || ObjectDB.instance == null) return;
        var inventory = player.GetInventory();
        // Every recipe in ObjectDB is listed here, where the game lists only the recipes the
        // player has learned and the current station allows.
        foreach (var recipe in ObjectDB.instance.m_recipes)
        {
            if (InCraftTab())
                m_availableRecipes.Add(new RecipeDataPair(recipe, null, HaveRequirements(inventory, recipe, 1)));
            else
                foreach (var item in inventory.GetAllItems().Where(i => i.m_shared == recipe.m_item.m_itemData.m_shared && i.m_quality < i.m_shared.m_maxQuality))
                    m_availableRecipes.Add(new RecipeDataPair(recipe, item, HaveRequirements(inventory, recipe, item.m_quality + 1)));
        }
        SetRecipe(m_availableRecipes.Count > 0 ? 0 : -1, false);
    }

    /// <summary>
    /// Only item counts are checked in this stub; the game's check also requires the recipe's
    /// crafting station at a high enough level.
    /// </summary>
    private static bool HaveRequirements(Inventory inventory, Recipe recipe, int level) =>
        recipe.m_resources.All(r => inventory.CountItems(r.m_resItem.m_itemData.m_shared.m_name) >= r.GetAmount(level));

    /// <summary>
    /// The center argument is ignored here; in the game it scrolls the recipe list to bring the
    /// chosen recipe into view.
    /// </summary>
    private void SetRecipe(int index, bool center)
    {
        m_selectedRecipe = index >= 0 && index < m_availableRecipes.Count ? m_availableRecipes[index] : null;
        m_craftTimer = -1f;
    }

    private void OnCraftPressed()
    {
        if (m_selectedRecipe != null && m_selectedRecipe.CanCraft) m_craftTimer = 0f;
    }

    private void DoCrafting(Player player)
    {
        var recipe = m_selectedRecipe?.Recipe;
        if (recipe == null || player == null) return;
        var inventory = player.GetInventory();
        var upgrade = m_selectedRecipe.ItemData;
        int level = upgrade != null ? upgrade.m_quality + 1 : 1;
        if (!HaveRequirements(inventory, recipe, level)) return;
        foreach (var r in recipe.m_resources) inventory.RemoveItem(r.m_resItem.m_itemData.m_shared.m_name, r.GetAmount(level));
        if (upgrade != null)
        {
            upgrade.m_quality = level;
            upgrade.m_durability = upgrade.GetMaxDurability();
        }
        else
        {
            var made = recipe.m_item.m_itemData.Clone();
            made.m_stack = recipe.m_amount;
            made.m_durability = made.GetMaxDurability();
            inventory.AddItem(made);
        }
        int index = m_availableRecipes.IndexOf(m_selectedRecipe);
        UpdateCraftingPanel();
        SetRecipe(Math.Min(index, m_availableRecipes.Count - 1), false);
    }

    private ItemDrop.ItemData Damaged() =>
        Player.m_localPlayer?.GetInventory().GetAllItems().FirstOrDefault(i => i.m_shared.m_useDurability && i.m_durability < i.GetMaxDurability());

    private void OnRepairPressed()
    {
        // This repairs the first damaged item of any kind, while the game repairs only items that
        // the current crafting station can repair.
        var item = Damaged();
        if (item != null) item.m_durability = item.GetMaxDurability();
    }
}
