/*
 * Checks that MaxMixQuantity and DryingItemCapacity reach mixing stations at
 * NetworkInitialize___Early and drying racks at Awake, along with the max of their start
 * threshold. Edits then reach instances already alive. Each station test restores both settings to
 * 20 in finally because the host is shared. The last two tests step MelonCoroutines to check that
 * StorageVisualizer merges refresh requests made in the same frame.
 */
using Il2CppScheduleOne.ObjectScripts;
using Il2CppScheduleOne.Storage;
using MelonLoader;
using UnityEngine;
using Xunit;

namespace CustomStack.Tests;

public class StationTests
{
    private readonly Example.World _world = Host.World;

    [Fact]
    public void MixingStationTakesMaxMixQuantityAtInitAndOnChange()
    {
        var station = new GameObject("Mixer").AddComponent<MixingStation>();
        // The mix limit is applied at this early network step, not when the component is added.
        station.NetworkInitialize___Early();
        Assert.Equal(20, station.MaxMixQuantity);
        Assert.Equal(20f, station.stationConfiguration.StartThrehold.MaxValue);

        try
        {
            Host.Edit("[CustomStack_Stations]\nMaxMixQuantity = 35\n");

            Assert.Equal(35, station.MaxMixQuantity);
            Assert.Equal(35, _world.Station.MaxMixQuantity);
            Assert.Equal(35f, _world.Station.stationConfiguration.StartThrehold.MaxValue);
        }
        finally
        {
            // The restore runs even if an assertion fails, so later tests still start from 20.
            Host.Edit("[CustomStack_Stations]\nMaxMixQuantity = 20\n");
            Object.Destroy(station.gameObject);
        }
    }

    [Fact]
    public void DryingRackTakesDryingItemCapacityAtAwakeAndOnChange()
    {
        var rack = new GameObject("Rack").AddComponent<DryingRack>();
        rack.Awake();
        Assert.Equal(20, rack.ItemCapacity);
        Assert.Equal(20f, rack.stationConfiguration.StartThreshold.MaxValue);

        try
        {
            Host.Edit("[CustomStack_Stations]\nDryingItemCapacity = 45\n");

            Assert.Equal(45, rack.ItemCapacity);
            Assert.Equal(45, _world.Rack.ItemCapacity);
            Assert.Equal(45f, _world.Rack.stationConfiguration.StartThreshold.MaxValue);
        }
        finally
        {
            Host.Edit("[CustomStack_Stations]\nDryingItemCapacity = 20\n");
            Object.Destroy(rack.gameObject);
        }
    }

    [Fact]
    public void StationsWithoutConfigurationKeepTheirDefaults()
    {
        var station = new GameObject("Mixer").AddComponent<MixingStation>();
        var rack = new GameObject("Rack").AddComponent<DryingRack>();
        // With no configuration both keep their default of 10, and a later edit leaves them at 10.
        station.stationConfiguration = null;
        rack.stationConfiguration = null;

        station.NetworkInitialize___Early();
        rack.Awake();

        Assert.Equal(10, station.MaxMixQuantity);
        Assert.Equal(10, rack.ItemCapacity);

        try
        {
            // A change while they exist still reaches the configured ones.
            Host.Edit("[CustomStack_Stations]\nMaxMixQuantity = 35\nDryingItemCapacity = 45\n");

            Assert.Equal(35, _world.Station.MaxMixQuantity);
            Assert.Equal(45, _world.Rack.ItemCapacity);
            Assert.Equal(10, station.MaxMixQuantity);
            Assert.Equal(10, rack.ItemCapacity);
        }
        finally
        {
            Object.Destroy(station.gameObject);
            Object.Destroy(rack.gameObject);
            Host.Edit("[CustomStack_Stations]\nMaxMixQuantity = 20\nDryingItemCapacity = 20\n");
        }
    }

    [Fact]
    public void RequestsInOneFrameGiveOneRefreshOnTheNext()
    {
        var shelf = new GameObject("Shelf").AddComponent<StorageVisualizer>();

        // Three requests before a step give one refresh. A step with no request adds none, and a
        // new request gives one more.
        shelf.QueueRefresh();
        shelf.QueueRefresh();
        shelf.QueueRefresh();
        Assert.Equal(0, shelf.Refreshes);
        MelonCoroutines.Step();
        Assert.Equal(1, shelf.Refreshes);
        MelonCoroutines.Step();
        Assert.Equal(1, shelf.Refreshes);

        shelf.QueueRefresh();
        MelonCoroutines.Step();
        Assert.Equal(2, shelf.Refreshes);
    }

    [Fact]
    public void RequestWhileRefreshesAreBlockedIsDropped()
    {
        var shelf = new GameObject("Shelf").AddComponent<StorageVisualizer>();
        // A request made while refreshes are blocked is dropped. It is not run after unblocking.
        shelf.BlockRefreshes = true;

        shelf.QueueRefresh();
        MelonCoroutines.Step();
        shelf.BlockRefreshes = false;
        MelonCoroutines.Step();

        Assert.Equal(0, shelf.Refreshes);
    }
}
