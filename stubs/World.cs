// Part of the game stand-in: a small world as the game would have it loaded, for a run of the plug-in
// in the stand-in host: a local player with items, foods and effects, the HUD, the inventory window
// with a chest and recipes, the map with pins, the escape menu, a hammer's pieces, a smelter and a fire.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;

public sealed class World
{
    public Player Player;
    public Container Chest;
    public Smelter Smelter;
    public Fireplace Fire;
    public Hud Hud;
    public InventoryGui Inventory;
    public Minimap Map;
    public Menu Menu;
    public readonly Dictionary<string, ItemDrop> Items = new Dictionary<string, ItemDrop>();

    public static World Create()
    {
        Engine.Reset();
        TextInput.m_visible = false;
        var world = new World();
        Localization.instance = new Localization();
        Localization.instance.m_translations["biome_meadows"] = "Meadows";
        ZInput.instance = new ZInput();
        ZInput.instance.m_bindings["GP"] = "F";
        new GameObject("_GameMain").AddComponent<EnvMan>();
        new GameObject("GameCamera").AddComponent<GameCamera>();
        new GameObject("ObjectDB").AddComponent<ObjectDB>();

        var wood = world.Item("Wood", "Wood", 50, 2f);
        var stone = world.Item("Stone", "Stone", 50, 2f);
        var ore = world.Item("CopperOre", "Copper ore", 30, 10f);
        var club = world.Item("Club", "Club", 1, 2f, durable: true, quality: 4);
        var berries = world.Item("Raspberry", "Raspberries", 50, .1f);
        berries.m_itemData.m_shared.m_foodBurnTime = 600f;
        berries.m_itemData.m_shared.m_food = 7f;
        var helmet = world.Item("HelmetLeather", "Leather helmet", 1, 1f, durable: true, quality: 4);
        helmet.m_itemData.m_shared.m_armor = 2f;
        var torch = world.Item("Torch", "Torch", 1, 1f, durable: true);
        ObjectDB.instance.m_recipes.Add(world.MakeRecipe(club, (wood, 6, 3)));
        ObjectDB.instance.m_recipes.Add(world.MakeRecipe(torch, (wood, 1, 1), (stone, 1, 1)));

        world.Player = new GameObject("Player").AddComponent<Player>();
        world.Player.gameObject.AddComponent<PlayerController>();
        world.Player.m_name = "Ragnhild";
        world.Player.m_health = 20f;
        world.Player.m_eitr = 10f;
        world.Player.m_maxEitr = 40f;
        world.Player.m_adrenaline = 6f;
        world.Player.m_maxAdrenaline = 20f;
        world.Player.m_guardianSE = new StatusEffect { name = "GP_Eikthyr", m_name = "Eikthyr", m_icon = GameUi.Icon("eikthyr") };
        world.Player.m_foods.Add(new Player.Food { m_item = berries.m_itemData.Clone(), m_time = 420f });
        world.Player.GetSEMan().m_statusEffects.Add(new StatusEffect { name = "Rested", m_name = "Rested", m_icon = GameUi.Icon("rested"), m_ttl = 480f, m_time = 60f });
        world.Player.GetSEMan().m_statusEffects.Add(new StatusEffect { name = "Inspiration", m_name = "Inspiration", m_icon = GameUi.Icon("inspiration"), m_iconText = "3" });
        var inventory = world.Player.GetInventory();
        inventory.AddItem(world.Stack(club, 1), new Vector2i(0, 0));
        inventory.AddItem(world.Stack(wood, 20), new Vector2i(1, 0));
        inventory.AddItem(world.Stack(berries, 5), new Vector2i(2, 0));
        var worn = world.Stack(helmet, 1);
        worn.m_durability = 100f;
        worn.m_equipped = true;
        inventory.AddItem(worn, new Vector2i(0, 1));

        world.Chest = new GameObject("piece_chest_wood").AddComponent<Container>();
        world.Chest.m_name = "Chest";
        world.Chest.GetInventory().AddItem(world.Stack(stone, 12), new Vector2i(0, 0));
        world.Chest.GetInventory().AddItem(world.Stack(wood, 10), new Vector2i(1, 0));
        world.Player.m_currentStation = new GameObject("piece_workbench").AddComponent<CraftingStation>();

        world.Smelter = new GameObject("smelter").AddComponent<Smelter>();
        world.Smelter.m_fuelItem = world.Item("Coal", "Coal", 50, 2f);
        world.Smelter.AddFuel(5);
        world.Smelter.QueueOre("CopperOre");
        world.Smelter.QueueOre("CopperOre");
        world.Fire = new GameObject("fire_pit").AddComponent<Fireplace>();
        world.Fire.m_fuelItem = wood;
        world.Fire.AddFuel(4f);

        var hammer = new GameObject("Hammer").AddComponent<PieceTable>();
        hammer.m_pieces.Add(world.MakePiece("Workbench", Piece.PieceCategory.Crafting));
        hammer.m_pieces.Add(world.MakePiece("Wood wall", Piece.PieceCategory.BuildingWorkbench));
        hammer.m_pieces.Add(world.MakePiece("Wood floor", Piece.PieceCategory.BuildingWorkbench));
        hammer.m_pieces.Add(world.MakePiece("Dřevěná postel", Piece.PieceCategory.Furniture));
        hammer.m_pieces.Add(world.MakePiece("Chest", Piece.PieceCategory.Furniture));
        hammer.m_selectedCategory = Piece.PieceCategory.Crafting;
        world.Player.m_buildPieces = hammer;

        world.Hud = GameUi.Make<Hud>("Hud");
        world.Inventory = GameUi.Make<InventoryGui>("InventoryGui");
        world.Map = GameUi.Make<Minimap>("Minimap");
        world.Map.AddPin(new Vector3(300f, 0f, 200f), Minimap.PinType.Icon0, "Home", true, false);
        world.Map.AddPin(new Vector3(-400f, 0f, 900f), Minimap.PinType.Boss, "Eikthyr", true, false);
        world.Map.AddPin(new Vector3(120f, 0f, -250f), Minimap.PinType.Icon3, "Copper", true, true);
        world.Menu = GameUi.Make<Menu>("Menu");
        return world;
    }

