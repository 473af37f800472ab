/*
 * Runs each feature of the mod through a fresh Host in each test. The constructor gives every test
 * its own temp folder as working directory and save folder, captures console output to read the
 * log, seeds the card roll, and empties the static collection and processed log, then loads slot 1
 * with one machine. Most tests start from HoldBackTwoPacks, then click, run frames, or save and
 * load, and check queues, hands, labels, files and captured output. Dispose sends OnDisable so the
 * plug-in's patches are gone before the next test builds its host, and parallel runs are off
 * because tests share static state, the console and the working directory.
 */
using HarmonyLib;
using Newtonsoft.Json;
using TCGShopBetterPackOpener;
using TCGShopBetterPackOpener.Cards;
using TCGShopBetterPackOpener.Config;
using TCGShopBetterPackOpener.Extensions;
using TCGShopBetterPackOpener.Utils;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BetterPackOpener.Tests;

// One test a feature of the mod, through the plug-in as the example host joins it, then the rules they rest on
public class PluginTests : IDisposable
{
    private static readonly Vector3 Position = new(1.5f, 0, -2.25f);
    /// <summary>
    /// The config is written under BepInEx/config relative to this folder, and the save files go
    /// into it too.
    /// </summary>
    private readonly string folder = Directory.CreateTempSubdirectory().FullName;
    /// <summary>
    /// Collects the plug-in's log lines and the debug overlay's text, which tests search with
    /// Contains.
    /// </summary>
    private readonly StringWriter output = new();
    /// <summary>
    /// Not readonly: the first test replaces it to load the plug-in a second time.
    /// </summary>
    private Host host;
    private readonly InteractableAutoPackOpener machine;

    public PluginTests()
    {
        Environment.CurrentDirectory = folder;
        Application.persistentDataPath = folder;
        Console.SetOut(output);
        // Seed 1 makes the rolled cards repeat from run to run.
        CardOpeningSequence.Roll = new Random(1);
        // These static lists outlive each test, so they are emptied before the new plug-in starts.
        CPlayerData.m_CardCollection.Clear();
        Plugin.ProcessedLog.Clear();
        host = new Host();
        Settings.Instance.Filter.Value = "basic+"; // every card
        machine = host.Load(1, Position)[0];
    }

    /// <summary>
    /// Removes the plug-in's patches, as the first test checks, so patches do not pile up across
    /// tests.
    /// </summary>
    public void Dispose() => host.PluginObject.SendMessage("OnDisable");

    /// <summary>
    /// GetOrAddMachine adds an entry for a machine that has none, so this works before anything is
    /// held back.
    /// </summary>
    private static MachineQueue Queue(InteractableAutoPackOpener machine) => StoredPackData.Instance.GetOrAddMachine(machine).Queue;

    // Three packs: the first two are held back; the last opens, since the machine has opened no cards yet
    private void HoldBackTwoPacks()
    {
        Host.Stock(machine, EItemType.RareCardPack, 3);
        host.RunMachine(machine);
    }

    [Fact]
    public void LoadsSettingsAndPatches_UnloadRemovesThem()
    {
        string configPath = $"BepInEx/config/{Plugin.PluginGuid}.cfg";
        string config = File.ReadAllText(configPath);
        // The file keeps the default filter even though the constructor set "basic+" in memory.
        Assert.Contains("Filter = foil gold+, ghost", config);
        Assert.Contains("Loaded Better Pack Opener!", output.ToString());
        // Counts only methods with a patch owned by the plug-in's GUID; other owners are not
        // counted.
        int Patched() => Harmony.GetAllPatchedMethods().Count(method => Harmony.GetPatchInfo(method).Owners.Contains(Plugin.PluginGuid));
        Assert.Equal(10, Patched());

        host.PluginObject.SendMessage("OnDisable");
        Assert.Contains("Unloaded Better Pack Opener!", output.ToString());
        Assert.Equal(0, Patched());
        // With no patches left, all 3 packs open.
        HoldBackTwoPacks();
        Assert.Equal(3, machine.m_PackOpenedCount);

        File.WriteAllText(configPath, config.Replace("Enabled = True", "Enabled = False"));
        // The new Host reads the edited file, so Settings.Instance now carries Enabled = False.
        host = new Host();
        Assert.False(Settings.Instance.Enabled.Value);
    }

    [Fact]
    public void HoldsBackMatchingPacks_NothingWhileDisabled()
    {
        HoldBackTwoPacks();
        MachineQueue queue = Queue(machine);
        Assert.Equal([EItemType.RareCardPack, EItemType.RareCardPack], queue.QueuedItems);
        // 7 cards each: the machine's roll has no bonus card, unlike a hand-opened pack's 7 + 1.
        Assert.All(queue.QueuedPacks[ECollectionPackType.RareCardPack], pack => Assert.Equal(7, pack.Count));
        // Only the third pack opened: 1 pack and its 7 cards.
        Assert.Equal(1, machine.m_PackOpenedCount);
        Assert.Equal(7, machine.m_CompactCardDataAmountList.Count);
        Assert.Equal(2, Plugin.ProcessedLog.Count(line => line.StartsWith("Held back: ")));

        Settings.Instance.Enabled.Value = false;
        HoldBackTwoPacks();
        // While disabled all three open, so 1 + 3 = 4, and the queue stays at 2.
        Assert.Equal(2, queue.QueuedItems.Count);
        Assert.Equal(4, machine.m_PackOpenedCount);
    }

