// Stand-in for the game that hosts the mod (the Il2CppScheduleOne namespaces): items and their
// registry, slots and cash, the inventory UI and its drag and drop, stations and a storage visualizer.
// Input and what lies under the cursor are state that the host sets each frame.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.CompilerServices;
using Il2CppScheduleOne.DevUtilities;
using Il2CppScheduleOne.ItemFramework;
using Il2CppScheduleOne.UI.Items;
using Il2CppTMPro;
using UnityEngine;

namespace Il2CppScheduleOne.DevUtilities
{
    /// <summary>Instance is the last object of T created.</summary>
    public class Singleton<T> : MonoBehaviour where T : Singleton<T>
    {
        public static T Instance { get; private set; }

        protected Singleton() => Instance = (T)this;
    }

    public class NetworkSingleton<T> : Singleton<T> where T : NetworkSingleton<T>
    {
        public static bool InstanceExists => Instance != null;
    }

    public class PlayerSingleton<T> : Singleton<T> where T : PlayerSingleton<T>
    {
    }
}

namespace Il2CppScheduleOne
{
    public class ItemRegister : Il2CppSystem.Object
    {
        public string ID;
        public string name;
        public ItemDefinition Definition;
    }

    public class Registry : Singleton<Registry>
    {
        public Il2CppSystem.Collections.Generic.List<ItemRegister> ItemRegistry = new();

        public static ItemDefinition GetItem(string id)
        {
            foreach (var register in Instance.ItemRegistry)
                if (register.ID == id) return register.Definition;
            return null;
        }
    }

    public static class GameInput
    {
        public enum ButtonCode
        {
            PrimaryClick,
            SecondaryClick,
            MiddleClick
        }

        // The input state: the host sets it each frame.
        public static bool IsGamepad;
        public static float MouseScrollDelta;
        public static readonly HashSet<ButtonCode> Held = new();
        public static readonly HashSet<ButtonCode> Pressed = new();

        public static bool GetCurrentInputDeviceIsGamepad() => IsGamepad;

        public static bool GetButton(ButtonCode button) => Held.Contains(button);

        public static bool GetButtonDown(ButtonCode button) => Pressed.Contains(button);
    }
}

namespace Il2CppScheduleOne.Core.Items.Framework
{
    public class BaseItemDefinition : ScriptableObject
    {
        public string ID;
        public string Name;
        public int StackLimit;
    }
}

namespace Il2CppScheduleOne.ItemFramework
{
    public class ItemDefinition : Core.Items.Framework.BaseItemDefinition
    {
        public ItemInstance GetDefaultInstance() =>
            ID == "cash" ? new CashInstance { Definition = this } : new ItemInstance { Definition = this };
    }

    public class ItemInstance : Il2CppSystem.Object
    {
        public ItemDefinition Definition;
        public int Quantity = 1;
    }

    public class CashInstance : ItemInstance
    {
        public float Balance { get; private set; }

        public void ChangeBalance(float change) => Balance += change;

        public void SetBalance(float balance) => Balance = balance;
    }

    public class ItemSlot : Il2CppSystem.Object
    {
        public bool IsLocked;
        public bool IsAddLocked;

        // The IDs that the slot takes; an empty filter takes every item.
        public List<string> HardFilter = new();
        public List<string> PlayerFilter = new();

        public ItemInstance ItemInstance { get; private set; }

        public int Quantity => ItemInstance?.Quantity ?? 0;

        public void SetStoredItem(ItemInstance instance) => ItemInstance = instance;

        public void ClearStoredInstance() => ItemInstance = null;

        // Sends the slot's contents to the other players: there are none here.
        public void ReplicateStoredInstance() { }

        public bool DoesItemMatchHardFilters(ItemInstance item) => Matches(HardFilter, item);

        public bool DoesItemMatchPlayerFilters(ItemInstance item) => Matches(PlayerFilter, item);

