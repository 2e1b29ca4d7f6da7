/*
 * Lets players set per-item stack limits and two station capacities through one config file.
 * Initialization creates both preference categories and forwards changes to the two station
 * entries to the patch classes. The first Menu scene load walks the game's item registry once. It
 * creates one entry per item ID, seeded with the game's stack limit, records those defaults and
 * writes the configured values onto the item definitions. Each item entry is then subscribed, so
 * later edits raise limits while the game runs; attempts to lower a limit are rejected and
 * reverted.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CustomStack.Helpers;
using CustomStack.Patches;
using Il2CppScheduleOne;
using Il2CppScheduleOne.Core.Items.Framework;
using Il2CppScheduleOne.DevUtilities;
using Il2CppScheduleOne.ItemFramework;
using Il2CppScheduleOne.Product;
using MelonLoader;
using MelonLoader.Utils;
using UnityEngine;
using Object = UnityEngine.Object;

[assembly: MelonInfo(typeof(CustomStack.CustomStack), "CustomStack", "1.0.0", null)]

namespace CustomStack
{
    public class CustomStack : MelonMod
    {
        /// <summary>
        /// Keyed by item ID and filled only by LoadAllItems, so it stays empty until the Menu scene
        /// has loaded.
        /// </summary>
        private static readonly Dictionary<string, MelonPreferences_Entry<int>> Entries = new();
        
        private static MelonLogger.Instance _logger = null!;
        private static MelonPreferences_Category _category = null!;
        private static MelonPreferences_Category _stations = null!;
        /// <summary>
        /// Holds each item's stack limit as read from its definition before any override, so
        /// LoadAllItems can tell whether the configured value differs from the game's.
        /// </summary>
        private static Dictionary<string, int> _defaultLimits = new();
        /// <summary>
        /// Set after the first full pass so that entries, defaults and change handlers are created
        /// only once.
        /// </summary>
        private static bool _populatedDefaultLimits = false;
        
        internal static MelonPreferences_Entry<int> MaxMixQuantity = null!;
        internal static MelonPreferences_Entry<int> DryingItemCapacity = null!;
        
        public override void OnInitializeMelon()
        {
            _logger = LoggerInstance;
            _logger.Msg("CustomStack initialized.");
            
            _category = MelonPreferences.CreateCategory("CustomStack", "Stack Sizes");
            _category.SetFilePath(Path.Combine(MelonEnvironment.UserDataDirectory, "CustomStack.cfg"));

            _stations = MelonPreferences.CreateCategory("CustomStack_Stations", "Station Capacities");
            // Both categories point at the same file, so item and station settings are stored
            // together in CustomStack.cfg.
            _stations.SetFilePath(Path.Combine(MelonEnvironment.UserDataDirectory, "CustomStack.cfg"));

            MaxMixQuantity = _stations.CreateEntry("MaxMixQuantity", 20, "Max Mixing Quantity",
                "Controls how much you can mix in Mixing Stations", validator: new MelonLoader.Preferences.ValueRange<int>(1, 10000));
            // Changes made while playing are passed straight to the mixing station patch handler.
            MaxMixQuantity.OnEntryValueChanged.Subscribe(MixingStationPatches.ApplyCustomLimitRuntime);
            DryingItemCapacity = _stations.CreateEntry("DryingItemCapacity", 20, "Drying Rack Capacity",
                "Controls how many items you can dry in Drying Racks",  validator: new MelonLoader.Preferences.ValueRange<int>(1, 101000));
            DryingItemCapacity.OnEntryValueChanged.Subscribe(DryingRackPatches.ApplyCustomLimitRuntime);
        }
        
        public override void OnSceneWasInitialized(int buildIndex, string sceneName)
        {
            if (sceneName == "Menu")
            {
                // The item registry is read only when the Menu scene loads, and later visits to
                // the menu return early inside LoadAllItems.
                LoadAllItems();
            }
            _logger.Debug("Scene loaded: " + sceneName);
        }

        private static void LoadAllItems()
        {
            if (_populatedDefaultLimits)
            {
                _logger.Msg("Item limits already set, skipping.");
                return;
            }
            
            _logger.Msg("Loading item stack limits...");
            var registry = Singleton<Registry>.Instance.ItemRegistry.AsEnumerable();
            // Entries are created in item-name order rather than registry order.
            var sortedRegistry = registry.OrderBy(register => register.name);

            // Loading first means the entries created below take any values already saved in the
            // file instead of the game's default passed to CreateEntry.
            _category.LoadFromFile(false);
            
            foreach (var register in sortedRegistry)
            {
                var itemID = register.ID;
                var def = register.Definition;
                var stackLimit = def.StackLimit;
                
                if (!Entries.ContainsKey(itemID))
                {
                    // Cash may be configured up to 100000, and every other item up to 10000.
                    var entry = _category.CreateEntry(itemID, stackLimit, register.Definition.Name,
                        validator: new MelonLoader.Preferences.ValueRange<int>(
                            1,
                            itemID == "cash" ?
                                100000 :
                                10000)
                        );
                    Entries[itemID] = entry;
                }
                // Defaults are recorded only on the first pass, so they always hold the game's
                // original limits.
                if (!_populatedDefaultLimits && !_defaultLimits.ContainsKey(itemID))
                {
                    _defaultLimits[itemID] = stackLimit;
                }
                
                var item = Entries[itemID];
                var limit = item.Value;
                switch (itemID)
                {
                    case "cash":
                        // A saved cash value equal to the recorded default counts as unconfigured,
                        // and the runtime limit is forced to 1000. Any other value, such as 5000,
                        // is applied as it is.
                        bool userChangedCashKey = limit != _defaultLimits[itemID];
                        if (!userChangedCashKey)
                        {
                            // if key wasn't changed, impose a cap of $1000 on cash stack
                            _logger.Msg($"Cash stack limit not configured, forcing runtime limit to 1k (config not changed).");
                            def.StackLimit = 1000;
                            break;
                        }

                        def.StackLimit = limit;
                        if (limit != _defaultLimits[itemID])
                        {
                            _logger.Msg($"cash limit overridden by user: {_defaultLimits[itemID]} → {limit}");
                        }
                        break;
                    case "defaultweed":
                        // Sets the entry's description while loading, then falls through to the
                        // normal handling.
                        Entries[itemID].Description = "Changes to this value may be required for changing stack size of mixed weed products.";
                        goto default;
                    default:
                        def.StackLimit = limit;
                        if (limit != _defaultLimits[itemID])
                        {
                            _logger.Msg($"{itemID} limit overridden: {_defaultLimits[itemID]} → {limit}");
                        }
                        break;
                }
            }
            
            _populatedDefaultLimits = true;
            // Handlers are attached only after the guard flag is set, so each entry gets exactly
            // one handler. Each lambda captures its own loop variable, so it updates the right
            // item.
            foreach (var entryKv in Entries)
            {
                entryKv.Value.OnEntryValueChanged.Subscribe((was, current) =>
                {
                    UpdateLimitRuntime(was, current, entryKv.Key, entryKv.Value);
                });
            }
        }
        
        /// <summary>
        /// Applies a raised limit to the registry definition and to every loaded definition with a
        /// matching ID. For products, it also applies the limit to every product of the same drug
        /// type.
        /// </summary>
        private static void UpdateLimitRuntime(int previousLimit, int currentLimit, 
            string itemID, MelonPreferences_Entry<int> entry)
        {
            if (previousLimit == currentLimit) return;
            // Rejects lowering, for example 20 to 10, and writes 20 back. That assignment runs
            // this handler again as a raise from 10 to 20, which reapplies 20.
            if (previousLimit > currentLimit) // commonsense: (old) 20 -> 10 (new) 
            {
                Melon<CustomStack>.Logger.Warning($"Cannot lower stack limit ({previousLimit} -> {currentLimit}) of {itemID} at runtime! " +
                    $"Close the game and edit the file manually if you want to proceed with a potentially destructive action.");
                entry.Value = previousLimit;
                return;
            }
            
            var register = Singleton<Registry>.Instance.ItemRegistry.AsEnumerable()
                .FirstOrDefault(register => register.ID == itemID);
            // Returns without changes when the ID is not in the registry.
            if (register?.Definition?.StackLimit == null) return; // item isn't registered
            var def = register.Definition;
            def.StackLimit = currentLimit;
            var idsToSearch = new List<string> { itemID };

            // Drug types are read inside try blocks so that one unreadable product does not stop
            // the update. If the edited product's own drug type can't be read, the enum's default
            // value is used instead.
            if (Utils.Is(def, out ProductDefinition product))
            {            
                if (NetworkSingleton<ProductManager>.InstanceExists)
                {
                    EDrugType drugType = default;

                    try { drugType = product.DrugType; }
                    catch (Exception) { Melon<CustomStack>.Logger.Warning($"Failed to read drug type for {itemID}. Assuming weed."); }
                
                    foreach (var otherProduct in NetworkSingleton<ProductManager>.Instance.AllProducts)
                    {
                        try
                        {
                            if (otherProduct == null) continue;

                            if (otherProduct.DrugType == drugType)
                                idsToSearch.Add(otherProduct.ID);
                        } 
                        catch (Exception ex) { Melon<CustomStack>.Logger.Warning($"Failed to read DrugType for product '{otherProduct?.ID ?? "<null>"}': {ex.Message}"); }
                    }
                }
            }

            // Searches all loaded definition objects, so any other definition instances with these
            // IDs also get the new limit.
            var found = Object.FindObjectsOfType<BaseItemDefinition>().AsEnumerable()
                .Where(def => idsToSearch.Contains(def.ID));
            
            foreach (var item in found)
                item.StackLimit = currentLimit;

            // Logs the IDs of the matched definitions, joined by commas.
            var producedIDs = found.Select(def => def.ID);
            Melon<CustomStack>.Logger.Msg($"Updated limit of {string.Join(',', producedIDs)} to {currentLimit}.");
        }
    }
}
