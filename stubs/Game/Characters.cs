// Stand-in for the game's characters: Humanoid with its equipment slots, the Player and its
// Inventory, and VisEquipment, which keeps what each slot renders. Written from what the plug-in
// patches and reads; it draws nothing.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

/// <summary>A character that wears and holds items.</summary>
public class Humanoid : MonoBehaviour
{
    protected ItemDrop.ItemData m_leftItem;
    protected ItemDrop.ItemData m_rightItem;
    /// <summary>Hand gear put on the back while the hands are hidden.</summary>
    protected ItemDrop.ItemData m_hiddenLeftItem;
    protected ItemDrop.ItemData m_hiddenRightItem;
    protected ItemDrop.ItemData m_chestItem;
    protected ItemDrop.ItemData m_legItem;
    protected ItemDrop.ItemData m_helmetItem;
    protected ItemDrop.ItemData m_shoulderItem;
    protected ItemDrop.ItemData m_utilityItem;
    protected ItemDrop.ItemData m_trinketItem;
    protected VisEquipment m_visEquipment;
    protected Inventory m_inventory = new Inventory();

    protected virtual void Awake()
    {
            m_visEquipment = GetComponent<VisEquipment>();
    }

    public Inventory GetInventory()
    {
            return m_inventory;
    }

    /// <summary>Puts the item in its slot, in place of what was there (in that hand or on that
    /// side of the back); false for an item that cannot be worn.</summary>
    public bool EquipItem(ItemDrop.ItemData item)
    {
            ItemDrop.ItemData.ItemType type = item.m_shared.m_itemType;
            if (type == ItemDrop.ItemData.ItemType.None || type == ItemDrop.ItemData.ItemType.Material) return false;
            ref ItemDrop.ItemData slot = ref Slot(type, false);
            if (slot != null) slot.m_equipped = false;
            slot = item;
            ref ItemDrop.ItemData back = ref Slot(type, true);
            if (!ReferenceEquals(back, slot) && back != null) { back.m_equipped = false; back = null; }
            item.m_equipped = true;
            SetupVisEquipment(m_visEquipment, false);
            return true;
    }

    public void UnequipItem(ItemDrop.ItemData item)
    {
            if (item == null || !item.m_equipped) return;
            ref ItemDrop.ItemData slot = ref Slot(item.m_shared.m_itemType, false);
            if (ReferenceEquals(slot, item)) slot = null;
            ref ItemDrop.ItemData back = ref Slot(item.m_shared.m_itemType, true);
            if (ReferenceEquals(back, item)) back = null;
            item.m_equipped = false;
            SetupVisEquipment(m_visEquipment, false);
    }

    /// <summary>Puts the hand gear on the back; it stays equipped.</summary>
    public void HideHandItems()
    {
            if (m_leftItem == null && m_rightItem == null) return;
            m_hiddenLeftItem = m_leftItem;
            m_hiddenRightItem = m_rightItem;
            m_leftItem = null;
            m_rightItem = null;
            SetupVisEquipment(m_visEquipment, false);
    }

    /// <summary>The slot an item of the type goes to; for hand gear, the hand or that side of the
    /// back. Armor has no back slot, so its own slot is given.</summary>
    private ref ItemDrop.ItemData Slot(ItemDrop.ItemData.ItemType type, bool back)
    {
            switch (type)
            {
                    case ItemDrop.ItemData.ItemType.Helmet: return ref m_helmetItem;
                    case ItemDrop.ItemData.ItemType.Chest: return ref m_chestItem;
                    case ItemDrop.ItemData.ItemType.Legs: return ref m_legItem;
                    case ItemDrop.ItemData.ItemType.Shoulder: return ref m_shoulderItem;
                    case ItemDrop.ItemData.ItemType.Utility: return ref m_utilityItem;
                    case ItemDrop.ItemData.ItemType.Trinket: return ref m_trinketItem;
                    case ItemDrop.ItemData.ItemType.Shield:
                    case ItemDrop.ItemData.ItemType.Bow:
                    case ItemDrop.ItemData.ItemType.Torch:
                    case ItemDrop.ItemData.ItemType.TwoHandedWeaponLeft:
                            if (back) return ref m_hiddenLeftItem;
                            return ref m_leftItem;
                    default:
                            if (back) return ref m_hiddenRightItem;
                            return ref m_rightItem;
            }
    }

