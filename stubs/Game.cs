// Stand-in for the game: only the members that the plug-in and the example call.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class ZDO
{
    public string m_uid = Guid.NewGuid().ToString();
}

public class ZNetView : MonoBehaviour
{
    public ZDO m_zdo = new ZDO();

    public ZDO GetZDO()
    {
        return m_zdo;
    }
}

public class Piece : MonoBehaviour
{
    /// <summary>
    /// The id of the player who placed this piece; 0 when no player did
    /// </summary>
    public long m_creator;

    public bool IsPlacedByPlayer()
    {
        return m_creator != 0;
    }
}

public struct Vector2i
{
    public int x, y;

    public Vector2i(int x, int y)
    {
        this.x = x;
        this.y = y;
    }
}

public class ItemDrop
{
    public class ItemData
    {
        public SharedData m_shared = new SharedData();
        public int m_stack = 1;
        public bool m_equipped;
        public Vector2i m_gridPos;

        public class SharedData
        {
            public string m_name;
            public int m_maxStackSize = 1;
        }
    }
}

public class Inventory
{
    private readonly List<ItemDrop.ItemData> m_inventory = new List<ItemDrop.ItemData>();
    /// <summary>
    /// Every inventory here is 8 by 4, whereas in the game the size is passed to the Inventory
    /// constructor by its owner.
    /// </summary>
    private readonly int m_width = 8;
    private readonly int m_height = 4;

    public int GetWidth()
    {
        return m_width;
    }

    public int GetHeight()
    {
        return m_height;
    }

    public ItemDrop.ItemData GetItemAt(int x, int y)
    {
        return m_inventory.Find(item => item.m_gridPos.x == x && item.m_gridPos.y == y);
    }

    public List<ItemDrop.ItemData> GetAllItems()
    {
        return m_inventory;
    }

    public ItemDrop.ItemData GetItem(int index)
    {
        return m_inventory[index];
    }

    public bool HaveEmptySlot()
    {
        return m_inventory.Count < m_width * m_height;
    }

    /// <summary>
    /// Put an item into the slot at x,y
    /// </summary>
    public void AddItem(ItemDrop.ItemData item, int x, int y)
    {
        item.m_gridPos = new Vector2i(x, y);
        m_inventory.Add(item);
    }

    /// <summary>
    /// Take amount from the item onto the stack at x,y; the item leaves fromInventory when none is left
    /// </summary>
    public void MoveItemToThis(Inventory fromInventory, ItemDrop.ItemData item, int amount, int x, int y)
    {
        GetItemAt(x, y).m_stack += amount;
        item.m_stack -= amount;
        if (item.m_stack <= 0)
        {
            fromInventory.m_inventory.Remove(item);
        }
    }

    /// <summary>
    /// Move the whole item into the first empty slot
    /// </summary>
    public void MoveItemToThis(Inventory fromInventory, ItemDrop.ItemData item)
    {
        for (int i = 0; i < m_width * m_height; i++)
        {
            if (GetItemAt(i % m_width, i / m_width) == null)
            {
                fromInventory.m_inventory.Remove(item);
                AddItem(item, i % m_width, i / m_width);
                return;
            }
        }
    }

    private void Changed()
    {
    }
}

public class Container : MonoBehaviour
{
    private ZNetView m_nview;
    private readonly Inventory m_inventory = new Inventory();

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake()
    {
        m_nview = GetComponent<ZNetView>();
    }

    public Inventory GetInventory()
    {
        return m_inventory;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public string GetHoverText()
    {
        return name;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnDestroyed()
    {
    }
}

public class Player : MonoBehaviour
{
    public static Player m_localPlayer;
    private readonly Inventory m_inventory = new Inventory();

    private void Awake()
    {
        m_localPlayer = this;
    }

    public Inventory GetInventory()
    {
        return m_inventory;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Update()
    {
    }
}
