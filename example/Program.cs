using System;
using System.IO;
using System.Reflection;
using Example;
using Il2CppScheduleOne;
using Il2CppScheduleOne.Core.Items.Framework;
using MelonLoader;
using Object = UnityEngine.Object;

// Game start: the loader loads the mod, then the game builds its world and loads the menu.
var mod = MelonMod.Load(Assembly.LoadFrom(Path.Combine(AppContext.BaseDirectory, "CustomStack.dll")));
var world = new World();
mod.OnSceneWasInitialized(0, "Menu");

Console.WriteLine("Stack limits:");
foreach (var item in Object.FindObjectsOfType<BaseItemDefinition>())
    Console.WriteLine($"  {item.ID}: {item.StackLimit}");
Console.WriteLine($"Mixing station: MaxMixQuantity {world.Station.MaxMixQuantity}, start threshold max {world.Station.stationConfiguration.StartThrehold.MaxValue}");
Console.WriteLine($"Drying rack: ItemCapacity {world.Rack.ItemCapacity}, start threshold max {world.Rack.stationConfiguration.StartThreshold.MaxValue}");

// A cash drag: click storage slot A, which holds $2,500, and release over the empty slot B.
world.PutCash(world.StorageA, 2500);
world.Manager.SlotUnderCursor = world.StorageA;
GameInput.Pressed.Add(GameInput.ButtonCode.PrimaryClick);
GameInput.Held.Add(GameInput.ButtonCode.PrimaryClick);
world.Frame();
Console.WriteLine($"Dragging {world.Manager.tempIcon.Find("Balance").GetComponent<Il2CppTMPro.TextMeshProUGUI>().text}; slot A shows {((Il2CppScheduleOne.UI.Items.ItemUI_Cash)world.StorageA.ItemUI).DisplayedBalance}");
world.Manager.SlotUnderCursor = world.StorageB;
GameInput.Held.Clear();
world.Frame();
Console.WriteLine($"Dropped on slot B: slot A holds {World.Balance(world.StorageA)}, slot B holds {World.Balance(world.StorageB)}");

// Three refresh requests in one frame.
for (var i = 0; i < 3; i++)
    world.Visualizer.QueueRefresh();
Console.WriteLine($"Shelf refreshes after 3 requests: {world.Visualizer.Refreshes}");
world.Frame();
Console.WriteLine($"Shelf refreshes on the next frame: {world.Visualizer.Refreshes}");

// Quit: the loader saves the preferences.
MelonPreferences.Save();
Console.WriteLine($"Saved {Path.Combine(MelonLoader.Utils.MelonEnvironment.UserDataDirectory, "CustomStack.cfg")}");
