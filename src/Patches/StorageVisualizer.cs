using System.Collections;
using HarmonyLib;
using Il2CppScheduleOne.Storage;
using MelonLoader;
using System.Runtime.CompilerServices;
using CustomStack.Helpers;

namespace CustomStack.Patches;

internal static class StorageVisualizerState
{
    public class State
    {
        public bool RefreshQueued;
    }
    /// <summary>
    /// Weak keys keep state only as long as its visualizer exists and never keep the visualizer
    /// alive.
    /// </summary>
    public static readonly ConditionalWeakTable<StorageVisualizer, State> Table = new();
}

[HarmonyPatch(typeof(StorageVisualizer), nameof(StorageVisualizer.QueueRefresh))]
internal class QueueRefreshPatch
{
    /*
     * This patch refreshes a visualizer only once per frame.
     */

    private static bool Prefix(StorageVisualizer __instance)
    {
        if (__instance == null) return true;
        // While refreshes are blocked, the request is dropped rather than deferred.
        if (__instance.BlockRefreshes) return false;

        // Try to get or create state for the instance
        var state = StorageVisualizerState.Table.GetOrCreateValue(__instance);

        // If state could not be created, also call original
        if (state == null)
            return true;

        // Further requests before the next frame collapse into the refresh already pending.
        if (state.RefreshQueued)
        {
            Melon<CustomStack>.Logger.Debug($"Queued refresh for {__instance?.name}. Skipping.");
            return false;
        }
            

        state.RefreshQueued = true;
        Melon<CustomStack>.Logger.Debug($"Starting delayed refresh for {__instance?.name}");
        MelonCoroutines.Start(DelayedRefresh(__instance));
        return false; // Skip the original method
    }

    private static IEnumerator DelayedRefresh(StorageVisualizer instance)
    {
        // Waits one frame before refreshing.
        yield return null;

        // Use the same ConditionalWeakTable to find the state
        var state = StorageVisualizerState.Table.GetOrCreateValue(instance);

        if (state == null)
            yield break;

        // Cleared before refreshing, so a request made during RefreshVisuals queues a new refresh
        // for the next frame.
        state.RefreshQueued = false;

        // Unity's null check also catches a visualizer destroyed during the wait.
        if (instance != null)
            instance.RefreshVisuals();
    }
}
