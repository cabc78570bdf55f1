/*
 * Drives the plug-in through the stubs and checks its outward effects: the config file it writes
 * and reads, which containers it tracks, the hover text, and what one key press moves between the
 * player and the chests. Each test builds its scene with the helpers at the end and then calls
 * Press, which sets the key for exactly one Player.Update. The constructor first resets what
 * survives between tests: the patches under the plug-in's id, the static container list and the
 * config file. As a result, each test starts as a first launch.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using SortEverythingIntoChests;
using UnityEngine;
using Xunit;

/// <summary>
/// Each test loads the plug-in, spawns the player and containers and holds keys down as the host
/// does. Harmony's patches and the plug-in's state are process-wide, so the tests run one by one.
/// </summary>
public class PluginTests
{
    /// <summary>
    /// The plug-in's GUID, which names both its Harmony patches and its config file.
    /// </summary>
    private const string Id = "com.rennevex.valheim.sorteverythingintochests";
    /// <summary>
    /// The same path that BaseUnityPlugin builds from the GUID.
    /// </summary>
    private static readonly string ConfigPath = Path.Combine(AppContext.BaseDirectory, "BepInEx", "config", Id + ".cfg");

    public PluginTests()
    {
        // Without this, a second load would stack its patches on those left by the previous test.
        new Harmony(Id).UnpatchAll(Id);
        // Chests from earlier tests would otherwise stay tracked and become sort targets.
        ContainerLifecycle._containers.Clear();
        Directory.CreateDirectory(Path.GetDirectoryName(ConfigPath));
        // Deleting the file makes the next load write the defaults afresh.
        File.Delete(ConfigPath);
    }

    [Fact]
    public void Load_FirstStartWritesDefaults()
    {
        new GameObject("BepInEx").AddComponent<ValheimMod>();

        string file = File.ReadAllText(ConfigPath);
        Assert.Contains("[Rennevexs Sort Everything Into Chests]", file);
        Assert.Contains("Container Range = 100", file);
        Assert.Contains("Excluded Slots = 8", file);
        Assert.Contains("Keybinding = G", file);
    }

    [Fact]
    public void Load_EditedSettingsAreReadAndUsed()
    {
        new GameObject("BepInEx").AddComponent<ValheimMod>();
        // Container Range becomes 10 and Keybinding H; the unpatch and second load make a new
        // ConfigFile read the edited values.
        File.WriteAllText(ConfigPath, File.ReadAllText(ConfigPath).Replace("= 100", "= 10").Replace("= G", "= H"));
        new Harmony(Id).UnpatchAll(Id);
        new GameObject("BepInEx").AddComponent<ValheimMod>();
        Player player = SpawnPlayer(Item("Wood", 5), Item("Stone", 5));
        Container near = Chest(5, Item("Wood", 10));
        Container far = Chest(50, Item("Stone", 10));

        // With a range of 10, the chest at 5 takes the Wood (10 + 5 = 15), while the Stone chest
        // at 50 is out of reach, so the Stone stays at (1, 2).
        Press(player, KeyCode.H);

        Assert.Equal(KeyCode.H, ValheimMod.configDepositKey);
        Assert.Equal(15, near.GetInventory().GetItem(0).m_stack);
        Assert.Equal(10, far.GetInventory().GetItem(0).m_stack);
        Assert.Equal("Stone", player.GetInventory().GetItemAt(1, 2).m_shared.m_name);
    }

    [Fact]
    public void Load_UnknownKeyStopsBeforePatches()
    {
        File.WriteAllText(ConfigPath, "[Rennevexs Sort Everything Into Chests]\nKeybinding = NoSuchKey\n");

        // Reflection wraps the exception thrown in Awake, hence ThrowsAny rather than Throws of
        // one type.
        Assert.ThrowsAny<Exception>(() => new GameObject("BepInEx").AddComponent<ValheimMod>());
        Container chest = Chest(5);

        // The plain hover text and the empty list show that no patch was applied.
        Assert.Equal("piece_chest_wood", chest.GetHoverText());
        Assert.Empty(ContainerLifecycle._containers);
    }

    [Fact]
    public void Tracking_OnlyPlayerPlacedChestsWithViewAndZdoOnce()
    {
        new GameObject("BepInEx").AddComponent<ValheimMod>();
        Container chest = Chest(5);
        // A second Awake on the same chest must not add it twice.
        typeof(Container).GetMethod("Awake", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(chest, null);
        // Each of these falls short of one condition: a creator of 0, no ZDO, a cart, and no
        // ZNetView or Piece at all.
        Spawn("piece_chest_wood", 5, 0, new ZDO());
        Spawn("piece_chest_wood", 5, 1, null);
        Spawn("piece_cart", 5, 1, new ZDO());
        new GameObject("piece_chest_wood").AddComponent<Container>();

        Assert.Equal(new[] { chest }, ContainerLifecycle._containers);
        // Destroying the chest takes it out of the list.
        chest.OnDestroyed();
        Assert.Empty(ContainerLifecycle._containers);
    }

    [Fact]
    public void HoverText_EndsWithConfiguredKey()
    {
        new GameObject("BepInEx").AddComponent<ValheimMod>();

        Assert.Equal("piece_cart\n[<color=yellow><b>G</b></color>] Sort All To Chests", Spawn("piece_cart", 5, 1, new ZDO()).GetHoverText());
    }

    [Fact]
    public void Key_OnlyTheConfiguredKeysFrameSorts()
    {
        new GameObject("BepInEx").AddComponent<ValheimMod>();
        Player player = SpawnPlayer(Item("Wood", 5));
        Container chest = Chest(5, Item("Wood", 10));

        // H is not the configured key, so the chest keeps its 10; G then moves the 5 across.
        Press(player, KeyCode.H);
        Assert.Equal(10, chest.GetInventory().GetItem(0).m_stack);
        Press(player, KeyCode.G);
        Assert.Equal(15, chest.GetInventory().GetItem(0).m_stack);
    }

    [Fact]
    public void Sort_FillsStacksThenEmptySlotOfTheFirstChestHoldingIt()
    {
        new GameObject("BepInEx").AddComponent<ValheimMod>();
        Player player = SpawnPlayer();
        // The 40 Wood fills the first chest's stack from 30 to 50, and the other 20 go to an empty
        // slot of that same chest, so the second chest keeps its 3 Wood.
        player.GetInventory().AddItem(Item("Wood", 40), 3, 2);
        Container first = Chest(5, Item("Wood", 30));
        Container second = Chest(5, Item("Wood", 3));

        Press(player, KeyCode.G);

        Assert.Empty(player.GetInventory().GetAllItems());
        Assert.Equal(new[] { 50, 20 }, first.GetInventory().GetAllItems().ConvertAll(item => item.m_stack));
        Assert.Equal(3, second.GetInventory().GetItem(0).m_stack);
    }

    [Fact]
    public void Sort_LeavesFirstRowExcludedSlotsEquippedUnheldAndFarItems()
    {
        new GameObject("BepInEx").AddComponent<ValheimMod>();
        Player player = SpawnPlayer(Item("Wood", 5), Item("Stone", 5));
        player.GetInventory().AddItem(Item("Wood", 5), 0, 0);
        player.GetInventory().AddItem(Item("Wood", 5), 7, 1);
        player.GetInventory().GetItemAt(0, 2).m_equipped = true;
        // 32 full stacks fill all 8 by 4 slots, leaving no room for any Stone.
        Chest(5, Enumerable.Range(0, 32).Select(_ => Item("Stone", 50)).ToArray());
        Chest(5, Item("Wood", 10));
        // At 200 this chest is past the default range of 100.
        Chest(200, Item("Stone", 10));

        Press(player, KeyCode.G);

        // All four stay: the Wood at (0, 0) and at (7, 1) is excluded, the one at (0, 2) is
        // equipped, and the Stone has no chest that can take it.
        Assert.Equal(4, player.GetInventory().GetAllItems().Count);
    }

    private static ItemDrop.ItemData Item(string name, int stack)
    {
        var item = new ItemDrop.ItemData { m_stack = stack };
        item.m_shared.m_name = name;
        // Every test item stacks to 50, so the stack sums above are exact.
        item.m_shared.m_maxStackSize = 50;
        return item;
    }

    /// <summary>
    /// The player, with the items in the slots from (0, 2) on when Excluded Slots is 8
    /// </summary>
    private static Player SpawnPlayer(params ItemDrop.ItemData[] items)
    {
        Player player = new GameObject("Player").AddComponent<Player>();
        for (int i = 0; i < items.Length; i++)
        {
            player.GetInventory().AddItem(items[i], i, 2);
        }
        return player;
    }

    private static Container Chest(float distance, params ItemDrop.ItemData[] items)
    {
        // A creator of 1 and a ZDO are what tracking requires, so these chests take part in the
        // sort.
        Container chest = Spawn("piece_chest_wood", distance, 1, new ZDO());
        for (int i = 0; i < items.Length; i++)
        {
            chest.GetInventory().AddItem(items[i], i, 0);
        }
        return chest;
    }

    private static Container Spawn(string name, float distance, long creator, ZDO zdo)
    {
        var gameObject = new GameObject(name);
        gameObject.transform.position = new Vector3(distance, 0, 0);
        // ZNetView and Piece must exist before the Container's Awake runs inside AddComponent.
        gameObject.AddComponent<ZNetView>().m_zdo = zdo;
        gameObject.AddComponent<Piece>().m_creator = creator;
        return gameObject.AddComponent<Container>();
    }

    private static void Press(Player player, KeyCode key)
    {
        Input.keyDownThisFrame = key;
        player.Update();
        // Clearing the key keeps it from leaking into the next Press or test.
        Input.keyDownThisFrame = null;
    }
}
