/*
 * Spawns an item of the given type under a parent transform and gives it that type's meshes. It
 * then puts the item at the front of the player's held items, with its collider off and its
 * rigidbody kinematic so physics does not move it.
 */
using UnityEngine;

namespace TCGShopBetterPackOpener.Utils;

public static class ItemUtils
{
    public static Item GiveItemToPlayer(EItemType itemType, Transform parent, Vector3? offset = null, Quaternion? rotation = null)
    {
        var meshData = InventoryBase.GetItemMeshData(itemType);
        Item item = ItemSpawnManager.GetItem(parent);
        item.SetMesh(meshData.mesh, meshData.material, itemType, meshData.meshSecondary,
            meshData.materialSecondary);
        item.transform.localPosition = offset ?? Vector3.zero;
        item.transform.localRotation = rotation ?? Quaternion.identity;
        item.m_Collider.enabled = false;
        item.m_Rigidbody.isKinematic = true;
        
        CSingleton<InteractionPlayerController>.Instance.AddHoldItemToFront(item);
        item.gameObject.SetActive(true);
        return item;
    }
}
