// Does the host's part: BepInEx loads the plug-in, the game spawns the player and the containers,
// holds a key down for one frame (g, or the one named on the command line) and runs Player.Update.
using System;
using System.Linq;
using SortEverythingIntoChests;
using UnityEngine;

class Program
{
    static void Main(string[] args)
    {
        // Adding the component runs its Awake at once, so the plug-in loads before anything else
        // exists; the tests show that containers spawned after a failed load are not tracked.
        new GameObject("BepInEx").AddComponent<ValheimMod>();

        Player player = new GameObject("Player").AddComponent<Player>();
        Inventory inventory = player.GetInventory();
        // Rows 0 and 1 hold Wood that the tests' default of 8 Excluded Slots keeps out of the
        // sort; row 2 holds an equipped Axe and loose Wood and Resin.
        inventory.AddItem(Item("Wood", 10, 50), 0, 0);
        inventory.AddItem(Item("Wood", 10, 50), 2, 1);
        inventory.AddItem(Item("Axe", 1, 1), 0, 2);
        inventory.GetItemAt(0, 2).m_equipped = true;
        inventory.AddItem(Item("Wood", 40, 50), 1, 2);
        inventory.AddItem(Item("Resin", 5, 50), 2, 2);
        inventory.AddItem(Item("Wood", 5, 50), 3, 3);

        // Only the first chest is both in range and tracked: the second lies 500 away, past the
        // default Container Range of 100, and the tests show that a cart is not tracked.
        Container[] containers =
        {
            Spawn("piece_chest_wood", 5, Item("Wood", 30, 50), Item("Axe", 1, 1)),
            Spawn("piece_chest_wood", 500, Item("Resin", 3, 50)),
            Spawn("piece_cart", 5, Item("Resin", 3, 50)),
        };
        Console.WriteLine("Hover text: " + containers[0].GetHoverText());

        Print("Before", inventory, containers);
        // Parsing ignores case, so "h" gives H; an unknown name throws before the frame runs.
        Input.keyDownThisFrame = args.Length > 0 ? Enum.Parse<KeyCode>(args[0], true) : KeyCode.G;
        player.Update();
        // Clearing the key ends the frame, so no later GetKeyDown call sees it still down.
        Input.keyDownThisFrame = null;
        Print("After", inventory, containers);
    }

    static ItemDrop.ItemData Item(string name, int stack, int maxStackSize)
    {
        var item = new ItemDrop.ItemData { m_stack = stack };
        item.m_shared.m_name = name;
        item.m_shared.m_maxStackSize = maxStackSize;
        return item;
    }

    static Container Spawn(string name, float distance, params ItemDrop.ItemData[] items)
    {
        var gameObject = new GameObject(name);
        gameObject.transform.position = new Vector3(distance, 0, 0);
        // ZNetView and Piece go on first because AddComponent runs Container's Awake at once, and
        // that Awake looks up the ZNetView.
        gameObject.AddComponent<ZNetView>();
        gameObject.AddComponent<Piece>().m_creator = 1;
        Container container = gameObject.AddComponent<Container>();
        for (int i = 0; i < items.Length; i++)
        {
            container.GetInventory().AddItem(items[i], i, 0);
        }
        return container;
    }

    static void Print(string title, Inventory inventory, Container[] containers)
    {
        Console.WriteLine(title + ":");
        Console.WriteLine("  Player: " + Items(inventory));
        foreach (Container container in containers)
        {
            Console.WriteLine("  " + container + " at " + container.transform.position.x + ": " + Items(container.GetInventory()));
        }
    }

    static string Items(Inventory inventory)
    {
        return string.Join(", ", inventory.GetAllItems().Select(item => $"{item.m_shared.m_name} x{item.m_stack} ({item.m_gridPos.x},{item.m_gridPos.y})"));
    }
}