    [Fact]
    public void ClickHandsHeldPacksToPlayer()
    {
        // With nothing queued, a click hands nothing over and sets no current machine.
        machine.OnMouseButtonUp();
        Assert.Empty(host.Player.m_HoldItemList);
        Assert.Null(PackProcessing.CurrentMachine);

        HoldBackTwoPacks();
        machine.OnMouseButtonUp();
        // The packs stay parented to the machine, and the first sits 0.5 up and 0.4 forward of it.
        Assert.Equal(2, host.Player.m_HoldItemList.Count(item => item.m_ItemType == EItemType.RareCardPack && item.transform.parent == machine.transform));
        Assert.Equal(Vector3.forward * 0.4f + Vector3.up * 0.5f, host.Player.m_HoldItemList[0].transform.localPosition);
        Assert.Same(machine, PackProcessing.CurrentMachine);
        // The items leave the queue on the click; their card lists stay in QueuedPacks until the
        // packs are opened.
        Assert.Empty(Queue(machine).QueuedItems);
    }

    [Fact]
    public void EachFrameOpensOneHeldPack_UntilNoneCanOpen()
    {
        HoldBackTwoPacks();
        machine.OnMouseButtonUp();
        // E opens one of the two packs, leaving one; the tooltip set is empty afterwards even
        // though ReadyingCardPack shows a tooltip.
        host.Frame(KeyCode.E);
        Assert.Single(host.Player.m_HoldItemList);
        Assert.Empty(InteractionPlayerController.m_ShownToolTips);

        // Once the hands are empty, one frame clears the current machine.
        host.Player.m_HoldItemList.Clear();
        host.Frame();
        Assert.Null(PackProcessing.CurrentMachine);
    }

    [Fact]
    public void ReturnedPacksHoldTheHeldCards_OthersRollAsUsual()
    {
        HoldBackTwoPacks();
        List<List<CardData>> held = Queue(machine).QueuedPacks[ECollectionPackType.RareCardPack].ToList();
        machine.OnMouseButtonUp();
        // OpenHeldPacks needs no key press here: the returned packs give back exactly the held
        // card lists, in order.
        Assert.Equal(held, host.OpenHeldPacks());
        Assert.Empty(Queue(machine).QueuedPacks[ECollectionPackType.RareCardPack]);

        host.Player.AddHoldItemToFront(ItemSpawnManager.GetItem(host.Player.transform));
        host.Player.m_HoldItemList[0].m_ItemType = EItemType.RareCardPack;
        host.Frame(KeyCode.E);
        // Two returned packs of 7, plus a fresh pack rolled as usual with 7 + 1 bonus: 14 + 8 =
        // 22.
        Assert.Equal(14 + 8, CPlayerData.m_CardCollection.Count);
    }

    [Fact]
    public void LabelsShowTheReturnedCount()
    {
        HoldBackTwoPacks();
        // Both labels get "[n returned]" on a new line, n being the queued count: 2 here.
        Assert.Equal(["1 packs opened\n[2 returned]", "0 packs left\n[2 returned]"], Host.Labels(machine));
        machine.OnMouseButtonUp();
        // One frame after the click, the count shows 0.
        host.Frame();
        Assert.Equal(["1 packs opened\n[0 returned]", "0 packs left\n[0 returned]"], Host.Labels(machine));
        Settings.Instance.DisplayReturnedAmount.Value = false;
        // With the setting off, one frame leaves the plain labels.
        host.Frame();
        Assert.Equal(["1 packs opened", "0 packs left"], Host.Labels(machine));
    }

    [Fact]
    public void SavesQueuesByPosition_LogsFailure()
    {
        HoldBackTwoPacks();
        // A pack type with an empty list is left out of the saved keys.
        Queue(machine).QueuedPacks[ECollectionPackType.BasicCardPack] = [];
        host.GameManager.SaveGameData(3);
        // The file name carries the slot, here 3; the key is the position in FormattedString form,
        // "1.5;0;-2.25" for this machine.
        var saved = JsonConvert.DeserializeObject<Dictionary<string, MachineQueue>>(File.ReadAllText($"{folder}/modSave_BetterPackOpener3.json"))!;
        Assert.Equal(Position.FormattedString(), saved.Keys.Single());
        Assert.Equal([ECollectionPackType.RareCardPack], saved.Values.Single().QueuedPacks.Keys);
        Assert.Equal(2, saved.Values.Single().QueuedPacks[ECollectionPackType.RareCardPack].Count);

        // A boxed-up machine is left out, so the save is an empty object.
        machine.m_IsBoxedUp = true;
        host.GameManager.SaveGameData(3);
        Assert.Equal("{}", File.ReadAllText($"{folder}/modSave_BetterPackOpener3.json"));

        // Saving into a folder that does not exist is logged as an error, and the test carries on.
        Application.persistentDataPath = Path.Combine(folder, "missing");
        host.GameManager.SaveGameData(3);
        Assert.Contains("[Error: Better Pack Opener] Failed to save machine queue data", output.ToString());
    }

