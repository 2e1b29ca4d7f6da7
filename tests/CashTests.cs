/*
 * Drives the inventory UI one frame at a time by setting input state (held and pressed buttons,
 * scroll delta, gamepad flag, held keys) and the slot under the cursor on the shared item UI
 * manager, then checks dragged amounts, slot balances, visibility and cursor appearance. Every
 * test uses the single Host.World, so the constructor resets input, hover targets, the hint
 * animation and the four slots before each one. Click points the cursor at a slot, presses a
 * button and runs one frame. DropOn runs one more frame over its target and then releases, so drop
 * tests call Click first to start the drag.
 */
using Example;
using Il2CppScheduleOne.UI;
using Il2CppScheduleOne.UI.Items;
using Il2CppTMPro;
using UnityEngine;
using Xunit;
using static Il2CppScheduleOne.GameInput;
using static Il2CppScheduleOne.UI.CursorManager;

namespace CustomStack.Tests;

/// <summary>The inventory UI, driven frame by frame, with the cash limit at 1000.</summary>
public class CashTests
{
    /// <summary>
    /// Both fields point into the one world kept for the whole process, so anything a test leaves
    /// behind reaches the next test unless the constructor clears it.
    /// </summary>
    private readonly World _world = Host.World;
    private readonly ItemUIManager _ui = Host.World.Manager;

    /// <summary>
    /// xUnit builds a new instance for each test, so this reset runs before every test.
    /// </summary>
    public CashTests()
    {
        IsGamepad = false;
        MouseScrollDelta = 0f;
        Held.Clear();
        Pressed.Clear();
        Input.HeldKeys.Clear();
        _ui.draggedSlot = null;
        _ui.SlotUnderCursor = null;
        _ui.InfoUnderCursor = null;
        // The hint animation is stopped so that the isPlaying check in the click test can only
        // pass if that test's own click started it.
        _world.Hud.CashSlotHintAnim.Stop();
        // Locks and player filters set by the locked-slot test are undone here along with the
        // stored items.
        foreach (var slot in new[] { _world.CashSlot, _world.Hotbar, _world.StorageA, _world.StorageB })
        {
            slot.assignedSlot.ClearStoredInstance();
            slot.assignedSlot.IsLocked = false;
            slot.assignedSlot.PlayerFilter.Clear();
        }
    }

    /// <summary>
    /// The button is added to both Pressed and Held. Held is never cleared here, so the drag stays
    /// alive until a test clears Held itself.
    /// </summary>
    private void Click(ItemSlotUI slot, ButtonCode button = ButtonCode.PrimaryClick)
    {
        _ui.SlotUnderCursor = slot;
        Pressed.Add(button);
        Held.Add(button);
        _world.Frame();
    }

    /// <summary>Drags over the slot for a frame, then the release ends the drag.</summary>
    private void DropOn(ItemSlotUI slot)
    {
        _ui.SlotUnderCursor = slot;
        _world.Frame();
        // Clearing Held before EndDrag makes the drop run as a released button would.
        Held.Clear();
        _ui.EndDrag();
    }

    /// <summary>
    /// With 2500 and a limit of 1000, the drag takes 1000 and the source still shows 1500. With
    /// 300, the whole balance is taken and the source slot is hidden.
    /// </summary>
    [Theory]
    [InlineData(2500f, 1000f, true)]
    [InlineData(300f, 300f, false)]
    public void ClickingCashDragsUpToTheLimit(float balance, float dragged, bool sourceShown)
    {
        _world.PutCash(_world.StorageA, balance);

        Click(_world.StorageA);

        Assert.Equal(dragged, _ui.draggedCashAmount);
        // The floating icon's Balance text must match the game's money formatting of the dragged
        // amount.
        Assert.Equal(MoneyText(dragged), _ui.tempIcon.Find("Balance").GetComponent<TextMeshProUGUI>().text);
        Assert.Equal(sourceShown, _world.StorageA.IsVisible);
        if (sourceShown)
            Assert.Equal(balance - dragged, ((ItemUI_Cash)_world.StorageA.ItemUI).DisplayedBalance);
        Assert.True(_world.Hud.CashSlotHintAnim.isPlaying);
    }

    private static string MoneyText(float amount) => Il2CppScheduleOne.Money.MoneyManager.FormatAmount(amount);

