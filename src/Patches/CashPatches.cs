using System.Collections.Generic;
using System.Linq;
using CustomStack.Helpers;
using HarmonyLib;
using Il2CppScheduleOne;
using Il2CppScheduleOne.DevUtilities;
using Il2CppScheduleOne.ItemFramework;
using Il2CppScheduleOne.Money;
using Il2CppScheduleOne.PlayerScripts;
using Il2CppScheduleOne.UI;
using Il2CppScheduleOne.UI.Items;
using Il2CppTMPro;
using MelonLoader;
using UnityEngine;

namespace CustomStack.Patches;

[HarmonyPatch(typeof(ItemUIManager))]
public static class CashPatches
{
    /// <summary>
    /// Read once, when the class is first used, so the Registry singleton must exist by then. Falls
    /// back to 1000 when no "cash" item or definition is found.
    /// </summary>
    private static readonly int CashItemLimit = Singleton<Registry>.Instance.ItemRegistry.AsEnumerable()
        .FirstOrDefault(x => x.ID == "cash")?.Definition?.StackLimit ?? 1000;
    
    private static readonly MelonLogger.Instance Logger = Melon<CustomStack>.Logger;

    /// <summary>
    /// Replaces the game's StartDragCash entirely by returning false. It caps the dragged amount at
    /// one slot's cash limit.
    /// </summary>
    [HarmonyPatch("StartDragCash")]
    [HarmonyPrefix]
    private static bool StartDragCash(ItemUIManager __instance)
    {
        Logger.Debug("StartDragCash: top");
        
        __instance.draggedSlot.assignedSlot.ItemInstance.Is(out CashInstance cashInstance);
        if (cashInstance == null)
        {
            Logger.Debug("StartDragCash: cashInstance is null");
        }
        Logger.Debug("StartDragCash: got cashInstance");

        // Example: balance 2500 with limit 1000 drags 1000; balance 300 drags 300.
        __instance.draggedCashAmount = Mathf.Min(cashInstance.Balance, CashItemLimit);
        __instance.draggedAmount = 1;
        __instance.customDragAmount = GameInput.GetCurrentInputDeviceIsGamepad();
        Logger.Debug("Set draggedCashAmount and draggedAmount");
        
        // Right click or a controller single quick move takes a tenth of the limit, floored. Limit
        // 1000 gives 100 and limit 15 gives 1; a balance of 40 still gives 40.
        if (GameInput.GetButtonDown(GameInput.ButtonCode.SecondaryClick) || __instance.controllerQuickMoveSingle)
        {
            Logger.Debug("StartDragCash: secondary click");
            __instance.draggedAmount = 1;
            __instance.draggedCashAmount =
                Mathf.Min(cashInstance.Balance, Mathf.Floor(CashItemLimit / 10f));
            __instance.mouseOffset += new Vector2(-10f, -15f);
            __instance.customDragAmount = true;
        }
        
        Logger.Debug("StartDragCash: draggedAmount check");
        // An empty balance ends here, before any move or icon is made.
        if (__instance.draggedCashAmount <= 0f)
        {
            Logger.Debug("StartDragCash: no cash to drag");
            __instance.draggedSlot = null;
        }
        else if ((Input.GetKey(KeyCode.LeftShift) || __instance.canControllerQuickMove) && __instance.QuickMoveEnabled)
        {
            // Quick move
            Logger.Debug("StartDragCash: quickmove");
            // Copied to a managed list so Count and indexing work on the managed side.
            List<ItemSlot> quickMoveSlots = Il2CppListExtensions.ConvertToList(__instance.GetQuickMoveSlots(__instance.draggedSlot.assignedSlot));
            if (quickMoveSlots.Count > 0)
            {
                Logger.Debug("StartDragCash: quickmove slots found");
                Debug.Log("Quick-moving " + __instance.draggedAmount + " items...");
                var cashToMove = __instance.draggedCashAmount;
                var movedCash = 0f;
                for (var j = 0; j < quickMoveSlots.Count; j++)
                {
                    // Stops once at least draggedAmount (1) has been placed. A full target adds 0,
                    // so the loop goes on to the next slot.
                    if (movedCash >= __instance.draggedAmount)
                    {
                        break;
                    }

                    var itemSlot = quickMoveSlots[j];
                    if (itemSlot.ItemInstance != null)
                    {
                        CashInstance replicatedCashInstance;
                        // Slots holding a non-cash item are skipped.
                        if (!itemSlot.ItemInstance.Is(out replicatedCashInstance)) continue;
                        float cashCountToPut = 0;

                        // The player's cash slot is bounded only by float.MaxValue; any other slot
                        // is bounded by CashItemLimit. Example: a target holding 700 of 1000 with
                        // cashToMove 500 receives 300.
                        if (itemSlot.Is<CashSlot>(out _))
                            cashCountToPut = Mathf.Min(cashToMove, float.MaxValue - replicatedCashInstance.Balance);
                        else
                            cashCountToPut = Mathf.Min(cashToMove, CashItemLimit - replicatedCashInstance.Balance);
                        
                        replicatedCashInstance.ChangeBalance(cashCountToPut);
                        // The balance was changed in place, so the slot is replicated afterwards.
                        itemSlot.ReplicateStoredInstance();
                        movedCash += cashCountToPut;
                    }
                    else
                    {
                        if (!Registry.GetItem("cash").GetDefaultInstance().Is(out CashInstance defaultCashInstance))
                        {
                            Logger.Error("StartDragCash: failed to get default CashInstance");
                            return false;
                        }
                        // An empty slot takes the whole dragged amount, which the cap above
                        // already keeps at or below CashItemLimit.
                        defaultCashInstance.SetBalance(__instance.draggedCashAmount);
                        itemSlot.SetStoredItem(defaultCashInstance);
                        movedCash += __instance.draggedCashAmount;
                    }
                }

                // The source is cleared only when the placed total reaches its balance; otherwise
                // it keeps the remainder.
                if (movedCash >= cashInstance.Balance)
                {
                    __instance.draggedSlot.assignedSlot.ClearStoredInstance();
                }
                else
                {
                    cashInstance.ChangeBalance(-movedCash);
                    __instance.draggedSlot.assignedSlot.ReplicateStoredInstance();
                }
            }

            if (__instance.onItemMoved != null)
            {
                Logger.Debug("StartDragCash: invoking onItemMoved");
                __instance.onItemMoved.Invoke();
            }

            // A quick move completes at once, so no drag stays active.
            __instance.draggedSlot = null;
        }
        else
        {
            Logger.Debug("StartDragCash: standard drag");
            
            if (__instance.onDragStart != null)
            {
                Logger.Debug("StartDragCash: invoking onDragStart");
                __instance.onDragStart.Invoke();
            }

            // Dragging from any slot other than the player's cash slot plays the hint that points
            // to it.
            if (__instance.draggedSlot.assignedSlot != PlayerSingleton<PlayerInventory>.Instance.cashSlot)
            {
                Logger.Debug("StartDragCash: play cash slot hint anim");
                Singleton<HUD>.Instance.CashSlotHintAnim.Play();
            }

            __instance.tempIcon = __instance.draggedSlot.DuplicateIcon(Singleton<HUD>.Instance.transform, __instance.draggedAmount);
            // The icon shows the dragged amount, not the full balance.
            __instance.tempIcon.Find("Balance").GetComponent<TextMeshProUGUI>().text = MoneyManager.FormatAmount(__instance.draggedCashAmount);
            __instance.draggedSlot.IsBeingDragged = true;
            
            // Example: balance 2500 with 1000 dragged leaves the source visible, showing 1500.
            if (__instance.draggedCashAmount >= cashInstance.Balance)
            {
                Logger.Debug("StartDragCash: hide dragged slot");
                __instance.draggedSlot.SetVisible(false);
            }
            else
            {
                Logger.Debug("StartDragCash: update cash balance display");
                if (__instance.draggedSlot.ItemUI.Is(out ItemUI_Cash cashItemUI))
                    cashItemUI.SetDisplayedBalance(cashInstance.Balance - __instance.draggedCashAmount);
                else
                    Logger.Debug("StartDragCash: draggedSlot is not ItemUI_Cash, cannot update balance display");
            }
        }   
        
        Logger.Debug("StartDragCash: end");
        return false;
    }