    [Fact]
    public void LoadGivesQueuesBackWithin0_1()
    {
        HoldBackTwoPacks();
        host.GameManager.SaveGameData(1);
        // 0.05 from the saved position still matches; the far machine gets an empty queue, and
        // both are listed.
        List<InteractableAutoPackOpener> machines = host.Load(1, Position + new Vector3(0.05f, 0, 0), new Vector3(9, 0, 9));
        Assert.Equal(2, StoredPackData.Instance.Machines.Count);
        Assert.Equal(2, Queue(machines[0]).QueuedItems.Count);
        Assert.Empty(Queue(machines[1]).QueuedItems);

        // 0.2 away is beyond 0.1: a warning and an empty queue.
        machines = host.Load(1, Position + new Vector3(0.2f, 0, 0));
        Assert.Contains("[Warning: Better Pack Opener] Failed to load machine at position", output.ToString());
        Assert.Empty(Queue(machines[0]).QueuedItems);

        // Slot 2 has no save file, so no machines are listed.
        host.Load(2, Position);
        Assert.Empty(StoredPackData.Instance.Machines);
    }

    [Fact]
    public void DebugKeybindTogglesOverlay()
    {
        HoldBackTwoPacks();
        machine.OnMouseButtonUp();
        // The press runs one frame, which opens one of the two returned packs, so one card list is
        // left and nextPack is that one.
        host.PressDebugKeybind();
        List<CardData> nextPack = Queue(machine).QueuedPacks[ECollectionPackType.RareCardPack][0];
        string shown = output.ToString();
        Assert.Contains("Debug mode enabled.", shown);
        Assert.Contains("Machines: 1\n", shown);
        // "0 queued packs" counts the machine's items; "1 queued packs" counts the card lists left
        // for that pack type.
        Assert.Contains($"Machine at {Position.FormattedString()}: 0 queued packs\n> Pack type RareCardPack: 1 queued packs\nCurrent packs:", shown);
        Assert.Contains($"> Pack type RareCardPack, cards: {CardUtils.CardsToString(nextPack)} value: ", shown);
        // The overlay's output ends with the processed log's newest line.
        Assert.EndsWith(Plugin.ProcessedLog.Last() + "\n", shown);

        // The 150 extra lines are cut back to 100 after one frame.
        Plugin.ProcessedLog.AddRange(Enumerable.Repeat("old", 150));
        host.Frame();
        Assert.Equal(100, Plugin.ProcessedLog.Count);
        // A second press turns the overlay off.
        host.PressDebugKeybind();
        Assert.Contains("Debug mode disabled.", output.ToString());
    }

    private static CardData Card(ECardBorderType border, bool foil = false, ECardExpansionType expansion = ECardExpansionType.Tetramon) =>
        new() { borderType = border, isFoil = foil, expansionType = expansion };

    [Fact]
    public void FilterRules_NeedEveryKeywordOnOneCard_IgnoreEmptyRules()
    {
        // Rules are lowercased and split on commas, then on spaces; the extra spaces give no empty
        // keywords.
        Settings.Instance.Filter.Value = "Foil gold+,  ghost ,ascension gold, promo";
        // The foil EX card on its own has both keywords of "foil gold+".
        Assert.True(CardFilter.FilterPack([Card(ECardBorderType.Basic), Card(ECardBorderType.EX, foil: true)]));
        // No single card has every keyword of a rule: the gold card is not foil, and the foil card
        // is silver.
        Assert.False(CardFilter.FilterPack([Card(ECardBorderType.Gold), Card(ECardBorderType.Silver, foil: true)]));
        Assert.True(CardFilter.FilterPack([Card(ECardBorderType.Basic, expansion: ECardExpansionType.Ghost)]));
        Assert.True(CardFilter.FilterPack([Card(ECardBorderType.Silver, expansion: ECardExpansionType.Ascension)]));
        Assert.True(CardFilter.FilterPack([Card(ECardBorderType.Basic, expansion: ECardExpansionType.Promo)]));
        // The line is written for the first pack, in CardUtils' short form.
        Assert.Equal("Held back: 0 F4", Plugin.ProcessedLog[0]);

        Settings.Instance.Filter.Value = " , ,";
        // Only commas and spaces leave no rules, so nothing is held back.
        Assert.False(CardFilter.FilterPack([Card(ECardBorderType.FullArt, foil: true, expansion: ECardExpansionType.Ghost)]));
    }
}
