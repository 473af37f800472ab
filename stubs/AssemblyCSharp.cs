// Stand-in for the game TCG Card Shop Simulator (Assembly-CSharp), in the global namespace as the game has it:
// just the game's part of each feature of the mod. Every method that the mod patches is public and NoInlining,
// so that Harmony's patches take effect. Cards are rolled with CardOpeningSequence.Roll, which the host may seed.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;

public enum ECardBorderType { Basic, FirstEdition, Silver, Gold, EX, FullArt }
public enum ECardExpansionType { Tetramon, Destiny, Ghost, Ascension, Promo }
public enum ECollectionPackType { None, BasicCardPack, RareCardPack, DestinyBasicCardPack }
public enum EItemType { None, BasicCardPack, RareCardPack, DestinyBasicCardPack }
public enum EMonsterType { Fireling, Waterling, Leafling, Sparkling }
public enum EGameAction { EGAME_ACTION_INTERACT }

public class CardData
{
    public EMonsterType monsterType;
    public ECardBorderType borderType;
    public ECardExpansionType expansionType;
    public bool isFoil, isNew;

    public void CopyData(CardData other) =>
        (monsterType, borderType, expansionType, isFoil, isNew) = (other.monsterType, other.borderType, other.expansionType, other.isFoil, other.isNew);
}

public static class CPlayerData
{
    // The player's collection: the cards of the packs opened by hand
    public static readonly List<CardData> m_CardCollection = [];

    /// <summary>
    /// A fixed formula here, from border, foil and expansion, whereas the game reads card prices
    /// from its market, which change during play.
    /// </summary>
    public static float GetCardMarketPrice(CardData card) =>
        0.25f * (1 << (int)card.borderType) * (card.isFoil ? 4 : 1) * (card.expansionType == ECardExpansionType.Ghost ? 10 : 1);

    public static string GetFullCardTypeName(CardData card) => $"{(card.isFoil ? "Foil " : "")}{card.borderType} {card.expansionType}";
}

public class MonsterData(EMonsterType monsterType)
{
    public string GetName() => monsterType.ToString();
}

public class ItemMeshData
{
    public Mesh mesh = new(), meshSecondary = new();
    public Material material = new(), materialSecondary = new();
}

public static class InventoryBase
{
    public static MonsterData GetMonsterData(EMonsterType monsterType) => new(monsterType);
    /// <summary>
    /// Gives empty meshes and materials for every item type, whereas the game returns each item
    /// type's own mesh data.
    /// </summary>
    public static ItemMeshData GetItemMeshData(EItemType itemType) => new();
    public static ECollectionPackType ItemTypeToCollectionPackType(EItemType itemType) => Enum.Parse<ECollectionPackType>(itemType.ToString());
}

public class Item : MonoBehaviour
{
    public EItemType m_ItemType;
    public Collider m_Collider = new();
    public Rigidbody m_Rigidbody = new();

    /// <summary>
    /// Only records the item type: the mesh and material arguments are ignored, whereas the game
    /// shows them on the item.
    /// </summary>
    public void SetMesh(Mesh mesh, Material material, EItemType itemType, Mesh meshSecondary, Material materialSecondary) => m_ItemType = itemType;
}

public static class ItemSpawnManager
{
    public static Item GetItem(Transform parent)
    {
        Item item = new GameObject("Item").AddComponent<Item>();
        item.transform.parent = parent;
        return item;
    }
}

public class CSingleton<T> : MonoBehaviour where T : CSingleton<T>
{
    public static T Instance = null!;
    private void Awake() => Instance = (T)this;
}

public static class InputManager
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static bool GetKeyDownAction(EGameAction action) => action == EGameAction.EGAME_ACTION_INTERACT && Input.GetKeyDown(KeyCode.E);
}

public class InteractionPlayerController : CSingleton<InteractionPlayerController>
{
    public static readonly HashSet<EGameAction> m_ShownToolTips = [];
    public readonly List<Item> m_HoldItemList = [];
    public bool m_IsInUIMode;

    public void AddHoldItemToFront(Item item) => m_HoldItemList.Insert(0, item);

    public bool CanOpenPack() => !m_IsInUIMode && m_HoldItemList.Count > 0
        && InventoryBase.ItemTypeToCollectionPackType(m_HoldItemList[0].m_ItemType) != ECollectionPackType.None;

    public void EvaluateOpenCardPack()
    {
        if (!CanOpenPack()) return;
        Item pack = m_HoldItemList[0];
        m_HoldItemList.RemoveAt(0);
        CSingleton<CardOpeningSequence>.Instance.ReadyingCardPack(pack);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Update()
    {
        if (InputManager.GetKeyDownAction(EGameAction.EGAME_ACTION_INTERACT)) EvaluateOpenCardPack();
    }

    public static void ShowToolTip(EGameAction action) => m_ShownToolTips.Add(action);
    public static void RemoveToolTip(EGameAction action) => m_ShownToolTips.Remove(action);
}

public class CardOpeningSequence : CSingleton<CardOpeningSequence>
{
    public static Random Roll = new();
    public ECollectionPackType m_CollectionPackType;
    public List<CardData> m_RolledCardDataList = [];
    public bool m_HasFoilCard, m_IsReadyingToOpen, m_IsScreenActive;