    public ItemDrop Item(string prefab, string name, int maxStack, float weight, bool durable = false, int quality = 1)
    {
        var drop = new GameObject(prefab).AddComponent<ItemDrop>();
        var shared = drop.m_itemData.m_shared;
        shared.m_name = name;
        shared.m_description = "A " + name.ToLowerInvariant() + ".";
        shared.m_icons = new[] { GameUi.Icon(prefab) };
        shared.m_maxStackSize = maxStack;
        shared.m_weight = weight;
        shared.m_useDurability = durable;
        shared.m_equipable = durable;
        shared.m_maxQuality = quality;
        drop.m_itemData.m_dropPrefab = drop.gameObject;
        drop.gameObject.SetActive(false);
        ObjectDB.instance.m_items.Add(drop.gameObject);
        Items[prefab] = drop;
        return drop;
    }

    public ItemDrop.ItemData Stack(ItemDrop drop, int amount)
    {
        var item = drop.m_itemData.Clone();
        item.m_stack = amount;
        item.m_durability = item.GetMaxDurability();
        return item;
    }

    private Recipe MakeRecipe(ItemDrop item, params (ItemDrop res, int amount, int perLevel)[] resources)
    {
        var recipe = new Recipe { name = "Recipe_" + item.gameObject.name, m_item = item };
        var list = new List<Piece.Requirement>();
        foreach (var (res, amount, perLevel) in resources) list.Add(new Piece.Requirement { m_resItem = res, m_amount = amount, m_amountPerLevel = perLevel });
        recipe.m_resources = list.ToArray();
        return recipe;
    }

    private Piece MakePiece(string name, global::Piece.PieceCategory category)
    {
        var piece = new GameObject("piece_" + name.Replace(' ', '_').ToLowerInvariant()).AddComponent<Piece>();
        piece.m_name = name;
        piece.m_category = category;
        piece.m_icon = GameUi.Icon(piece.gameObject.name);
        piece.gameObject.SetActive(false);
        return piece;
    }

    // Where the player looks.
    public void LookAt(Component target) => Player.m_hovering = target != null ? target.gameObject : null;
}