        private static bool Matches(List<string> filter, ItemInstance item) =>
            filter.Count == 0 || filter.Contains(item.Definition.ID);
    }

    public class HotbarSlot : ItemSlot
    {
    }

    public class CashSlot : HotbarSlot
    {
    }
}

namespace Il2CppScheduleOne.Product
{
    public enum EDrugType
    {
        Weed,
        Meth,
        Cocaine
    }

    public class ProductDefinition : ItemDefinition
    {
        public EDrugType DrugType;
    }

    public class ProductManager : NetworkSingleton<ProductManager>
    {
        public Il2CppSystem.Collections.Generic.List<ProductDefinition> AllProducts = new();
    }
}

namespace Il2CppScheduleOne.Money
{
    public static class MoneyManager
    {
        public static string FormatAmount(float amount) => "$" + amount.ToString("N0", CultureInfo.InvariantCulture);
    }
}

namespace Il2CppScheduleOne.PlayerScripts
{
    public class PlayerInventory : PlayerSingleton<PlayerInventory>
    {
        public CashSlot cashSlot = new();
    }
}

namespace Il2CppScheduleOne.UI.Items
{
    public class ItemUI : MonoBehaviour
    {
    }

    public class ItemUI_Cash : ItemUI
    {
        public float DisplayedBalance { get; private set; }

        public void SetDisplayedBalance(float balance) => DisplayedBalance = balance;
    }

    public class ItemInfoPanel : MonoBehaviour
    {
        public ItemInstance CurrentItem { get; private set; }
        public bool IsOpen { get; private set; }

        public void Open(ItemInstance item, RectTransform rect)
        {
            CurrentItem = item;
            IsOpen = true;
        }

        public void Close()
        {
            CurrentItem = null;
            IsOpen = false;
        }
    }

    /// <summary>An item shown outside the slots, such as in a shop list.</summary>
    public class ItemInfoHoverable : MonoBehaviour
    {
        public ItemInstance AssignedItem;
    }
}

namespace Il2CppScheduleOne.UI
{
    public class HUD : Singleton<HUD>
    {
        public Animation CashSlotHintAnim;
        public CanvasGroup CashSlotHintAnimCanvasGroup;
        public RectTransform cashSlotUI;
    }

    public class CursorManager : Singleton<CursorManager>
    {
        public enum ECursorType
        {
            Default,
            OpenHand,
            Grab
        }

        public ECursorType Appearance { get; private set; }

        public void SetCursorAppearance(ECursorType type) => Appearance = type;
    }

    public class ItemSlotUI : MonoBehaviour
    {
        public ItemSlot assignedSlot;
        public ItemUI ItemUI;
        public bool IsBeingDragged;

        public bool IsVisible { get; private set; } = true;

        public RectTransform Rect => (RectTransform)transform;

        public void SetVisible(bool shown = true) => IsVisible = shown;

        public void UpdateUI() =>
            (ItemUI as ItemUI_Cash)?.SetDisplayedBalance((assignedSlot.ItemInstance as CashInstance)?.Balance ?? 0f);

        /// <summary>The icon that follows the cursor, with a child "Balance" that holds its text.</summary>
        public RectTransform DuplicateIcon(Transform parent, int quantity)
        {
            var icon = new GameObject("Icon", parent);
            new GameObject("Balance", icon.transform).AddComponent<TextMeshProUGUI>();
            return (RectTransform)icon.transform;
        }

        public bool ShowItemInfoPanelWhenHovered() => true;
    }

    public class CashSlotUI : ItemSlotUI
    {
    }

    public class ItemUIManager : MonoBehaviour
    {
        public ItemSlotUI draggedSlot;
        public ItemSlotUI HoveredSlot;
        public int draggedAmount;
        public float draggedCashAmount;
        public bool customDragAmount;
        public bool isDraggingCash;
        public bool controllerQuickMoveSingle;
        public bool canControllerQuickMove;
        public bool QuickMoveEnabled = true;
        public bool DraggingEnabled = true;
        public Vector2 mouseOffset;
        public RectTransform tempIcon;
        public ItemInfoPanel InfoPanel;
        public Action onItemMoved;
        public Action onDragStart;

