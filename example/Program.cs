// The example: the host plays each feature of the mod once through the stand-ins.
// Arguments: the number of packs the machine opens, and the seed of the game's roll. The settings come from the config file.
using TCGShopBetterPackOpener;
using TCGShopBetterPackOpener.Utils;
using UnityEngine;

int packCount = args.Length > 0 ? int.Parse(args[0]) : 12;
// Seed 1 by default; the same seed and config give the same rolls, and so the same held-back
// packs, on each run.
CardOpeningSequence.Roll = new Random(args.Length > 1 ? int.Parse(args[1]) : 1);
const int slot = 1;
// The save below is written into this empty folder and read back from it on the reload.
Application.persistentDataPath = Directory.CreateTempSubdirectory("BetterPackOpener").FullName; // a new game's folder
// The reload places its machine at this same position, since the saved queues are keyed by
// position.
Vector3 position = new(2.5f, 0, -4.25f);

Console.WriteLine("== Loading the mod; config: " + Path.GetFullPath($"BepInEx/config/{Plugin.PluginGuid}.cfg"));
Host host = new();
InteractableAutoPackOpener machine = host.Load(slot, position)[0];

Console.WriteLine($"\n== The machine opens {packCount} packs");
Host.Stock(machine, EItemType.BasicCardPack, packCount);
host.RunMachine(machine);
// GetOrAddMachine gives the queue the mod keeps for this machine, adding an empty one if it has
// none.
MachineQueue queue = StoredPackData.Instance.GetOrAddMachine(machine).Queue;
Console.WriteLine($"Cards collected by the machine: {machine.m_CompactCardDataAmountList.Count}, packs opened: {machine.m_PackOpenedCount}");
Console.WriteLine($"Packs held back: {queue.QueuedItems.Count}");
PrintLabels();

Console.WriteLine($"\n== Saving slot {slot} to {Application.persistentDataPath}");
// Saved before the click, so the file still holds every pack held back above.
host.GameManager.SaveGameData(slot);

Console.WriteLine("\n== Clicking the machine");
machine.OnMouseButtonUp();
Console.WriteLine($"Packs in the player's hands: {host.Player.m_HoldItemList.Count}");
foreach (List<CardData> pack in host.OpenHeldPacks())
{
    Console.WriteLine($"Returned pack opened by hand: {CardUtils.CardsToString(pack)}");
}
PrintLabels();

Console.WriteLine($"\n== Loading slot {slot} in a fresh scene");
// The packs handed out since the save come back in the restored queue, read from the file saved
// above.
machine = host.Load(slot, position)[0];
foreach ((MachineRef machineRef, MachineQueue restored) in StoredPackData.Instance.Machines)
{
    Console.WriteLine($"Machine at {machineRef.Position}: {restored.QueuedItems.Count} packs to return");
    foreach ((ECollectionPackType packType, List<List<CardData>> packs) in restored.QueuedPacks)
    {
        Console.WriteLine($"> {packType}: {string.Join(" | ", packs.Select(CardUtils.CardsToShortString))}");
    }
}

Console.WriteLine("\n== The debug keybind, then one frame while the restored packs are returned");
machine.OnMouseButtonUp();
// The click hands over the restored packs; the key press then runs one frame, which opens one of
// them and turns the overlay on.
host.PressDebugKeybind();

Console.WriteLine("\n== Quitting");
// Removes the mod's patches and logs the unload.
host.PluginObject.SendMessage("OnDisable");

// Newlines in the labels are printed as backslash-n, so each label stays on one line.
void PrintLabels() =>
    Console.WriteLine($"Machine labels: {string.Join(", ", Host.Labels(machine).Select(label => $"\"{label.Replace("\n", "\\n")}\""))}");
