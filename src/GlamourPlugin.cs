/*
 * Plugin entry point and the rendering side of looks. Awake binds the settings and applies every
 * Harmony patch in the assembly, and Update drives the window each frame. A look is a string
 * stored under DataKey in the item's custom data. When the game rebuilds a humanoid's visual
 * equipment, the SetupVisEquipment prefix records the local player's equipped items in _dressing.
 * Each VisEquipment setter prefix then replaces the hash, variant or prefab name it receives with
 * that of the stored look, through Resolve and Swap, and the finalizer restores the earlier
 * _dressing. Refresh reruns that rebuild after a look changes, and the tooltip patch appends the
 * look's name.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Glamour
{
    // Costume over armor. The item underneath keeps its damage, armor and
    // upgrade level - only the model worn is swapped.
    //
    // An item can take a look of the same kind: an armor piece of the same
    // slot, a weapon, shield, torch or tool of the same grip. Hidden exists
    // for helmets, capes, utility items and trinkets; other items show their
    // own look or another one.
    //
    // Looks sit in the item's m_customData, so they are saved with the item.
    // Icons and the window are built in code, nothing is imported.
    [BepInPlugin(Guid, Name, Version)]
    public partial class GlamourPlugin : BaseUnityPlugin
    {
        public const string Guid = "velvalor.glamour";
        public const string Name = "Glamour";
        public const string Version = "0.1.1";

        /// <summary>
        /// Stored looks are saved with the item, so they survive while Enabled is off; Enabled only
        /// stops them from being applied.
        /// </summary>
        private const string DataKey = Guid;   // the look, in m_customData
        private const string HiddenValue = "-"; // the prefab name can never be this

        /// <summary>
        /// Lets the static patches and config handlers reach instance members such as Fail and the
        /// window rebuilds.
        /// </summary>
        private static GlamourPlugin _instance;
        private static ConfigEntry<bool> _enabled;
        private static ConfigEntry<bool> _weapons;
        private static ConfigEntry<bool> _tooltip;

        private Harmony _harmony;

        /// <summary>
        /// Error keys already logged; Fail writes each distinct place, type and message only once,
        /// so an error repeating every frame does not flood the log.
        /// </summary>
        private readonly HashSet<string> _loggedErrors = new HashSet<string>();

        private void Awake()
        {
                _instance = this;
                _enabled = Config.Bind("01 General", "Enabled", true, "Off: every item shows its own look again (the looks stay saved in the items).");
                _weapons = Config.Bind("01 General", "Weapons", true, "Weapons, shields, torches and tools can take a look too (of the same kind and grip only).");
                _tooltip = Config.Bind("01 General", "Tooltip", true, "The item tooltip says which look the item wears.");
                // Enabled and Weapons change what Resolve returns, so a change re-dresses the
                // player at once; Tooltip is read each time a tooltip is built and needs no
                // handler.
                _enabled.SettingChanged += (a, b) => Refresh();
                _weapons.SettingChanged += (a, b) => Refresh();
                // The window's settings are bound here as well, before any patch or frame can read
                // them.
                BindUiConfig();
                _harmony = new Harmony(Guid);
                // Applies every HarmonyPatch class in this assembly: the dressing, setter and
                // tooltip patches below.
                _harmony.PatchAll(typeof(GlamourPlugin).Assembly);
                Logger.LogInfo(Name + " " + Version + " loaded.");
        }

        private void OnDestroy()
        {
                // Removes the patches applied under this Harmony id, then the window.
                if (_harmony != null) _harmony.UnpatchSelf();
                DestroyUi();
        }

        private void Update()
        {
                // UI errors are caught and logged once per kind, so a failing frame does not throw
                // out of Update.
                try
                {
                        UpdateUi();
                }
                catch (Exception e)
                {
                        Fail("Update", e);
                }
        }

        // --- equipment being dressed ----------------------------------------
        // SetupVisEquipment sets one visual per slot; each Set*Item call is
        // swapped on the way through, so the item under the look keeps its
        // effects.

        private static readonly FieldInfo _visEquipmentField = AccessTools.Field(typeof(Humanoid), "m_visEquipment");
        /// <summary>
        /// Private members are looked up once by name through AccessTools; Refresh returns early if
        /// either one is not found.
        /// </summary>
        private static readonly MethodInfo _setupVisEquipment = AccessTools.Method(typeof(Humanoid), "SetupVisEquipment");

        /// <summary>
        /// A snapshot of the equipped item for each visual setter; LeftBack and RightBack hold the
        /// hidden left and right items that feed SetLeftBackItem and SetRightBackItem.
        /// </summary>
        private sealed class Outfit
        {
            public ItemDrop.ItemData Left;
            public ItemDrop.ItemData Right;
            public ItemDrop.ItemData LeftBack;
            public ItemDrop.ItemData RightBack;
            public ItemDrop.ItemData Chest;
            public ItemDrop.ItemData Legs;
            public ItemDrop.ItemData Helmet;
            public ItemDrop.ItemData Shoulder;
            public ItemDrop.ItemData Utility;
            public ItemDrop.ItemData Trinket;
        }

        // The local player's equipped items while SetupVisEquipment runs for
        // them; null while it runs for anything else (other players, NPCs)
        private static Outfit _dressing;

        [HarmonyPatch(typeof(Humanoid), "SetupVisEquipment")]
        private static class Humanoid_SetupVisEquipment_Patch
        {
                /// <summary>
                /// Harmony fills the three-underscore parameters from the private fields of the
                /// same names; __state hands the previous _dressing to the finalizer.
                /// </summary>
                private static void Prefix(Humanoid __instance, out Outfit __state,
                                           ItemDrop.ItemData ___m_leftItem, ItemDrop.ItemData ___m_rightItem,
                                           ItemDrop.ItemData ___m_hiddenLeftItem, ItemDrop.ItemData ___m_hiddenRightItem,
                                           ItemDrop.ItemData ___m_chestItem, ItemDrop.ItemData ___m_legItem,
                                           ItemDrop.ItemData ___m_helmetItem, ItemDrop.ItemData ___m_shoulderItem,
                                           ItemDrop.ItemData ___m_utilityItem, ItemDrop.ItemData ___m_trinketItem)
                {
                        // The old value is saved first, so a nested or failed run leaves _dressing
                        // as it was.
                        __state = _dressing;
                        Player player = __instance as Player;
                        // When Glamour is off, the humanoid is not a player, or it is another
                        // player, _dressing becomes null and every setter prefix passes its
                        // arguments through. Before a local player exists, any player is dressed.
                        if (!_enabled.Value || player == null || (Player.m_localPlayer != null && !ReferenceEquals(player, Player.m_localPlayer)))
                        {
                                _dressing = null;
                                return;
                        }
                        _dressing = new Outfit
                        {
                                Left = ___m_leftItem, Right = ___m_rightItem,
                                LeftBack = ___m_hiddenLeftItem, RightBack = ___m_hiddenRightItem,
                                Chest = ___m_chestItem, Legs = ___m_legItem, Helmet = ___m_helmetItem,
                                Shoulder = ___m_shoulderItem, Utility = ___m_utilityItem, Trinket = ___m_trinketItem
                        };
                }

                /// <summary>
                /// A Harmony finalizer runs whether or not the method threw, so _dressing never
                /// stays set past the call; returning the exception rethrows it unchanged.
                /// </summary>
                private static Exception Finalizer(Exception __exception, Outfit __state)
                {
                        _dressing = __state;
                        return __exception;
                }
        }

        [HarmonyPatch(typeof(VisEquipment), "SetLeftItem")]
        private static class VisEquipment_SetLeftItem_Patch
        {
                /// <summary>
                /// __0 and __1 are the setter's first two arguments by position, the item hash and
                /// variant; Swap rewrites them only when the item resolves to a look.
                /// </summary>
                private static void Prefix(ref int __0, ref int __1)
                {
                        if (_dressing != null) Swap(_dressing.Left, ref __0, ref __1);
                }
        }

        [HarmonyPatch(typeof(VisEquipment), "SetRightItem")]
        private static class VisEquipment_SetRightItem_Patch
        {
                /// <summary>
                /// Setters without a variant argument get only the hash rewritten.
                /// </summary>
                private static void Prefix(ref int __0)
                {
                        if (_dressing != null) Swap(_dressing.Right, ref __0);
                }
        }

        [HarmonyPatch(typeof(VisEquipment), "SetLeftBackItem")]
        private static class VisEquipment_SetLeftBackItem_Patch
        {
                private static void Prefix(ref int __0, ref int __1)
                {
                        if (_dressing != null) Swap(_dressing.LeftBack, ref __0, ref __1);
                }
        }

        [HarmonyPatch(typeof(VisEquipment), "SetRightBackItem")]
        private static class VisEquipment_SetRightBackItem_Patch
        {
                private static void Prefix(ref int __0)
                {
                        if (_dressing != null) Swap(_dressing.RightBack, ref __0);
                }
        }

        [HarmonyPatch(typeof(VisEquipment), "SetChestItem")]
        private static class VisEquipment_SetChestItem_Patch
        {
                private static void Prefix(ref int __0)
                {
                        if (_dressing != null) Swap(_dressing.Chest, ref __0);
                }
        }

        [HarmonyPatch(typeof(VisEquipment), "SetLegItem")]
        private static class VisEquipment_SetLegItem_Patch
        {
                private static void Prefix(ref int __0)
                {
                        if (_dressing != null) Swap(_dressing.Legs, ref __0);
                }
        }

        [HarmonyPatch(typeof(VisEquipment), "SetHelmetItem")]
        private static class VisEquipment_SetHelmetItem_Patch
        {
                private static void Prefix(ref int __0)
                {
                        if (_dressing != null) Swap(_dressing.Helmet, ref __0);
                }
        }

        [HarmonyPatch(typeof(VisEquipment), "SetShoulderItem")]
        private static class VisEquipment_SetShoulderItem_Patch
        {
                private static void Prefix(ref int __0, ref int __1)
                {
                        if (_dressing != null) Swap(_dressing.Shoulder, ref __0, ref __1);
                }
        }

        [HarmonyPatch(typeof(VisEquipment), "SetUtilityItem")]
        private static class VisEquipment_SetUtilityItem_Patch
        {
                private static void Prefix(ref int __0)
                {
                        if (_dressing != null) Swap(_dressing.Utility, ref __0);
                }
        }

        [HarmonyPatch(typeof(VisEquipment), "SetTrinketItem")]
        private static class VisEquipment_SetTrinketItem_Patch
        {
                /// <summary>
                /// The trinket setter takes a prefab name rather than a hash, so the resolved name
                /// is passed directly; Hidden resolves to the empty string.
                /// </summary>
                private static void Prefix(ref string __0)
                {
                        if (_dressing == null || _dressing.Trinket == null) return;
                        string prefab; int variant;
                        if (Resolve(_dressing.Trinket, out prefab, out variant)) __0 = prefab;
                }
        }
        // --- tooltip ---------------------------------------------------------

        [HarmonyPatch]
        private static class ItemData_GetTooltip_Patch
        {
                /// <summary>
                /// Finds the overload by shape: a public static GetTooltip that returns a string
                /// and takes an item first; it returns null when none matches.
                /// </summary>
                private static MethodBase TargetMethod()
                {
                        foreach (MethodInfo m in typeof(ItemDrop.ItemData).GetMethods(BindingFlags.Static | BindingFlags.Public))
                        {
                                if (m.Name != "GetTooltip" || m.ReturnType != typeof(string)) continue;
                                ParameterInfo[] ps = m.GetParameters();
                                if (ps.Length > 0 && ps[0].ParameterType == typeof(ItemDrop.ItemData)) return m;
                        }
                        return null;
                }

                /// <summary>
                /// item is bound by parameter name to the target's argument of that name.
                /// </summary>
                private static void Postfix(ItemDrop.ItemData item, ref string __result)
                {
                        if (!_tooltip.Value || item == null) return;
                        // LookName gives null when no look is stored, and the tooltip is then left
                        // unchanged; a look whose prefab is gone shows as the prefab name plus
                        // (missing).
                        string look = LookName(GetLook(item));
                        if (look == null) return;
                        // The stored look is still reported while Enabled is off, marked as such.
                        string off = _enabled.Value ? "" : " (Glamour is off)";
                        __result += "\n\n<color=#C9A0FF>Look: " + look + off + "</color>";
                }
        }

        // --- looks -----------------------------------------------------------

        /// <summary>Why the item cannot wear the given look, or null when it
        /// can: the same slot for armor, the same grip for hand gear, and no
        /// fishing rods.</summary>
        private static string WhyNot(ItemDrop.ItemData item, ItemDrop.ItemData.SharedData look)
        {
                ItemDrop.ItemData.SharedData it = item.m_shared;
                // Items of a type without a look slot, or without a drop prefab, are refused
                // first.
                if (!HasLookSlot(it.m_itemType) || item.m_dropPrefab == null) return "cannot take a look";
                if (it.m_itemType != look.m_itemType) return "a different kind of item";
                if (IsHand(it.m_itemType))
                {
                        if (!_weapons.Value) return "looks for weapons are off (Weapons in the config)";
                        // Hand gear must share the animation state, so a weapon held one way never
                        // takes the look of one held another way.
                        if (it.m_animationState != look.m_animationState) return "held differently";
                        // This is checked after the grip match, so a fishing rod is refused even a
                        // look from another fishing rod.
                        if (it.m_animationState == ItemDrop.ItemData.AnimationState.FishingRod) return "fishing rods keep their own look";
                }
                return null;
        }

        private static bool HasLookSlot(ItemDrop.ItemData.ItemType type)
        {
                // The six armor types, plus every hand type through IsHand.
                switch (type)
                {
                        case ItemDrop.ItemData.ItemType.Helmet:
                        case ItemDrop.ItemData.ItemType.Chest:
                        case ItemDrop.ItemData.ItemType.Legs:
                        case ItemDrop.ItemData.ItemType.Shoulder:
                        case ItemDrop.ItemData.ItemType.Utility:
                        case ItemDrop.ItemData.ItemType.Trinket:
                                return true;
                }
                return IsHand(type);
        }

        /// <summary>Hand gear: weapons, bows, shields, torches and tools.</summary>
        private static bool IsHand(ItemDrop.ItemData.ItemType type)
        {
                return type == ItemDrop.ItemData.ItemType.OneHandedWeapon
                || type == ItemDrop.ItemData.ItemType.Bow
                || type == ItemDrop.ItemData.ItemType.Shield
                || type == ItemDrop.ItemData.ItemType.TwoHandedWeapon
                || type == ItemDrop.ItemData.ItemType.Torch
                || type == ItemDrop.ItemData.ItemType.Tool
                || type == ItemDrop.ItemData.ItemType.TwoHandedWeaponLeft;
        }

        /// <summary>The slots that can be hidden: helmets, capes, utility
        /// items and trinkets</summary>
        private static bool CanHide(ItemDrop.ItemData.ItemType type)
        {
                return type == ItemDrop.ItemData.ItemType.Helmet
                || type == ItemDrop.ItemData.ItemType.Shoulder
                || type == ItemDrop.ItemData.ItemType.Utility
                || type == ItemDrop.ItemData.ItemType.Trinket;
        }

        /// <summary>The chosen look: null (own look), HiddenValue, "prefab" or
        /// "prefab|variant", where variant -1 is the prefab's own style.</summary>
        private static string GetLook(ItemDrop.ItemData item)
        {
                string value;
                if (item == null || item.m_customData == null) return null;
                // An empty stored string counts as no look.
                if (!item.m_customData.TryGetValue(DataKey, out value) || string.IsNullOrEmpty(value)) return null;
                return value;
        }

        // Stores a look on the item and re-dresses the player when the item
        // is worn.
        private static void SetLook(ItemDrop.ItemData item, string value)
        {
                if (StoreLook(item, value)) Refresh();
        }

        /// <summary>Writes a look without re-dressing; true when the item wears
        /// it, so the caller refreshes once.</summary>
        private static bool StoreLook(ItemDrop.ItemData item, string value)
        {
                // null removes the key, so an item back on its own look carries nothing. The
                // return value is m_equipped, since only worn items need re-dressing.
                if (item.m_customData == null) item.m_customData = new Dictionary<string, string>();
                if (value == null) item.m_customData.Remove(DataKey);
                else item.m_customData[DataKey] = value;
                return item.m_equipped;
        }

        /// <summary>The look "Own look" sets: the prefab's own variation.</summary>
        private static string OwnValue(ItemDrop.ItemData item)
        {
                // Single-style items give the bare prefab name, while items with several styles
                // add their current variant, for example p|2. PutOn compares against this to avoid
                // storing an item's own look.
                return item.m_dropPrefab == null ? null : LookValue(item.m_dropPrefab.name, item.m_shared.m_variants > 1 ? item.m_variant : -1);
        }

        /// <summary>Items the look of which belongs together: the same armor
        /// slot, or one hand gear of the same grip.</summary>
        private static bool SameKind(ItemDrop.ItemData a, ItemDrop.ItemData b)
        {
                // Only a needs a drop prefab; PutOn passes the carried item as a and the chosen
                // item as b.
                if (a == null || b == null || a.m_dropPrefab == null || a.m_shared == null || b.m_shared == null) return false;
                ItemDrop.ItemData.ItemType type = a.m_shared.m_itemType;
                // Same type and a look slot; hand gear also needs the same grip and must not be a
                // fishing rod, as in WhyNot but without the Weapons switch.
                if (type != b.m_shared.m_itemType || !HasLookSlot(type)) return false;
                return !IsHand(type) || (a.m_shared.m_animationState == b.m_shared.m_animationState
                                         && a.m_shared.m_animationState != ItemDrop.ItemData.AnimationState.FishingRod);
        }

        private static string LookValue(string prefab, int variant)
        {
                // Variant -1 stores just the prefab name, and 0 or more appends it after a bar, so
                // (p, 1) gives p|1.
                return variant < 0 ? prefab : prefab + "|" + variant;
        }

        private static void ParseLook(string value, out string prefab, out int variant)
        {
                variant = -1;
                // Splits at the first bar; a missing or non-numeric variant stays -1, so p|x gives
                // prefab p with variant -1.
                int at = value.IndexOf('|');
                if (at < 0) { prefab = value; return; }
                prefab = value.Substring(0, at);
                int parsed;
                if (int.TryParse(value.Substring(at + 1), out parsed)) variant = parsed;
        }

        /// <summary>What the item renders instead: the look item, or none
        /// (Hidden). False when it keeps its own model.</summary>
        private static bool Resolve(ItemDrop.ItemData item, out string prefab, out int variant)
        {
                prefab = null;
                variant = -1;
                string value = GetLook(item);
                if (value == null) return false;
                ItemDrop.ItemData.ItemType type = item.m_shared.m_itemType;
                // Hand looks stay stored but are ignored while Weapons is off.
                if (IsHand(type) && !_weapons.Value) return false;
                if (value == HiddenValue)
                {
                        // Hidden on a slot that cannot hide keeps the own model; otherwise the
                        // empty prefab name stands for no model.
                        if (!CanHide(type)) return false;
                        prefab = "";
                        return true;
                }
                ParseLook(value, out prefab, out variant);
                // A look whose prefab is absent from the item database, or read before the
                // database exists, keeps the own model.
                if (ObjectDB.instance == null || ObjectDB.instance.GetItemPrefab(prefab) == null) return false;
                return true;
        }

        /// <summary>Puts the item's look into a setter's arguments; without a
        /// look the item's own model stays.</summary>
        private static void Swap(ItemDrop.ItemData item, ref int itemHash)
        {
                string prefab; int variant;
                if (item == null || !Resolve(item, out prefab, out variant)) return;
                // Hidden becomes hash 0; any other look becomes the game's stable hash of the
                // prefab name.
                itemHash = prefab.Length == 0 ? 0 : StringExtensionMethods.GetStableHashCode(prefab);
        }

        private static void Swap(ItemDrop.ItemData item, ref int itemHash, ref int itemVariant)
        {
                string prefab; int variant;
                if (item == null || !Resolve(item, out prefab, out variant)) return;
                itemHash = prefab.Length == 0 ? 0 : StringExtensionMethods.GetStableHashCode(prefab);
                // A look without a stored variant draws variant 0.
                itemVariant = variant >= 0 ? variant : 0;
        }

        private static string LookName(string value)
        {
                if (value == null) return null;
                // The display text is hidden, or the localized item name plus a 1-based style
                // number when the prefab has several styles, so variant 0 shows as style 1.
                if (value == HiddenValue) return "hidden";
                string prefab; int variant;
                ParseLook(value, out prefab, out variant);
                GameObject obj = ObjectDB.instance != null ? ObjectDB.instance.GetItemPrefab(prefab) : null;
                ItemDrop drop = obj != null ? obj.GetComponent<ItemDrop>() : null;
                if (drop == null) return prefab + " (missing)";
                string name = Localize(drop.m_itemData.m_shared.m_name);
                if (variant >= 0 && drop.m_itemData.m_shared.m_variants > 1) name += " (style " + (variant + 1) + ")";
                return name;
        }

        // SetupVisEquipment is what the look patch hooks into - re-run it for
        // the local player.
        private static void Refresh()
        {
                try
                {
                        Player player = Player.m_localPlayer;
                        // There is nothing to redo before a local player exists, or when the
                        // private members were not found.
                        if (player == null || _visEquipmentField == null || _setupVisEquipment == null) return;
                        VisEquipment vis = _visEquipmentField.GetValue(player) as VisEquipment;
                        if (vis == null) return;
                        // Calls SetupVisEquipment on the player with its VisEquipment and false,
                        // so the dressing prefix and setter patches above run again.
                        _setupVisEquipment.Invoke(player, new object[] { vis, false });
                }
                catch (Exception e)
                {
                        if (_instance != null) _instance.Fail("Refresh", e);
                }
        }

        private static string Localize(string text)
        {
                return Localization.instance == null ? text : Localization.instance.Localize(text);
        }

        private static string ItemName(ItemDrop.ItemData item)
        {
                return Localize(item.m_shared.m_name);
        }

        private void Fail(string where, Exception e)
        {
                // The key joins place, exception type and message; only the first occurrence of
                // each key is logged, with its stack trace.
                string key = where + ": " + e.GetType().Name + ": " + e.Message;
                if (_loggedErrors.Add(key)) Logger.LogError(key + "\n" + e.StackTrace);
        }

        // --- ui ---------------------------------------------------------------

        private void BindUiConfig()
        {
                _cfgLooks = Config.Bind("02 Panel", "Looks", LookSource.Found, "Found: the looks of items you have picked up at least once (or carry). All: every item of the kind in the game.");
                _cfgButtonPlace = Config.Bind("02 Panel", "ButtonPlace", ButtonPlace.Minimap, "Where the Glamour button sits while the inventory is open. Minimap: at the top of the screen, left of the minimap. Inventory: beside the inventory panel's top right corner.");
                _cfgButtonOffset = Config.Bind("02 Panel", "ButtonOffset", new Vector2(0f, 0f), "Moves the Glamour button from that place, in pixels (x right, y up).");
                _cfgPanelOffset = Config.Bind("02 Panel", "PanelOffset", new Vector2(0f, 0f), "Where the window opens, relative to its place beside the inventory. Dragging the window sets it.");
                _cfgAllOfKind = Config.Bind("02 Panel", "ApplyToAllOfKind", false, "On: a look chosen for an item goes onto every item of the same kind you carry (the same slot; weapons, shields, torches and tools also the same grip). Own look and Hidden too.");

                // Looks and ApplyToAllOfKind change the grid and hint, while ButtonOffset and
                // ButtonPlace move the button; PanelOffset has no handler and takes effect when
                // the window next opens.
                _cfgLooks.SettingChanged += (a, b) => { if (_instance != null) _instance.RebuildLooks(); };
                _cfgAllOfKind.SettingChanged += (a, b) => { if (_instance != null) _instance.RebuildLooks(); };
                _cfgButtonOffset.SettingChanged += (a, b) => { if (_instance != null) _instance.PlaceButton(); };
                _cfgButtonPlace.SettingChanged += (a, b) => { if (_instance != null) _instance.PlaceButton(); };
        }

        /// <summary>"Dress over": the look on one item, or on every carried
        /// item of its kind when that is switched on. An item given its own
        /// look keeps no stored look.</summary>
        private static void PutOn(ItemDrop.ItemData item, string value)
        {
                Player player = Player.m_localPlayer;
                Inventory inv = player != null ? player.GetInventory() : null;
                // Without the all-of-kind setting, or without an inventory, only the chosen item
                // changes.
                if (!_cfgAllOfKind.Value || inv == null) { SetLook(item, value); return; }
                bool changed = false;
                foreach (ItemDrop.ItemData other in inv.GetAllItems())
                {
                        // Covers the chosen item itself plus every carried item of the same kind.
                        if (!ReferenceEquals(other, item) && !SameKind(other, item)) continue;
                        // A carried item whose own model and style equal the look stores nothing
                        // instead, so choosing p|1 clears the look of a carried p in style 1 and
                        // stores p|1 on the rest; null and Hidden pass through unchanged.
                        string look = value != null && value != HiddenValue && value == OwnValue(other) ? null : value;
                        if (StoreLook(other, look)) changed = true;
                }
                // The chosen item is stored directly when the inventory does not contain it, so it
                // is never skipped.
                if (!inv.ContainsItem(item) && StoreLook(item, value)) changed = true;
                // One Refresh covers the whole batch, and only when a worn item changed.
                if (changed) Refresh();
        }

        // The looks offered for an item: its own, Hidden where the slot can be
        // hidden, then every item of the same kind - the ones the player
        // carries or knows by default, the whole game under All.
        private static List<LookEntry> Looks(ItemDrop.ItemData item)
        {
                List<LookEntry> looks = new List<LookEntry>();
                LookEntry own = new LookEntry();
                own.Value = null; own.Name = "Own look"; own.Icon = item.GetIcon();
                looks.Add(own);
                // The Hidden entry reuses the item's own icon, dimmed.
                if (CanHide(item.m_shared.m_itemType))
                {
                        LookEntry none = new LookEntry();
                        none.Value = HiddenValue; none.Name = "Hidden"; none.Icon = item.GetIcon(); none.Dim = true;
                        looks.Add(none);
                }
                ObjectDB db = ObjectDB.instance;
                Player player = Player.m_localPlayer;
                if (db == null || db.m_items == null) return looks;
                // Prefab names of everything carried; these count as found under the Found source.
                HashSet<string> carried = new HashSet<string>();
                if (player != null && player.GetInventory() != null)
                        foreach (ItemDrop.ItemData have in player.GetInventory().GetAllItems())
                                if (have.m_dropPrefab != null) carried.Add(have.m_dropPrefab.name);
                List<LookEntry> found = new List<LookEntry>();
                HashSet<string> done = new HashSet<string>();
                string ownPrefab = item.m_dropPrefab != null ? item.m_dropPrefab.name : "";
                foreach (GameObject prefab in db.m_items)
                {
                        // done skips prefab names that appear more than once in the database list.
                        if (prefab == null || !done.Add(prefab.name)) continue;
                        ItemDrop drop = prefab.GetComponent<ItemDrop>();
                        if (drop == null || drop.m_itemData == null) continue;
                        ItemDrop.ItemData.SharedData shared = drop.m_itemData.m_shared;
                        // A candidate needs at least one icon and must pass WhyNot for this item,
                        // which also applies the Weapons switch.
                        if (shared == null || shared.m_icons == null || shared.m_icons.Length == 0 || WhyNot(item, shared) != null) continue;
                        string label = Localize(shared.m_name);
                        if (string.IsNullOrEmpty(label) || label.StartsWith("[")) continue;
                        // the look source: everything, or what is carried or known;
                        // the item's own model and style are left out
                        if (_cfgLooks.Value == LookSource.All || carried.Contains(prefab.name)
                            || (player != null && player.IsKnownMaterial(shared.m_name)))
                        {
                                // Styles are counted only when there are several variants, capped
                                // by the icon count so that each style has an icon; 4 variants
                                // with 3 icons give 3 styles.
                                int styles = shared.m_variants > 1 ? Math.Min(shared.m_variants, shared.m_icons.Length) : 0;
                                if (styles == 0)
                                {
                                        // For single-style items, the item's own prefab is left
                                        // out, because Own look already covers it.
                                        if (prefab.name != ownPrefab) found.Add(Entry(LookValue(prefab.name, -1), label, shared.m_icons[0]));
                                }
                                else for (int style = 0; style < styles; style++)
                                {
                                        // For multi-style items, only the item's current style is
                                        // left out; its other styles of the same prefab are still
                                        // offered.
                                        if (prefab.name == ownPrefab && style == item.m_variant) continue;
                                        found.Add(Entry(LookValue(prefab.name, style), label + " (style " + (style + 1) + ")", shared.m_icons[style]));
                                }
                        }
                }
                // Sorted by name, ignoring case, after the fixed Own look and Hidden entries.
                found.Sort((x, y) => string.Compare(x.Name, y.Name, StringComparison.CurrentCultureIgnoreCase));
                looks.AddRange(found);
                return looks;
        }

        private static LookEntry Entry(string value, string name, Sprite icon)
        {
                return new LookEntry { Value = value, Name = name, Icon = icon };
        }

        /// <summary>The icon the look selector shows for an item: the look
        /// item's own variation, or null when it is gone.</summary>
        private static Sprite LookIcon(string value)
        {
                string prefab; int variant;
                ParseLook(value, out prefab, out variant);
                GameObject obj = ObjectDB.instance != null ? ObjectDB.instance.GetItemPrefab(prefab) : null;
                ItemDrop drop = obj != null ? obj.GetComponent<ItemDrop>() : null;
                if (drop == null || drop.m_itemData.m_shared.m_icons == null || drop.m_itemData.m_shared.m_icons.Length == 0) return null;
                Sprite[] icons = drop.m_itemData.m_shared.m_icons;
                // A variant of -1 or one beyond the icon array falls back to the first icon.
                return icons[variant >= 0 && variant < icons.Length ? variant : 0];
        }
    }
}