    /// <summary>
    /// Replaces EndCashDrag, but falls back to the game's method when the dragged slot holds no
    /// cash instance.
    /// </summary>
    [HarmonyPatch("EndCashDrag")]
    [HarmonyPrefix]
    private static bool EndCashDrag(ItemUIManager __instance)
    {
        CashInstance cashInstance = null;

        if (__instance.draggedSlot != null && __instance.draggedSlot.assignedSlot != null)
        {
            if (__instance.draggedSlot.assignedSlot.ItemInstance.Is(out CashInstance instance))
            {
                cashInstance = instance;
            }
            else
            {
                Logger.Error("EndCashDrag: draggedSlot.assignedSlot.ItemInstance is not CashInstance");
                return true;
            }
        }

        if (cashInstance == null)
        {
            Logger.Error("EndCashDrag: cashInstance is null");
            return true;
        }

        // The hint animation is stopped and hidden whether or not the drop succeeds.
        Singleton<HUD>.Instance.CashSlotHintAnim.Stop();
        Singleton<HUD>.Instance.CashSlotHintAnimCanvasGroup.alpha = 0f;
        var canDrop = false;
        var assignedSlot = __instance.HoveredSlot?.assignedSlot;
        var assignedItemInstance = __instance.draggedSlot?.assignedSlot?.ItemInstance;
        // A drop is accepted only when every check passes and the hovered slot's filters accept
        // the dragged instance; otherwise canDrop stays false and nothing moves.
        if (__instance.CanDragFromSlot(__instance.draggedSlot) && __instance.HoveredSlot != null && __instance.CanCashBeDraggedIntoSlot(__instance.HoveredSlot) && assignedSlot != null && assignedItemInstance != null && !assignedSlot.IsLocked && !assignedSlot.IsAddLocked)
        {
            // Use reflection to call DoesItemMatchHardFilters and DoesItemMatchPlayerFilters
            var doesItemMatchHardFiltersMethod = assignedSlot.GetType().GetMethod("DoesItemMatchHardFilters");
            var doesItemMatchPlayerFiltersMethod = assignedSlot.GetType().GetMethod("DoesItemMatchPlayerFilters");
            // The hard/player pair is used only when both methods are found, and the combined
            // method otherwise. With neither, canDrop stays false and the drop is refused.
            if (doesItemMatchHardFiltersMethod != null && doesItemMatchPlayerFiltersMethod != null)
            {
                // Invoke both methods and combine results
                var hardFiltersResult = (bool)doesItemMatchHardFiltersMethod.Invoke(assignedSlot, new[] { assignedItemInstance });
                var playerFiltersResult = (bool)doesItemMatchPlayerFiltersMethod.Invoke(assignedSlot, new[] { assignedItemInstance });
                canDrop = hardFiltersResult && playerFiltersResult;
            }
            else
            {
                // fallback: try DoesItemMatchFilters
                var doesItemMatchFiltersMethod = assignedSlot.GetType().GetMethod("DoesItemMatchFilters");
                if (doesItemMatchFiltersMethod != null)
                {
                    canDrop = (bool)doesItemMatchFiltersMethod.Invoke(assignedSlot, new[] { assignedItemInstance });
                }
            }
        }
        if (canDrop)
        {
            // A drop on a hotbar slot other than the cash slot goes to the player's cash slot
            // instead.
            if (__instance.HoveredSlot.assignedSlot.Is<HotbarSlot>(out _) && !__instance.HoveredSlot.assignedSlot.Is<CashSlot>(out _))
            {
                __instance.HoveredSlot = Singleton<HUD>.Instance.cashSlotUI.GetComponent<CashSlotUI>();
            }
            // Never more than the source's current balance.
            var cashToMove = Mathf.Min(__instance.draggedCashAmount, cashInstance.Balance);
            if (cashToMove > 0f)
            {

                var movedCash = cashToMove;

                if (__instance.HoveredSlot.assignedSlot.ItemInstance != null)
                {
                    if (!__instance.HoveredSlot.assignedSlot.ItemInstance.Is(out CashInstance replicatedCashInstance))
                        Logger.Error("EndCashDrag: HoveredSlot.assignedSlot.ItemInstance is not CashInstance");

                    // Same caps as quick move. Example: a target holding 900 with limit 1000 and
                    // cashToMove 500 takes 100, and 400 stays in the source.
                    movedCash = __instance.HoveredSlot.assignedSlot.Is<CashSlot>(out _) ? Mathf.Min(cashToMove, float.MaxValue - replicatedCashInstance.Balance) : Mathf.Min(cashToMove, CashItemLimit - replicatedCashInstance.Balance);
                    replicatedCashInstance.ChangeBalance(movedCash);
                    __instance.HoveredSlot.assignedSlot.ReplicateStoredInstance();
                }
                else
                {
                    if (!Registry.GetItem("cash").GetDefaultInstance().Is(out CashInstance defaultCashInstance))
                        Logger.Error("EndCashDrag: failed to get default CashInstance");
                    // An empty target takes the whole amount, which the start of the drag already
                    // capped at CashItemLimit.
                    defaultCashInstance.SetBalance(movedCash);
                    __instance.HoveredSlot.assignedSlot.SetStoredItem(defaultCashInstance);
                }

                // The source is cleared only when movedCash covers its balance; otherwise it is
                // reduced by movedCash.
                if (movedCash >= cashInstance.Balance)
                {
                    __instance.draggedSlot.assignedSlot.ClearStoredInstance();
                }
                else
                {
                    cashInstance.ChangeBalance(-movedCash);
                    __instance.draggedSlot.assignedSlot.ReplicateStoredInstance();
                }
            }
        }

        // Cleanup runs for accepted and refused drops alike. The source is shown again, the icon
        // is destroyed and the cursor is reset.
        __instance.draggedSlot.SetVisible();
        __instance.draggedSlot.UpdateUI();
        __instance.draggedSlot.IsBeingDragged = false;
        __instance.draggedSlot = null;
        Object.Destroy(__instance.tempIcon.gameObject);
        Singleton<CursorManager>.Instance.SetCursorAppearance(CursorManager.ECursorType.Default);
        return false;
    }