    /// <summary>Hands every slot to VisEquipment: hash and style for the left hand, the left back
    /// and the cape, the hash alone for the others, the prefab name for the trinket; 0 or "" for
    /// an empty slot.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void SetupVisEquipment(VisEquipment visEq, bool isRagdoll)
    {
            visEq.SetLeftItem(Hash(m_leftItem), Style(m_leftItem));
            visEq.SetRightItem(Hash(m_rightItem));
            visEq.SetLeftBackItem(Hash(m_hiddenLeftItem), Style(m_hiddenLeftItem));
            visEq.SetRightBackItem(Hash(m_hiddenRightItem));
            visEq.SetChestItem(Hash(m_chestItem));
            visEq.SetLegItem(Hash(m_legItem));
            visEq.SetHelmetItem(Hash(m_helmetItem));
            visEq.SetShoulderItem(Hash(m_shoulderItem), Style(m_shoulderItem));
            visEq.SetUtilityItem(Hash(m_utilityItem));
            visEq.SetTrinketItem(m_trinketItem != null ? m_trinketItem.m_dropPrefab.name : "");
    }

    private static int Hash(ItemDrop.ItemData item)
    {
            return item != null ? item.m_dropPrefab.name.GetStableHashCode() : 0;
    }

    private static int Style(ItemDrop.ItemData item)
    {
            return item != null ? item.m_variant : 0;
    }
}

/// <summary>A player; m_localPlayer is the one this machine plays.</summary>
public class Player : Humanoid
{
    public static Player m_localPlayer;

    private readonly HashSet<string> m_knownMaterial = new HashSet<string>();

    /// <summary>True for an item name the player has picked up at least once.</summary>
    public bool IsKnownMaterial(string name)
    {
            return m_knownMaterial.Contains(name);
    }

    /// <summary>Puts a new item of the prefab, in the given style, into the inventory.</summary>
    public ItemDrop.ItemData Pickup(GameObject prefab, int variant)
    {
            ItemDrop.ItemData item = new ItemDrop.ItemData();
            item.m_shared = prefab.GetComponent<ItemDrop>().m_itemData.m_shared;
            item.m_dropPrefab = prefab;
            item.m_variant = variant;
            m_inventory.AddItem(item);
            m_knownMaterial.Add(item.m_shared.m_name);
            return item;
    }
}

/// <summary>The items a character carries.</summary>
public class Inventory
{
    private readonly List<ItemDrop.ItemData> m_inventory = new List<ItemDrop.ItemData>();

    public void AddItem(ItemDrop.ItemData item)
    {
            m_inventory.Add(item);
    }

    public List<ItemDrop.ItemData> GetAllItems()
    {
            return m_inventory;
    }

    public List<ItemDrop.ItemData> GetEquippedItems()
    {
            return m_inventory.FindAll(item => item.m_equipped);
    }

    public bool ContainsItem(ItemDrop.ItemData item)
    {
            return m_inventory.Contains(item);
    }
}

/// <summary>What a character's slots render: a prefab hash (0 for nothing) and, where the slot
/// has them, a style; the trinket by prefab name.</summary>
public class VisEquipment : MonoBehaviour
{
    public int m_leftItem;
    public int m_leftItemVariant;
    public int m_rightItem;
    public int m_leftBackItem;
    public int m_leftBackItemVariant;
    public int m_rightBackItem;
    public int m_chestItem;
    public int m_legItem;
    public int m_helmetItem;
    public int m_shoulderItem;
    public int m_shoulderItemVariant;
    public int m_utilityItem;
    public string m_trinketItem = "";

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetLeftItem(int hash, int variant) { m_leftItem = hash; m_leftItemVariant = variant; }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetRightItem(int hash) { m_rightItem = hash; }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetLeftBackItem(int hash, int variant) { m_leftBackItem = hash; m_leftBackItemVariant = variant; }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetRightBackItem(int hash) { m_rightBackItem = hash; }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetChestItem(int hash) { m_chestItem = hash; }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetLegItem(int hash) { m_legItem = hash; }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetHelmetItem(int hash) { m_helmetItem = hash; }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetShoulderItem(int hash, int variant) { m_shoulderItem = hash; m_shoulderItemVariant = variant; }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetUtilityItem(int hash) { m_utilityItem = hash; }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetTrinketItem(string name) { m_trinketItem = name; }
}
