/*
 * Checks the stack limits the mod sets from the cfg that Host writes before loading: defaultweed
 * 30 and mixedweed 50000. It also covers live edits through Host.Edit, which raise limits across
 * matching definitions but cannot lower them.
 */
using System.IO;
using Il2CppScheduleOne.ItemFramework;
using Il2CppScheduleOne.Product;
using Xunit;

namespace CustomStack.Tests;

public class StackLimitTests
{
    private readonly Example.World _world = Host.World;

    [Fact]
    public void LoadedModSavesItsStationSettings()
    {
        var stations = Host.Saved("CustomStack_Stations");

        Assert.Equal(20, stations.GetInteger("MaxMixQuantity"));
        Assert.Equal(20, stations.GetInteger("DryingItemCapacity"));
    }

    [Fact]
    public void MenuSceneSetsEachItemsLimitFromTheFileOnce()
    {
        Assert.Equal(30, Host.MenuLimits["defaultweed"]);
        Assert.Equal(20, Host.MenuLimits["baggie"]);
        // The saved file puts a comment above defaultweed that mentions mixed weed products.
        Assert.Contains("mixed weed products", Host.Saved("CustomStack").GetValue("defaultweed").Comments.PrecedingComment);
        var limit = _world.DefaultWeed.StackLimit;

        // A second Menu initialization logs a skip and leaves the limit unchanged.
        var log = Host.Logged(() => Host.Mod.OnSceneWasInitialized(0, "Menu"));

        Assert.Contains("already set, skipping", log);
        Assert.Equal(limit, _world.DefaultWeed.StackLimit);
    }

    [Fact]
    public void OutOfRangeValueIsClamped()
    {
        // 50000 is above the allowed range and lands at 10000.
        Assert.Equal(10000, Host.MenuLimits["mixedweed"]);
    }

    [Fact]
    public void CashLeftAtItsDefaultIsHeldAt1000()
    {
        Assert.Equal(1000, Host.MenuLimits["cash"]);
        // The saved cash entry stays at its default of 10000 while the item itself is held at
        // 1000.
        Assert.Equal(10000, Host.Saved("CustomStack").GetInteger("cash"));
    }

    [Fact]
    public void RaisingALimitWhileRunningRaisesEveryDefinitionWithItsID()
    {
        // A second definition sharing the baggie ID gets the raised limit too.
        var copy = new ItemDefinition { ID = "baggie", StackLimit = _world.Baggie.StackLimit };
        var raised = _world.Baggie.StackLimit + 10;

        Host.Edit($"[CustomStack]\nbaggie = {raised}\n");

        Assert.Equal(raised, _world.Baggie.StackLimit);
        Assert.Equal(raised, copy.StackLimit);
        UnityEngine.Object.Destroy(copy);
    }

    [Fact]
    public void RaisingAProductRaisesTheProductsOfItsDrugType()
    {
        // Meth is a different drug type, so it stays at 20 while mixed weed follows defaultweed.
        var meth = new ProductDefinition { ID = "meth", DrugType = EDrugType.Meth, StackLimit = 20 };
        var products = ProductManager.Instance.AllProducts;
        products.Add(meth);
        var raised = _world.DefaultWeed.StackLimit + 10;

        Host.Edit($"[CustomStack]\ndefaultweed = {raised}\n");

        Assert.Equal(raised, _world.DefaultWeed.StackLimit);
        Assert.Equal(raised, _world.MixedWeed.StackLimit);
        Assert.Equal(20, meth.StackLimit);
        UnityEngine.Object.Destroy(meth);
    }

    [Fact]
    public void LoweringALimitWhileRunningIsRefused()
    {
        var limit = _world.Baggie.StackLimit;

        // Five below the current limit is refused with a log line, and the saved file keeps the
        // old value.
        var log = Host.Edit($"[CustomStack]\nbaggie = {limit - 5}\n");

        Assert.Contains("Cannot lower stack limit", log);
        Assert.Equal(limit, _world.Baggie.StackLimit);
        Assert.Equal(limit, Host.Saved("CustomStack").GetInteger("baggie"));
    }
}