    [HarmonyPatch("UpdateCashDragAmount")]
    [HarmonyPrefix]
    private static bool UpdateCashDragAmount(ItemUIManager __instance, CashInstance instance)
    {
        // Step sizes paired with the thresholds. At 100 or more a scroll steps by 50, at
        // 10 or more by 10, and otherwise by 1.
        var steps = new[] { 50f, 10f, 1f };
        var thresholds = new[] { 100f, 10f, 1f };
        var step = 0f;
        if (GameInput.MouseScrollDelta > 0f)
        {
            for (var i = 0; i < steps.Length; i++)
            {
                if (__instance.draggedCashAmount >= thresholds[i])
                {
                    step = steps[i];
                    break;
                }
            }
        }
        else if (GameInput.MouseScrollDelta < 0f)
        {
            // Scrolling down uses a strict comparison. From exactly 100 the step is 10 (down to
            // 90), from 10 it is 1, and at 1 or below nothing changes.
            for (var j = 0; j < steps.Length; j++)
            {
                if (__instance.draggedCashAmount > thresholds[j])
                {
                    step = -steps[j];
                    break;
                }
            }
        }

        // The result stays between 1 and the smaller of balance and CashItemLimit. Example: 980
        // scrolled up by 50 with limit 1000 gives 1000.
        if (!Mathf.Approximately(step, 0f))
            __instance.draggedCashAmount =
                Mathf.Clamp(__instance.draggedCashAmount + step, 1f, 
                    Mathf.Min(instance.Balance, CashItemLimit));
        return false;
    }

