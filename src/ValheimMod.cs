using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using HarmonyLib;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace SortEverythingIntoChests
{
    [HarmonyPatch(typeof(Container))]
    partial class ContainerLifecycle
    {
        /// <summary>
        /// Shared by all patches and read by doIt. Only the Awake and OnDestroyed patches add or
        /// remove entries.
        /// </summary>
        public static readonly List<Container> _containers = new List<Container>();

        /// <summary>
        /// Keep track of player standard containers
        /// </summary>
        [HarmonyPatch(typeof(Container), "Awake")]
        [HarmonyPostfix]
        static void Awake(Container __instance, ZNetView ___m_nview)
        {
            // Containers without a network view, a ZDO or a valid owning piece are never tracked.
            if (___m_nview == null || ___m_nview.GetZDO() == null || ___m_nview.GetZDO().m_uid == null ||
                !TryGetValidOwningPiece(___m_nview, out _)) return;

            // Only objects whose name starts with piece_chest are sorted into. Other containers
            // are only logged.
            if (__instance.ToString().StartsWith("piece_chest"))
            {
                // Awake can run more than once for the same container, so the Contains check keeps
                // the list free of duplicates.
                if (!_containers.Contains(__instance))
                {
                    Debug.Log($"Adding container on awake: {__instance}, {___m_nview}");
                    _containers.Add(__instance);
                }
            }
            else
            {
                Debug.Log($"Skipping container on awake: {__instance}, {___m_nview}");
            }
        }

        /// <summary>
        /// Keep track of player standard containers
        /// </summary>
        [HarmonyPatch(typeof(Container), "OnDestroyed")]
        [HarmonyPostfix]
        static void OnDestroyed(Container __instance)
        {
            Debug.Log($"Removing container on destroy: {__instance}");
            // Keeps the list from holding chests that no longer exist. Null entries are still
            // skipped in doIt.
            _containers.Remove(__instance);
        }

        /// <summary>
        /// Add the hovertext "Sort All To Chests"
        /// </summary>
        [HarmonyPostfix]
        [HarmonyPatch(typeof(Container), "GetHoverText")]
        public static string ContainerGetHoverText_Patch(string __result)
        {
            // Shows the configured key name, as typed in the config, under every container's hover
            // text.
            return __result + "\n[<color=yellow><b>" + ValheimMod.keyDepositString.Value + "</b></color>] Sort All To Chests";
        }
    }

    [BepInPlugin("com.rennevex.valheim.sorteverythingintochests", "Rennevex's Sort Everything Into Chests", "1.0.1")]
    [BepInProcess("valheim.exe")]
    public class ValheimMod : BaseUnityPlugin
    {
        public static KeyCode configDepositKey;
        public static BepInEx.Configuration.ConfigEntry<int> containerLookupRange { get; private set; }
        public static BepInEx.Configuration.ConfigEntry<int> excludedSlots { get; private set; }
        public static BepInEx.Configuration.ConfigEntry<string> keyDepositString { get; private set; }

        private readonly Harmony harmony = new Harmony("com.rennevex.valheim.sorteverythingintochests");

        void Awake()
        {
            // Configuration options
            containerLookupRange = Config.Bind<int>(
                "Rennevexs Sort Everything Into Chests",
                "Container Range",
                100,
                "The maximum range to send items");
            excludedSlots = Config.Bind<int>(
                "Rennevexs Sort Everything Into Chests",
                "Excluded Slots",
                8,
                "The number of slots in the player's inventory that shall not be touched (from the top left corner)");
            keyDepositString = Config.Bind<string>(
                "Rennevexs Sort Everything Into Chests",
                "Keybinding",
                "G",
                "The key to press to sort everything into chests");
            // Enum.Parse throws here if the configured key name is not a KeyCode member, so plugin
            // Awake stops before the patches are applied.
            configDepositKey = (KeyCode)Enum.Parse(typeof(KeyCode), keyDepositString.Value);

            harmony.PatchAll();
        }


        /// <summary>
        /// Iterate the player inventory and try to find each item in a chest,
        /// then send it.
        /// </summary>
        public static void doIt()
        {
            // Get player
            Inventory playerInventory = Player.m_localPlayer.GetInventory();

            // Loop on each player inventory item
            int startPosition = playerInventory.GetWidth() + excludedSlots.Value;
            int inventorySlots = (playerInventory.GetWidth() * playerInventory.GetHeight());
            for (int i = startPosition; i < inventorySlots; i++)
            {
                Vector2Int gridVec = ConvertToGrid(i);
                ItemDrop.ItemData playerItem = playerInventory.GetItemAt(gridVec.x, gridVec.y);

                // Skip empty and equipped slots
                if (playerItem == null || playerItem.m_equipped)
                {
                    continue;
                }

                int thisStackSize = playerItem.m_stack;

                // Look at all connected containers/chests
                foreach (var connectedContainer in ContainerLifecycle._containers)
                {
                    bool found = false;
                    int maxSize = 0;
                    if (connectedContainer == null) continue;
                    // Break for each item ONLY if the item has been fully
                    // dispatched to other chests already and the player
                    // inventory item is now empty, skip this slot
                    if (thisStackSize <= 0) break;

                    var chestDistance = Vector3.Distance(connectedContainer.transform.position, Player.m_localPlayer.transform.position);
                    // The range is compared in world units against the player's position at the
                    // time of the key press.
                    if (chestDistance > containerLookupRange.Value)
                    {
                        Debug.Log($"Skipping container with range={chestDistance}");
                        continue;
                    }
                    Debug.Log($"Trying container with range={chestDistance}");

                    // Get the inventory within
                    Inventory boxInventory = connectedContainer.GetInventory();
                    List<ItemDrop.ItemData> containerItems = boxInventory.GetAllItems();
                    // Names only, used to check quickly whether the chest holds this kind of item
                    // before going through its stacks.
                    List<String> containerItemNames = boxInventory.GetAllItems().Select(c => c.m_shared.m_name).ToList();

                    // If this chest has this item, move or stack
                    if (containerItemNames.Contains(playerItem.m_shared.m_name))
                    {
                        found = true;
                        // Iterate every box item looking for the same item
                        foreach (var containerItem in containerItems)
                        {
                            if (playerItem.m_shared.m_name == containerItem.m_shared.m_name)
                            {
                                // This much space left in the target slot
                                var capacityThisItem = containerItem.m_shared.m_maxStackSize - containerItem.m_stack;
                                maxSize = containerItem.m_shared.m_maxStackSize;

                                // Move or stack this item
                                if (capacityThisItem > 0)
                                {
                                    if (thisStackSize <= capacityThisItem)
                                    {
                                        // Move item into this stack
                                        Vector2i boxInventoryLocation = GetItemLocationInBox(boxInventory, containerItem);
                                        boxInventory.MoveItemToThis(playerInventory, playerItem, thisStackSize, boxInventoryLocation.x, boxInventoryLocation.y);
                                        // This stack is now fully placed, so the zero check ends
                                        // the container loop for this item.
                                        thisStackSize = 0;
                                        // Inventory changed, refresh
                                        Traverse.Create(boxInventory).Method("Changed").GetValue();
                                        break;
                                    }

                                    // Move some stacks, but more remains
                                    Vector2i boxInventoryPartialLocation = GetItemLocationInBox(boxInventory, containerItem);
                                    // Only the free space of this stack is moved. The rest of the
                                    // player's stack goes to later matching stacks or to empty
                                    // slots.
                                    boxInventory.MoveItemToThis(playerInventory, playerItem, capacityThisItem, boxInventoryPartialLocation.x, boxInventoryPartialLocation.y);
                                    thisStackSize -= capacityThisItem;
                                    Traverse.Create(boxInventory).Method("Changed").GetValue();
                                }
                            }
                        }
                    }

                    // Else if there are empty slots, move the whole item
                    if (found && maxSize > 0)
                    {
                        while (thisStackSize > 0)
                        {
                            if (!boxInventory.HaveEmptySlot())
                            {
                                break;
                            }
                            boxInventory.MoveItemToThis(playerInventory, playerItem);
                            // Each move into an empty slot is counted as one full stack of
                            // maxSize. The loop ends once the count reaches zero or below, or when
                            // the chest has no empty slot left.
                            thisStackSize -= maxSize;
                            Traverse.Create(boxInventory).Method("Changed").GetValue();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Given a box inventory and an item, find its location within.
        /// On a stacked item we need to generate the exact location
        /// as the m_gridPos on the copies are all 0,0
        /// 
        /// GetAllItems() ALSO gives you copies, so we can't use GetItemIndex().
        /// Since this is a static/hard list, we *can* use IndexOf to locate
        /// where the item we like really lives.
        /// 
        /// Yields a good x,y to insert an item where we want
        /// </summary>
        private static Vector2i GetItemLocationInBox(Inventory boxInventory, ItemDrop.ItemData item)
        {
            // IndexOf finds the entry in the list returned by GetAllItems. That index is then used
            // with GetItem to read its grid position.
            int index = boxInventory.GetAllItems().IndexOf(item);
            return new Vector2i(boxInventory.GetItem(index).m_gridPos.x, boxInventory.GetItem(index).m_gridPos.y);
        }

        /// <summary>
        /// Return an x,y for a given inventory index
        /// </summary>
        private static Vector2Int ConvertToGrid(int index)
        {
            Vector2Int vec = new Vector2Int(0, 0);

            float y = 1.0f;
            float x = 0.0f;

            if (index != 0)
            {
                // Row comes from dividing by 8, so rows are taken as 8 slots wide whatever the
                // inventory width is. Index 0 is the only case that leaves y at 1.
                y = (float)Math.Floor(index / 8f);
            }

            // Calculate x,y index
            float ysimple = (float)Math.Floor(index / 8f);
            // The fractional part times 8 gives the column. For index 13, ysimple is 1 and x is
            // (1.625 - 1) * 8 = 5, so the slot is (5, 1).
            x = (index / 8f - ysimple) * 8;

            vec.y = (int)y;
            vec.x = (int)x;

            return vec;
        }

        /// <summary>
        /// Adds a keybind onto the player update so we can just sort whenever
        /// you want
        /// </summary>
        [HarmonyPatch(typeof(Player), "Update")]
        static class Player_Update_Patch
        {
            static bool Prefix(Player __instance)
            {
                try
                {
                    if (Input.GetKeyDown(configDepositKey))
                    {
                        doIt();
                        // Returning false skips the game's own Player.Update for the frame in
                        // which the key was pressed.
                        return false;
                    }
                }
                catch
                {
                }

                return true;
            }
        }
    }
}