    /// <summary>
    /// A right-click starts with a tenth of the limit, which is 100. A balance of 40 is below that,
    /// so all 40 is taken. customDragAmount marks a drag whose amount can still be changed.
    /// </summary>
    [Theory]
    [InlineData(2500f, 100f)]
    [InlineData(40f, 40f)]
    public void RightClickDragsATenthOfTheLimit(float balance, float dragged)
    {
        _world.PutCash(_world.StorageA, balance);

        Click(_world.StorageA, ButtonCode.SecondaryClick);

        Assert.Equal(dragged, _ui.draggedCashAmount);
        Assert.True(_ui.customDragAmount);
    }

    /// <summary>
    /// StorageA holds a baggie, so quick-move skips it and fills StorageB. With 700 there, 300
    /// moves and the hotbar keeps 2200. With StorageB empty, 1000 moves and 1500 stays. With only
    /// 300, everything moves.
    /// </summary>
    [Theory]
    [InlineData(2500f, 700f, 2200f, 1000f)]
    [InlineData(2500f, null, 1500f, 1000f)]
    [InlineData(300f, null, null, 300f)]
    public void ShiftClickQuickMovesIntoTheOtherSide(float balance, float? target, float? sourceAfter, float targetAfter)
    {
        _world.PutCash(_world.Hotbar, balance);
        _world.StorageA.assignedSlot.SetStoredItem(_world.Baggie.GetDefaultInstance());
        if (target != null) _world.PutCash(_world.StorageB, target.Value);
        Input.HeldKeys.Add(KeyCode.LeftShift);

        Click(_world.Hotbar);

        Assert.Null(_ui.draggedSlot);
        // When the hotbar slot is emptied, the as-cast and ?. give null, which matches the null
        // expected value.
        Assert.Equal(sourceAfter, (_world.Hotbar.assignedSlot.ItemInstance as Il2CppScheduleOne.ItemFramework.CashInstance)?.Balance);
        Assert.Equal(targetAfter, World.Balance(_world.StorageB));
        Assert.Equal("baggie", _world.StorageA.assignedSlot.ItemInstance.Definition.ID);
    }

    [Fact]
    public void EmptyBalanceStartsNoDrag()
    {
        _world.PutCash(_world.StorageA, 0f);

        Click(_world.StorageA);

        Assert.Null(_ui.draggedSlot);
    }

    /// <summary>
    /// Starting from 980, one scroll up reaches 1000. Scrolling down goes from 100 to 90 and from
    /// 10 to 9, while 1 stays at 1.
    /// </summary>
    [Theory]
    [InlineData(980f, 1f, 1000f)]
    [InlineData(100f, -1f, 90f)]
    [InlineData(10f, -1f, 9f)]
    [InlineData(1f, -1f, 1f)]
    public void ScrollingStepsTheDraggedCash(float dragged, float scroll, float expected)
    {
        _world.PutCash(_world.StorageA, 2500f);
        // The right-click starts a cash drag, and the next line then overrides its amount to give
        // each case its starting value.
        Click(_world.StorageA, ButtonCode.SecondaryClick);
        _ui.draggedCashAmount = dragged;

        MouseScrollDelta = scroll;
        _world.Frame();

        Assert.Equal(expected, _ui.draggedCashAmount);
    }

    [Fact]
    public void ScrollingStepsOtherItemsByOneWithinTheirQuantity()
    {
        var baggies = _world.Baggie.GetDefaultInstance();
        baggies.Quantity = 2;
        _world.StorageA.assignedSlot.SetStoredItem(baggies);
        Click(_world.StorageA, ButtonCode.SecondaryClick);

        // One scroll down gives 1 and one up gives 2. A further step up stays at 2 because the
        // stack holds only two.
        foreach (var (scroll, expected) in new[] { (-1f, 1), (1f, 2), (1f, 2) })
        {
            MouseScrollDelta = scroll;
            _world.Frame();
            Assert.Equal(expected, _ui.draggedAmount);
        }
    }

    /// <summary>
    /// 2500 dropped on an empty slot leaves 1000 there and 1500 behind. 500 dropped onto 900 fills
    /// the target to 1000 and leaves 400.
    /// </summary>
    [Theory]
    [InlineData(2500f, null, 1500f, 1000f)]
    [InlineData(500f, 900f, 400f, 1000f)]
    public void DroppingCashFillsTheSlotUpToTheLimit(float balance, float? target, float sourceAfter, float targetAfter)
    {
        _world.PutCash(_world.StorageA, balance);
        if (target != null) _world.PutCash(_world.StorageB, target.Value);
        Click(_world.StorageA);

        DropOn(_world.StorageB);

        Assert.Equal(sourceAfter, World.Balance(_world.StorageA));
        Assert.Equal(targetAfter, World.Balance(_world.StorageB));
        Assert.True(_world.StorageA.IsVisible);
        // The check uses == instead of Assert.Null so that Unity's overloaded equality counts a
        // destroyed icon as null.
        Assert.True(_ui.tempIcon == null);
        Assert.Equal(ECursorType.Default, _world.Cursor.Appearance);
    }