        // What lies under the cursor, and the slots on the two sides of a quick move: set by the host.
        public ItemSlotUI SlotUnderCursor;
        public ItemInfoHoverable InfoUnderCursor;
        public List<ItemSlot> PlayerSlots = new();
        public List<ItemSlot> StorageSlots = new();

        public int ControllerTooltipUpdates { get; private set; }

        public ItemSlotUI GetHoveredItemSlot() => SlotUnderCursor;

        public ItemInfoHoverable GetHoveredItemInfo() => InfoUnderCursor;

        public bool CanDragFromSlot(ItemSlotUI slot) =>
            slot?.assignedSlot?.ItemInstance != null && !slot.assignedSlot.IsLocked;

        public bool CanCashBeDraggedIntoSlot(ItemSlotUI slot) =>
            slot.assignedSlot != null && (slot.assignedSlot.ItemInstance == null || slot.assignedSlot.ItemInstance is CashInstance);

        /// <summary>The slots on the other side of the given one: the player's or the open storage's.</summary>
        public Il2CppSystem.Collections.Generic.List<ItemSlot> GetQuickMoveSlots(ItemSlot slot)
        {
            var slots = new Il2CppSystem.Collections.Generic.List<ItemSlot>();
            foreach (var other in PlayerSlots.Contains(slot) ? StorageSlots : PlayerSlots)
                slots.Add(other);
            return slots;
        }

        public void SlotClicked(ItemSlotUI slot)
        {
            if (!CanDragFromSlot(slot)) return;
            draggedSlot = slot;
            isDraggingCash = slot.assignedSlot.ItemInstance is CashInstance;
            if (isDraggingCash)
            {
                StartDragCash();
                return;
            }
            // A right click drags one, and the scroll wheel sets how many.
            customDragAmount = GameInput.GetButtonDown(GameInput.ButtonCode.SecondaryClick);
            draggedAmount = customDragAmount ? 1 : slot.assignedSlot.Quantity;
            slot.IsBeingDragged = true;
        }

        public void EndDrag()
        {
            if (isDraggingCash)
            {
                EndCashDrag();
            }
            else
            {
                draggedSlot.IsBeingDragged = false;
                draggedSlot = null;
            }
            isDraggingCash = false;
        }

        public void SetDraggedAmount(int amount) => draggedAmount = amount;

        public void UpdateControllerTooltip() => ControllerTooltipUpdates++;

        // The mod's prefixes replace these.
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void StartDragCash() { }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void EndCashDrag() { }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void UpdateCashDragAmount(CashInstance instance) { }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Update() { }
    }
}

namespace Il2CppScheduleOne.ObjectScripts
{
    public class NumberField
    {
        public float MaxValue = 10f;
    }

    public class DryingRackConfiguration
    {
        public NumberField StartThreshold = new();
    }

    public class MixingStationConfiguration
    {
        public NumberField StartThrehold = new();
    }

    public class DryingRack : MonoBehaviour
    {
        public int ItemCapacity = 10;
        public DryingRackConfiguration stationConfiguration = new();

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Awake() { }
    }

    public class MixingStation : MonoBehaviour
    {
        public int MaxMixQuantity = 10;
        public MixingStationConfiguration stationConfiguration = new();

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void NetworkInitialize___Early() { }
    }
}

namespace Il2CppScheduleOne.Storage
{
    public class StorageVisualizer : MonoBehaviour
    {
        public bool BlockRefreshes;

        /// <summary>The trace of the refreshes that ran.</summary>
        public int Refreshes { get; private set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void QueueRefresh() => RefreshVisuals();

        public void RefreshVisuals() => Refreshes++;
    }
}