    /// <summary>
    /// Replaces ItemUIManager.Update entirely, so all per-frame hover, drag and scroll handling
    /// happens here.
    /// </summary>
    [HarmonyPatch(typeof(ItemUIManager), "Update")]
    [HarmonyPrefix]
    private static bool Update(ItemUIManager __instance)
    {
        // With a gamepad only the controller tooltip updates; hover, drag and scroll handling are
        // skipped.
        if (GameInput.GetCurrentInputDeviceIsGamepad())
        {
            __instance.UpdateControllerTooltip();
            return false;
        }

        // Cleared every frame, so no stale hover remains while dragging is disabled.
        __instance.HoveredSlot = null;
        if (__instance.DraggingEnabled)
        {
            var cursorType = CursorManager.ECursorType.Default;
            __instance.HoveredSlot = __instance.GetHoveredItemSlot();
            if (__instance.HoveredSlot != null && __instance.CanDragFromSlot(__instance.HoveredSlot))
            {
                cursorType = CursorManager.ECursorType.OpenHand;
            }

            // The hovered slot's info panel opens only when nothing is dragged and the slot has
            // items. Otherwise hovered item info is shown, or the panel closes.
            if (__instance.HoveredSlot != null && __instance.draggedSlot == null && __instance.HoveredSlot.assignedSlot != null && __instance.HoveredSlot.assignedSlot.Quantity > 0)
            {
                if (__instance.InfoPanel.CurrentItem != __instance.HoveredSlot.assignedSlot.ItemInstance && __instance.HoveredSlot.ShowItemInfoPanelWhenHovered())
                {
                    __instance.InfoPanel.Open(__instance.HoveredSlot.assignedSlot.ItemInstance, __instance.HoveredSlot.Rect);
                }
            }
            else
            {
                var hoveredItemInfo = __instance.GetHoveredItemInfo();
                if (hoveredItemInfo != null && hoveredItemInfo.transform.Is(out RectTransform hoveredRectTransform))
                {
                    __instance.InfoPanel.Open(hoveredItemInfo.AssignedItem, hoveredRectTransform);
                }
                else if (__instance.InfoPanel.IsOpen)
                {
                    __instance.InfoPanel.Close();
                }
            }

            if (__instance.draggedSlot != null)
            {
                cursorType = CursorManager.ECursorType.Grab;
                // The drag ends once primary, secondary and middle buttons are all released.
                if (!GameInput.GetButton(GameInput.ButtonCode.PrimaryClick) && !GameInput.GetButton(GameInput.ButtonCode.SecondaryClick) && !GameInput.GetButton(GameInput.ButtonCode.MiddleClick))
                {
                    __instance.EndDrag();
                }
            }
            else if ((GameInput.GetButtonDown(GameInput.ButtonCode.PrimaryClick) || GameInput.GetButtonDown(GameInput.ButtonCode.SecondaryClick) || GameInput.GetButtonDown(GameInput.ButtonCode.MiddleClick)) && __instance.HoveredSlot != null)
            {
                __instance.SlotClicked(__instance.HoveredSlot);
            }

            Singleton<CursorManager>.Instance.SetCursorAppearance(cursorType);
        }
        // Scrolling changes the amount only for custom-amount drags. Cash moves in steps; other
        // items move by 1, kept between 1 and the slot quantity.
        if (__instance.draggedSlot != null && __instance.customDragAmount)
        {
            if (__instance.isDraggingCash && __instance.draggedSlot.assignedSlot.ItemInstance.Is(out CashInstance itemInstance))
            {
                __instance.UpdateCashDragAmount(itemInstance);
            }
            else if (GameInput.MouseScrollDelta > 0f)
            {
                __instance.SetDraggedAmount(Mathf.Clamp(__instance.draggedAmount + 1, 1, __instance.draggedSlot.assignedSlot.Quantity));
            }
            else if (GameInput.MouseScrollDelta < 0f)
            {
                __instance.SetDraggedAmount(Mathf.Clamp(__instance.draggedAmount - 1, 1, __instance.draggedSlot.assignedSlot.Quantity));
            }
        }

        return false;
    }
    
}
