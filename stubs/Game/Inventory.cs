// Stand-in for the game's Inventory, ItemDrop (with ItemData and SharedData), ObjectDB and PieceTable (global namespace):
// only the members this plug-in calls. Items are stacks of a shared kind, counted and taken by the kind's name.
using System.Collections.Generic;
using UnityEngine;

public class Inventory
{
    private readonly List<ItemDrop.ItemData> m_inventory = new();

    // Adds a stack of the item whose prefab is given.
    public bool AddItem(GameObject prefab, int amount)
    {
        var drop = prefab != null ? prefab.GetComponent<ItemDrop>() : null;
        if (drop == null || amount <= 0)
            return false;
        m_inventory.Add(new ItemDrop.ItemData { m_shared = drop.m_itemData.m_shared, m_dropPrefab = prefab, m_stack = amount });
        return true;
    }

    public List<ItemDrop.ItemData> GetAllItems() => m_inventory;

    public int NrOfItems() => m_inventory.Count;

    public int CountItems(string name, int quality = -1, bool matchWorldLevel = true)
    {
        int count = 0;
        foreach (var item in m_inventory)
            if (item.m_shared.m_name == name && (quality < 0 || item.m_quality == quality))
                count += item.m_stack;
        return count;
    }

    // Takes the amount from the stacks of that name, emptied stacks leaving the inventory.
    public void RemoveItem(string name, int amount, int itemQuality = -1, bool worldLevelBased = true)
    {
        for (int i = 0; i < m_inventory.Count && amount > 0; i++)
        {
            var item = m_inventory[i];
            if (item.m_shared.m_name != name || (itemQuality >= 0 && item.m_quality != itemQuality))
                continue;
            int taken = System.Math.Min(item.m_stack, amount);
            item.m_stack -= taken;
            amount -= taken;
            if (item.m_stack <= 0)
                m_inventory.RemoveAt(i--);
        }
    }

    // Whether everything carried may go through a portal; a portal that allows all items lets any load through.
    public bool IsTeleportable(bool allowAllItems)
    {
        if (allowAllItems)
            return true;
        return m_inventory.TrueForAll(item => item.m_shared.m_teleportable);
    }
}

public class ItemDrop : MonoBehaviour
{
    public ItemData m_itemData = new();

    public class ItemData
    {
        public SharedData m_shared = new();
        public GameObject m_dropPrefab;
        public int m_stack = 1;
        public int m_quality = 1;

        public class SharedData
        {
            public string m_name = "";
            public bool m_teleportable = true;
            // The pieces a tool such as the hammer builds.
            public PieceTable m_buildPieces;
        }
    }
}

public class ObjectDB : MonoBehaviour
{
    public static ObjectDB instance;

    public readonly List<GameObject> m_items = new();

    public void Awake() => instance = this;

    public void OnDestroy()
    {
        if (instance == this)
            instance = null;
    }

    public GameObject GetItemPrefab(string name) => m_items.Find(item => item != null && item.name == name);
}

public class PieceTable : MonoBehaviour
{
    public readonly List<GameObject> m_pieces = new();
}