    // Seven cards a pack; the secondary roll adds one bonus card
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void GetPackContent(bool clearList, bool isSecondaryRolledData, ECollectionPackType overrideCollectionPackType = ECollectionPackType.None)
    {
        ECollectionPackType packType = overrideCollectionPackType == ECollectionPackType.None ? m_CollectionPackType : overrideCollectionPackType;
        if (clearList) m_RolledCardDataList.Clear();
        for (int i = 0; i < (isSecondaryRolledData ? 1 : 7); i++)
        {
            int border = packType == ECollectionPackType.RareCardPack ? 1 : 0;
            while (border < (int)ECardBorderType.FullArt && Roll.Next(3) == 0) border++;
            m_RolledCardDataList.Add(new CardData
            {
                monsterType = (EMonsterType)Roll.Next(Enum.GetValues<EMonsterType>().Length),
                borderType = (ECardBorderType)border,
                expansionType = Roll.Next(30) == 0 ? ECardExpansionType.Ghost
                    : packType == ECollectionPackType.DestinyBasicCardPack ? ECardExpansionType.Destiny : ECardExpansionType.Tetramon,
                isFoil = Roll.Next(8) == 0,
            });
        }
        m_HasFoilCard = m_RolledCardDataList.Any(card => card.isFoil);
    }

    // The auto pack opener's roll
    [MethodImpl(MethodImplOptions.NoInlining)]
    public List<CardData> GetPackContentCardDataList(ECollectionPackType packType)
    {
        GetPackContent(true, false, packType);
        return m_RolledCardDataList.ToList();
    }

    // The player opens a held pack: its cards go to the collection
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ReadyingCardPack(Item pack)
    {
        m_CollectionPackType = InventoryBase.ItemTypeToCollectionPackType(pack.m_ItemType);
        GetPackContent(true, false);
        GetPackContent(false, true);
        CPlayerData.m_CardCollection.AddRange(m_RolledCardDataList);
        InteractionPlayerController.ShowToolTip(EGameAction.EGAME_ACTION_INTERACT);
    }
}

public class AutoCardOpenerUI
{
    public GameObject m_DoneGrp = new("DoneGrp");
    public TextMeshProUGUI m_ProcessingTimeLeft = new GameObject("ProcessingTimeLeft").AddComponent<TextMeshProUGUI>();

    public AutoCardOpenerUI() => m_DoneGrp.AddComponent<TextMeshProUGUI>();
}

public class InteractableAutoPackOpener : MonoBehaviour
{
    public readonly List<Item> m_StoredItemList = [];
    public readonly List<CardData> m_CompactCardDataAmountList = [];
    public int m_PackOpenedCount;
    public bool m_IsBoxedUp;
    public AutoCardOpenerUI m_AutoCardOpenerUI = new();

    public List<Item> GetStoredItemList() => m_StoredItemList;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OpenPack()
    {
        ECollectionPackType packType = InventoryBase.ItemTypeToCollectionPackType(m_StoredItemList[0].m_ItemType);
        m_CompactCardDataAmountList.AddRange(CSingleton<CardOpeningSequence>.Instance.GetPackContentCardDataList(packType));
        m_PackOpenedCount++;
    }

    // One stored pack a frame, then both labels
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Update()
    {
        if (m_StoredItemList.Count == 0) return;
        OpenPack();
        m_StoredItemList.RemoveAt(0);
        m_AutoCardOpenerUI.m_DoneGrp.GetComponentInChildren<TextMeshProUGUI>().text = $"{m_PackOpenedCount} packs opened";
        m_AutoCardOpenerUI.m_ProcessingTimeLeft.text = $"{m_StoredItemList.Count} packs left";
    }

    // The game's own handling of a click is no part of the mod's features
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnMouseButtonUp() { }
}

public class AutoPackOpenerSaveData
{
    public bool isBoxed;
}

public class ShelfManager : CSingleton<ShelfManager>
{
    public readonly List<InteractableAutoPackOpener> m_SpawnedAutoPackOpenerList = [];
    public readonly List<AutoPackOpenerSaveData> m_AutoPackOpenerSaveDataList = [];
}

public class CGameManager : MonoBehaviour
{
    public int m_CurrentSaveLoadSlotSelectedIndex;

    // The game's own save holds nothing that the mod's features read
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SaveGameData(int saveSlotIndex) => m_CurrentSaveLoadSlotSelectedIndex = saveSlotIndex;

    /// <summary>
    /// Empty here, whereas the game reads the selected slot's save; the queues that Host.Load
    /// restores come from the mod's patch on this method.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void LoadData() { }
}
