using HarmonyLib;
using Il2CppScheduleOne.ObjectScripts;
using UnityEngine;

namespace CustomStack.Patches;

[HarmonyPatch(typeof(DryingRack))]
internal static class DryingRackPatches
{
    [HarmonyPatch(nameof(DryingRack.Awake))]
    [HarmonyPostfix]
    private static void ApplyCustomLimitAwake(DryingRack __instance)
    {
        // Racks without a start-threshold configuration keep their defaults.
        if (__instance?.ItemCapacity == null ||
            __instance.stationConfiguration?.StartThreshold?.MaxValue == null) return;

        __instance.ItemCapacity = CustomStack.DryingItemCapacity.Value;
        __instance.stationConfiguration.StartThreshold.MaxValue = CustomStack.DryingItemCapacity.Value;
    }

    /// <summary>
    /// Applies current to every active rack with a start-threshold configuration, and previous is
    /// unused. Racks created later get the value from the Awake postfix.
    /// </summary>
    internal static void ApplyCustomLimitRuntime(int previous, int current)
    {
        var dryingRacks = Object.FindObjectsOfType<DryingRack>();
        foreach (var dryingRack in dryingRacks)
        {
            if (dryingRack.stationConfiguration?.StartThreshold?.MaxValue == null) continue;

            dryingRack.ItemCapacity = current;
            dryingRack.stationConfiguration.StartThreshold.MaxValue = current;
        }
    }
}
