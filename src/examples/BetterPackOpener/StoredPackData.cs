/*
 * Keeps the single registry that maps each auto pack opener to its queue of withheld packs and
 * item types. MachineRef wraps a machine and compares by the machine object, so a new MachineRef
 * for the same machine finds the existing dictionary entry. Its Queue property reads that entry.
 * Saved data is matched back to machines by position.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using TCGShopBetterPackOpener.Extensions;

namespace TCGShopBetterPackOpener;
public class StoredPackData
{
    public static StoredPackData Instance { get; private set; } = new StoredPackData();

    public readonly Dictionary<MachineRef, MachineQueue> Machines = new();
    
    // Associates the machine with its MachineQueue, creating it if necessary
    public MachineRef GetOrAddMachine(InteractableAutoPackOpener machine)
    {
        // A new ref is built on each call, but equality by machine lets it hit the existing key.
        // Creating the entry first means Queue on the returned ref always finds one.
        MachineRef machineRef = new(machine);
        if (!Machines.ContainsKey(machineRef))
        {
            Machines[machineRef] = new MachineQueue();
        }
        return machineRef;
    }

    public MachineRef? GetMachineAtPos(Vector3 position)
    {
        // Pos needs to be exact
        MachineRef? exactMatch = Machines.FirstOrDefault(m => m.Key.Position == position).Key;
        if (exactMatch != null)
        {
            return exactMatch;
        }
        
        // ...or within 0.1 of machine's position
        MachineRef? nearestMachine = Machines.OrderBy(m => Vector3.Distance(m.Key.Position, position)).FirstOrDefault().Key;
        if (nearestMachine != null && Vector3.Distance(nearestMachine.Position, position) < 0.1f)
        {
            return nearestMachine;
        }
        return null;
    }
}

public class MachineQueue
{
    /// <summary>
    /// For each pack type, a list of packs in queue order, where each pack is a list of cards.
    /// </summary>
    [JsonProperty("queuedPacks")] public Dictionary<ECollectionPackType,List<List<CardData>>> QueuedPacks = new();
    /// <summary>
    /// Item types to hand back as physical packs on the next click.
    /// </summary>
    [JsonProperty("queuedItems")] public List<EItemType> QueuedItems = new();
}

public class MachineRef(InteractableAutoPackOpener machine) : IEquatable<MachineRef>
{
    internal InteractableAutoPackOpener? Machine { get; } = machine;
    /// <summary>
    /// A destroyed or missing machine reports the origin.
    /// </summary>
    public Vector3 Position => Machine != null ? Machine.transform.position : Vector3.zero;
    /// <summary>
    /// The dictionary indexer throws if this machine was not registered through GetOrAddMachine or
    /// by loading.
    /// </summary>
    public MachineQueue Queue => StoredPackData.Instance.Machines[this];
    internal string PositionString => Position.FormattedString();

    public bool Equals(MachineRef? other)
    {
        return other is not null && Machine == other.Machine;
    }
    
    public override bool Equals(object? obj) => obj is MachineRef other && Equals(other);
    public override int GetHashCode() => Machine?.GetHashCode() ?? 0;
}
