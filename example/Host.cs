// The host's part, through the stand-ins: BepInEx's (it puts the plug-in on a GameObject), Unity's (it sends
// the Update and OnGUI messages each frame) and the game's (scenes, machines, packs, clicks, saves and loads).
using TCGShopBetterPackOpener;
using UnityEngine;

public class Host
{
    public readonly GameObject PluginObject = new("BepInEx_Manager");
    public InteractionPlayerController Player = null!;
    public CGameManager GameManager = null!;
    private readonly List<GameObject> scene = [];

    // As BepInEx does: AddComponent sends Awake, then OnEnable
    public Host() => PluginObject.AddComponent<Plugin>();

    // As the game does on loading a slot: a fresh scene with its machines placed, then LoadData
    public List<InteractableAutoPackOpener> Load(int slot, params Vector3[] machinePositions)
    {
        scene.Clear();
        Player = Spawn<InteractionPlayerController>();
        Spawn<CardOpeningSequence>();
        ShelfManager shelf = Spawn<ShelfManager>();
        GameManager = Spawn<CGameManager>();
        foreach (Vector3 position in machinePositions)
        {
            InteractableAutoPackOpener machine = Spawn<InteractableAutoPackOpener>();
            machine.transform.position = position;
            shelf.m_SpawnedAutoPackOpenerList.Add(machine);
            shelf.m_AutoPackOpenerSaveDataList.Add(new AutoPackOpenerSaveData());
        }
        GameManager.m_CurrentSaveLoadSlotSelectedIndex = slot;
        GameManager.LoadData();
        return shelf.m_SpawnedAutoPackOpenerList;
    }

    public static void Stock(InteractableAutoPackOpener machine, EItemType packType, int count)
    {
        for (int i = 0; i < count; i++)
        {
            Item pack = ItemSpawnManager.GetItem(machine.transform);
            pack.m_ItemType = packType;
            machine.m_StoredItemList.Add(pack);
        }
    }

    public void PressDebugKeybind()
    {
        BepInEx.Configuration.KeyboardShortcut keybind = TCGShopBetterPackOpener.Config.Settings.Instance.DebugKeybind.Value;
        Input.Held.UnionWith(keybind.Modifiers);
        Frame(keybind.MainKey);
        Input.Held.Clear();
    }

    public void Frame(params KeyCode[] keysDown)
    {
        Input.Down.UnionWith(keysDown);
        foreach (GameObject gameObject in scene.Prepend(PluginObject).ToList()) gameObject.SendMessage("Update");
        PluginObject.SendMessage("OnGUI");
        Input.Down.Clear();
    }

    // The machine's done label and time-left label
    public static string[] Labels(InteractableAutoPackOpener machine) =>
        [machine.m_AutoCardOpenerUI.m_DoneGrp.GetComponentInChildren<TMPro.TextMeshProUGUI>().text, machine.m_AutoCardOpenerUI.m_ProcessingTimeLeft.text];

    // Frames until the machine has opened every stored pack
    public void RunMachine(InteractableAutoPackOpener machine)
    {
        while (machine.m_StoredItemList.Count > 0) Frame();
    }

    // Frames while the player holds packs that open; each opened pack's cards, as the collection got them
    public List<List<CardData>> OpenHeldPacks()
    {
        List<List<CardData>> packs = [];
        for (int held = Player.m_HoldItemList.Count; held > 0; held = Player.m_HoldItemList.Count)
        {
            int collected = CPlayerData.m_CardCollection.Count;
            Frame();
            if (Player.m_HoldItemList.Count == held) break;
            packs.Add(CPlayerData.m_CardCollection.Skip(collected).ToList());
        }
        Frame();
        return packs;
    }

    private T Spawn<T>() where T : Component, new()
    {
        GameObject gameObject = new(typeof(T).Name);
        scene.Add(gameObject);
        return gameObject.AddComponent<T>();
    }
}
