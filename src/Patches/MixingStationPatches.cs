using HarmonyLib;
using Il2CppScheduleOne.ObjectScripts;
using UnityEngine;

namespace CustomStack.Patches;

[HarmonyPatch(typeof(MixingStation))]
internal static class MixingStationPatches
{
    [HarmonyPatch(nameof(MixingStation.NetworkInitialize___Early))]
    [HarmonyPostfix]
    private static void ApplyCustomLimitAwake(MixingStation __instance)
    {
        // Stations without a start-threshold configuration keep their defaults.
        if (__instance?.MaxMixQuantity == null || 
            __instance.stationConfiguration?.StartThrehold?.MaxValue == null) return;

        __instance.MaxMixQuantity = CustomStack.MaxMixQuantity.Value;
        __instance.stationConfiguration.StartThrehold.MaxValue = CustomStack.MaxMixQuantity.Value;
    }
    
    /// <summary>
    /// Applies current to every active station with a start-threshold configuration, and previous is
    /// unused. Stations initialized later get the value from the postfix above.
    /// </summary>
    internal static void ApplyCustomLimitRuntime(int previous, int current)
    {
        var mixingStations = Object.FindObjectsOfType<MixingStation>();
        foreach (var mixingStation in mixingStations)
        {
            if (mixingStation.stationConfiguration?.StartThrehold?.MaxValue == null) continue;

            mixingStation.MaxMixQuantity = current;
            mixingStation.stationConfiguration.StartThrehold.MaxValue = current;
        }
    }
}