    /// <summary>
    /// A drop on the hotbar slot puts the cash into the dedicated cash slot and empties the source.
    /// </summary>
    [Fact]
    public void DroppingOnTheHotbarGoesIntoTheCashSlot()
    {
        _world.PutCash(_world.StorageA, 300f);
        Click(_world.StorageA);

        DropOn(_world.Hotbar);

        Assert.Null(_world.Hotbar.assignedSlot.ItemInstance);
        Assert.Equal(300f, World.Balance(_world.CashSlot));
        Assert.Null(_world.StorageA.assignedSlot.ItemInstance);
    }

    /// <summary>
    /// The filter admits only the baggie ID, so a locked slot and a filtering slot both refuse
    /// cash. The source keeps its full balance and is shown again.
    /// </summary>
    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void LockedOrFilteringSlotTakesNothing(bool locked)
    {
        _world.PutCash(_world.StorageA, 2500f);
        if (locked) _world.StorageB.assignedSlot.IsLocked = true;
        else _world.StorageB.assignedSlot.PlayerFilter.Add("baggie");
        Click(_world.StorageA);

        DropOn(_world.StorageB);

        Assert.Equal(2500f, World.Balance(_world.StorageA));
        Assert.Null(_world.StorageB.assignedSlot.ItemInstance);
        Assert.True(_world.StorageA.IsVisible);
        Assert.True(_ui.tempIcon == null);
    }

    [Fact]
    public void EachFrameHoverShowsTheItemAndAClickDragsUntilRelease()
    {
        _world.PutCash(_world.StorageA, 2500f);
        _ui.SlotUnderCursor = _world.StorageA;
        // A frame of hovering alone fills the info panel and shows the open hand cursor.
        _world.Frame();
        Assert.Same(_world.StorageA.assignedSlot.ItemInstance, _ui.InfoPanel.CurrentItem);
        Assert.Equal(ECursorType.OpenHand, _world.Cursor.Appearance);

        Click(_world.StorageA);
        // The extra frame shows that the drag holds while the button stays held.
        _world.Frame();
        Assert.Same(_world.StorageA, _ui.draggedSlot);
        Assert.Equal(ECursorType.Grab, _world.Cursor.Appearance);

        _ui.SlotUnderCursor = null;
        Held.Clear();
        // Releasing over no slot ends the drag without moving any cash.
        _world.Frame();
        Assert.Null(_ui.draggedSlot);
        Assert.Equal(2500f, World.Balance(_world.StorageA));
    }

    /// <summary>
    /// The hover target here is an ItemInfoHoverable rather than a slot.
    /// </summary>
    [Fact]
    public void HoveredItemInfoOpensThePanelAndNothingHoveredClosesIt()
    {
        var shopItem = new GameObject("ShopItem").AddComponent<ItemInfoHoverable>();
        shopItem.AssignedItem = _world.Baggie.GetDefaultInstance();
        _ui.InfoUnderCursor = shopItem;
        _world.Frame();
        Assert.Same(shopItem.AssignedItem, _ui.InfoPanel.CurrentItem);

        _ui.InfoUnderCursor = null;
        _world.Frame();
        Assert.False(_ui.InfoPanel.IsOpen);
    }

    /// <summary>
    /// In gamepad mode a click only adds one controller tooltip update. It starts no drag and
    /// leaves the cursor as it was.
    /// </summary>
    [Fact]
    public void WithAGamepadOnlyTheControllerTooltipUpdates()
    {
        _world.PutCash(_world.StorageA, 2500f);
        var cursor = _world.Cursor.Appearance;
        var tooltips = _ui.ControllerTooltipUpdates;
        IsGamepad = true;

        Click(_world.StorageA);

        Assert.Equal(tooltips + 1, _ui.ControllerTooltipUpdates);
        Assert.Null(_ui.draggedSlot);
        Assert.Equal(cursor, _world.Cursor.Appearance);
    }
}
