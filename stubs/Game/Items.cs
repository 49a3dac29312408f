// Stand-in for the game's items: ItemDrop with its ItemData and SharedData, the item database
// (ObjectDB, a small built-in list), the translations (Localization) and the stable string hash.
// Written from what the plug-in calls; the item names are made up for the stand-in.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using UnityEngine;

/// <summary>The component on an item's prefab that holds its data.</summary>
public class ItemDrop : MonoBehaviour
{
    public ItemData m_itemData = new ItemData();

    /// <summary>One item: its own data, and the data all items of its prefab share.</summary>
    public class ItemData
    {
        public enum ItemType
        {
                None,
                Material,
                OneHandedWeapon,
                Bow,
                Shield,
                Helmet,
                Chest,
                Legs,
                TwoHandedWeapon,
                Torch,
                Shoulder,
                Utility,
                Tool,
                TwoHandedWeaponLeft,
                Trinket
        }

        /// <summary>How the character holds an item, its grip.</summary>
        public enum AnimationState
        {
                Unarmed,
                OneHanded,
                Knives,
                Torch,
                FishingRod
        }

        public class SharedData
        {
            public string m_name = "";
            public ItemType m_itemType;
            public AnimationState m_animationState;
            /// <summary>One icon for each style.</summary>
            public Sprite[] m_icons = new Sprite[0];
            /// <summary>The number of styles.</summary>
            public int m_variants;
        }

        public SharedData m_shared = new SharedData();
        public GameObject m_dropPrefab;
        public Dictionary<string, string> m_customData = new Dictionary<string, string>();
        public bool m_equipped;
        /// <summary>The item's style.</summary>
        public int m_variant;

        /// <summary>The icon of the item's style.</summary>
        public Sprite GetIcon()
        {
                return m_shared.m_icons[Math.Clamp(m_variant, 0, m_shared.m_icons.Length - 1)];
        }

        /// <summary>The text the game shows when the pointer rests on the item.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetTooltip(ItemData item, int qualityLevel, bool crafting)
        {
                return Localization.instance.Localize(item.m_shared.m_name) + "\n" + item.m_shared.m_itemType + ", quality " + qualityLevel;
        }
    }
}

/// <summary>The game's item database: every item prefab.</summary>
public class ObjectDB : MonoBehaviour
{
    public static ObjectDB instance;

    public List<GameObject> m_items = new List<GameObject>();

    protected void Awake()
    {
            instance = this;
            Add("HelmetA", "$item_helmeta", ItemDrop.ItemData.ItemType.Helmet);
            Add("HelmetB", "$item_helmetb", ItemDrop.ItemData.ItemType.Helmet);
            Add("HelmetOdd", "$item_helmetodd", ItemDrop.ItemData.ItemType.Helmet); // no translation
            Add("ChestA", "$item_chesta", ItemDrop.ItemData.ItemType.Chest);
            Add("ChestB", "$item_chestb", ItemDrop.ItemData.ItemType.Chest);
            Add("LegsA", "$item_legsa", ItemDrop.ItemData.ItemType.Legs);
            Add("CapeA", "$item_capea", ItemDrop.ItemData.ItemType.Shoulder, ItemDrop.ItemData.AnimationState.Unarmed, 3);
            Add("BeltA", "$item_belta", ItemDrop.ItemData.ItemType.Utility);
            Add("TrinketA", "$item_trinketa", ItemDrop.ItemData.ItemType.Trinket);
            Add("TrinketB", "$item_trinketb", ItemDrop.ItemData.ItemType.Trinket);
            Add("SwordA", "$item_sworda", ItemDrop.ItemData.ItemType.OneHandedWeapon, ItemDrop.ItemData.AnimationState.OneHanded);
            Add("SwordB", "$item_swordb", ItemDrop.ItemData.ItemType.OneHandedWeapon, ItemDrop.ItemData.AnimationState.OneHanded);
            Add("KnifeA", "$item_knifea", ItemDrop.ItemData.ItemType.OneHandedWeapon, ItemDrop.ItemData.AnimationState.Knives);
            Add("ShieldA", "$item_shielda", ItemDrop.ItemData.ItemType.Shield, ItemDrop.ItemData.AnimationState.OneHanded, 2);
            Add("TorchA", "$item_torcha", ItemDrop.ItemData.ItemType.Torch, ItemDrop.ItemData.AnimationState.Torch);
            Add("FishingRod", "$item_fishingrod", ItemDrop.ItemData.ItemType.Tool, ItemDrop.ItemData.AnimationState.FishingRod);
            Add("Wood", "$item_wood", ItemDrop.ItemData.ItemType.Material);
    }

    /// <summary>Adds an item prefab; with styles above one it has an icon for each style.</summary>
    public GameObject Add(string prefab, string name, ItemDrop.ItemData.ItemType type,
                          ItemDrop.ItemData.AnimationState grip = ItemDrop.ItemData.AnimationState.Unarmed, int styles = 1)
    {
            GameObject obj = new GameObject(prefab, typeof(ItemDrop));
            ItemDrop.ItemData.SharedData shared = obj.GetComponent<ItemDrop>().m_itemData.m_shared;
            shared.m_name = name;
            shared.m_itemType = type;
            shared.m_animationState = grip;
            shared.m_variants = styles;
            shared.m_icons = new Sprite[styles];
            for (int i = 0; i < styles; i++) shared.m_icons[i] = new Sprite { name = styles > 1 ? prefab + "_" + i : prefab };
            m_items.Add(obj);
            return obj;
    }

    public GameObject GetItemPrefab(string name)
    {
            foreach (GameObject item in m_items) if (item.name == name) return item;
            return null;
    }
}

/// <summary>The game's translations.</summary>
public class Localization
{
    public static Localization instance { get; } = new Localization();

    private readonly Dictionary<string, string> m_translations = new Dictionary<string, string>
    {
            { "item_helmeta", "Leather cap" }, { "item_helmetb", "Bronze helmet" },
            { "item_chesta", "Leather tunic" }, { "item_chestb", "Bronze plate" },
            { "item_legsa", "Leather trousers" }, { "item_capea", "Deer cape" },
            { "item_belta", "Strength belt" }, { "item_trinketa", "Amber charm" }, { "item_trinketb", "Bone charm" },
            { "item_sworda", "Iron sword" }, { "item_swordb", "Bronze sword" }, { "item_knifea", "Flint knife" },
            { "item_shielda", "Wood shield" }, { "item_torcha", "Torch" }, { "item_fishingrod", "Fishing rod" },
            { "item_wood", "Wood" }
    };

    /// <summary>Each "$token" becomes its translation; a token without one becomes "[token]".</summary>
    public string Localize(string text)
    {
            return Regex.Replace(text, @"\$(\w+)", m =>
            {
                    string translated;
                    return m_translations.TryGetValue(m.Groups[1].Value, out translated) ? translated : "[" + m.Groups[1].Value + "]";
            });
    }
}

public static class StringExtensionMethods
{
    /// <summary>A hash that is the same for a string in every run (32-bit FNV-1a).</summary>
    public static int GetStableHashCode(this string str)
    {
            unchecked
            {
                    uint hash = 2166136261;
                    foreach (char c in str)
                    {
                            hash ^= c;
                            hash *= 16777619;
                    }
                    return (int)hash;
            }
    }
}
