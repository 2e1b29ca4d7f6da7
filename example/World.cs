/*
 * Builds a small game scene for the example run: four item definitions entered in a Registry, two
 * of them also in a ProductManager, slot UIs bound to the player's cash slot, a hotbar slot and
 * two storage slots, and the HUD, cursor, item UI manager and two stations. Singleton components
 * set Instance when they are constructed, so the ones created here are what static lookups find.
 * The caller seeds slots with PutCash, sets input and the slot under the cursor, then advances
 * time with Frame.
 */
using Il2CppScheduleOne;
using Il2CppScheduleOne.ItemFramework;
using Il2CppScheduleOne.ObjectScripts;
using Il2CppScheduleOne.PlayerScripts;
using Il2CppScheduleOne.Product;
using Il2CppScheduleOne.Storage;
using Il2CppScheduleOne.UI;
using Il2CppScheduleOne.UI.Items;
using MelonLoader;
using UnityEngine;

namespace Example;

/// <summary>
/// The host's game world in its plainest form: a registry of four items, the player's inventory and
/// its cash slot, the inventory UI with a hotbar slot and two storage slots, the stations and a
/// storage visualizer.
/// </summary>
public class World
{
    public readonly ItemDefinition Cash = new() { ID = "cash", Name = "Cash", StackLimit = 10000 };
    public readonly ProductDefinition DefaultWeed = new() { ID = "defaultweed", Name = "Weed", StackLimit = 20 };
    public readonly ProductDefinition MixedWeed = new() { ID = "mixedweed", Name = "Mixed Weed", StackLimit = 20 };
    public readonly ItemDefinition Baggie = new() { ID = "baggie", Name = "Baggie", StackLimit = 20 };

    public readonly PlayerInventory Inventory = new GameObject("Player").AddComponent<PlayerInventory>();
    public readonly HUD Hud = new GameObject("HUD").AddComponent<HUD>();
    public readonly CursorManager Cursor = new GameObject("Cursor").AddComponent<CursorManager>();
    public readonly ItemUIManager Manager = new GameObject("ItemUIManager").AddComponent<ItemUIManager>();
    /// <summary>
    /// Assigned in the constructor, because a field initializer cannot read the instance field
    /// Inventory whose cashSlot it wraps.
    /// </summary>
    public readonly ItemSlotUI CashSlot;
    public readonly ItemSlotUI Hotbar = SlotUI<ItemSlotUI>("Hotbar", new HotbarSlot());
    public readonly ItemSlotUI StorageA = SlotUI<ItemSlotUI>("StorageA", new ItemSlot());
    public readonly ItemSlotUI StorageB = SlotUI<ItemSlotUI>("StorageB", new ItemSlot());

    public readonly MixingStation Station = new GameObject("MixingStation").AddComponent<MixingStation>();
    public readonly DryingRack Rack = new GameObject("DryingRack").AddComponent<DryingRack>();
    public readonly StorageVisualizer Visualizer = new GameObject("Shelf").AddComponent<StorageVisualizer>();

    public World()
    {
        var registry = new GameObject("Registry").AddComponent<Registry>();
        foreach (var item in new[] { Cash, DefaultWeed, MixedWeed, Baggie })
            registry.ItemRegistry.Add(new ItemRegister { ID = item.ID, name = item.Name, Definition = item });
        var products = new GameObject("ProductManager").AddComponent<ProductManager>();
        products.AllProducts.Add(DefaultWeed);
        products.AllProducts.Add(MixedWeed);

        CashSlot = SlotUI<CashSlotUI>("CashSlot", Inventory.cashSlot);
        Hud.CashSlotHintAnim = Hud.gameObject.AddComponent<Animation>();
        Hud.CashSlotHintAnimCanvasGroup = Hud.gameObject.AddComponent<CanvasGroup>();
        Hud.cashSlotUI = (RectTransform)CashSlot.transform;
        Manager.InfoPanel = new GameObject("InfoPanel").AddComponent<ItemInfoPanel>();
        // A slot listed in PlayerSlots makes GetQuickMoveSlots return StorageSlots, and any other
        // slot gets PlayerSlots.
        Manager.PlayerSlots.AddRange(new[] { Inventory.cashSlot, Hotbar.assignedSlot });
        Manager.StorageSlots.AddRange(new[] { StorageA.assignedSlot, StorageB.assignedSlot });

        // The game starts its stations: the engine wakes the rack, the network initializes the station.
        Rack.Awake();
        Station.NetworkInitialize___Early();
    }

    private static T SlotUI<T>(string name, ItemSlot slot) where T : ItemSlotUI, new()
    {
        var slotUI = new GameObject(name).AddComponent<T>();
        slotUI.assignedSlot = slot;
        // Every slot UI gets an ItemUI_Cash, so UpdateUI, which only updates an ItemUI_Cash, can
        // show a balance in any slot, the hotbar included.
        slotUI.ItemUI = slotUI.gameObject.AddComponent<ItemUI_Cash>();
        return slotUI;
    }

    public void PutCash(ItemSlotUI slotUI, float balance)
    {
        // The cast holds because GetDefaultInstance returns a CashInstance for a definition whose
        // ID is "cash".
        var cash = (CashInstance)Cash.GetDefaultInstance();
        cash.SetBalance(balance);
        slotUI.assignedSlot.SetStoredItem(cash);
        // Copies the balance into the slot's ItemUI_Cash; without this DisplayedBalance keeps its
        // old value, 0 for a new slot.
        slotUI.UpdateUI();
    }

    public static float Balance(ItemSlotUI slotUI) => (slotUI.assignedSlot.ItemInstance as CashInstance)?.Balance ?? 0f;

    /// <summary>One frame: the UI's update, then the coroutines; a button pressed lasts one frame.</summary>
    public void Frame()
    {
        Manager.Update();
        // Coroutines step after the manager's update, so one started during Update runs to its
        // first yield there and then resumes in this same frame's Step.
        MelonCoroutines.Step();
        // Clearing Pressed after both makes GetButtonDown true for a single frame, while Held
        // stays until the caller clears it.
        GameInput.Pressed.Clear();
    }
}
