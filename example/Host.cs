// The host's part, played by this example in place of the game and the mod loader: it builds the
// game's scene from the stand-ins in stubs/, loads the plug-in as the loader does, and runs one
// command at a time, each followed by one frame. Every result it prints is read off the stand-ins.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using BepInEx.Configuration;
using Glamour;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Example
{
    /// <summary>
    /// Holds the scene that its constructor builds. Load must run before any command that needs the
    /// plug-in, and Run is the one way in for text commands.
    /// </summary>
    public sealed class Host
    {
        /// <summary>
        /// The list is printed in the reply to an unknown command, so it has to keep naming the
        /// cases that Execute handles.
        /// </summary>
        private const string Commands = "give PREFAB [STYLE], equip PREFAB, unequip PREFAB, sheathe, open, close, click glamour|close|slot N|look N, drag DX DY, set KEY VALUE, show, vis, tooltip PREFAB, unload";

        /// <summary>
        /// Every reply goes through Say to this writer, one line per reply.
        /// </summary>
        private readonly TextWriter _out;

        /// <summary>The screen: 1920 by 1080, (0, 0) at its bottom-left corner.</summary>
        public readonly GameObject Canvas;
        public readonly InventoryGui Gui;
        public readonly Player Player;

        /// <summary>
        /// Null before Load and after "unload". Run skips the frame and Set refuses while it is
        /// null.
        /// </summary>
        public GlamourPlugin Plugin { get; private set; }

        /// <summary>Builds the scene: the items, the screen with the inventory and the minimap,
        /// and the local player.</summary>
        public Host(TextWriter output)
        {
                _out = output;
                // The item database. Prefab, Carried and Rendered look items up through
                // ObjectDB.instance.
                new GameObject("ObjectDB", typeof(ObjectDB));
                Canvas = new GameObject("Canvas", typeof(RectTransform), typeof(Canvas));
                RectTransform screen = (RectTransform)Canvas.transform;
                // Sized to the screen, with its centre placed at half that size, so its corners
                // land at (0, 0) and (1920, 1080) as the summary says.
                screen.sizeDelta = new Vector2(1920f, 1080f);
                screen.anchoredPosition = new Vector2(960f, 540f);
                Gui = OnScreen<InventoryGui>("InventoryGui");
                // The minimap is not kept here; the button placement test reads it back through
                // Minimap.instance.
                OnScreen<Minimap>("Minimap");
                Player = new GameObject("Player", typeof(VisEquipment), typeof(Player)).GetComponent<Player>();
                // Marks this player as the local one. The tests show that only this player gets
                // dressed, not a second Player made without this.
                Player.m_localPlayer = Player;
        }

        /// <summary>Loads the plug-in as the loader does.</summary>
        public void Load()
        {
                // Adding the component is the whole load. "unload" destroys this same object, so
                // Plugin must keep pointing at it.
                Plugin = new GameObject("BepInEx_Manager").AddComponent<GlamourPlugin>();
        }

        private T OnScreen<T>(string name) where T : Component
        {
                GameObject obj = new GameObject(name, typeof(RectTransform));
                // Passing false keeps the new object's local layout relative to the canvas,
                // instead of recomputing it to hold its world place.
                obj.transform.SetParent(Canvas.transform, false);
                return obj.AddComponent<T>();
        }

        /// <summary>Runs one command, then one frame.</summary>
        public void Run(string line)
        {
                // A null separator list splits on any whitespace, and RemoveEmptyEntries drops the
                // runs, so "  give   SwordA " gives two words; a blank line gives none and returns
                // before any frame runs.
                string[] words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0) return;
                Execute(words);
                // SendMessage calls the plug-in's Update by name, standing for one frame. No frame
                // runs once the plug-in is unloaded.
                if (Plugin != null) Plugin.gameObject.SendMessage("Update");
        }

        private void Execute(string[] words)
        {
                ItemDrop.ItemData item;
                switch (words[0])
                {
                        case "give":
                                // Prefab prints "unknown prefab" itself, so a null here returns
                                // with nothing more to say.
                                GameObject prefab = Prefab(Arg(words, 1));
                                // Style stays 0 when no third word is given. "give CapeA 1" picks
                                // up style 1 and replies "picked up CapeA style 1"; a non-number
                                // stops before the pickup.
                                int style = 0;
                                if (prefab == null) return;
                                if (words.Length > 2 && !int.TryParse(words[2], out style)) { Say("a style is a number: " + words[2]); return; }
                                Player.Pickup(prefab, style);
                                Say("picked up " + prefab.name + (style != 0 ? " style " + style : ""));
                                return;
                        case "equip":
                                item = Carried(Arg(words, 1));
                                // EquipItem's false result is reported as an item that cannot be
                                // worn.
                                if (item != null) Say(Player.EquipItem(item) ? "equipped " + words[1] : words[1] + " cannot be worn");
                                return;
                        case "unequip":
                                item = Carried(Arg(words, 1));
                                if (item != null) { Player.UnequipItem(item); Say("unequipped " + words[1]); }
                                return;
                        case "sheathe":
                                Player.HideHandItems();
                                Say("hand gear on the back");
                                return;
                        case "open":
                                Gui.Show();
                                return;
                        case "close":
                                Gui.Hide();
                                return;
                        case "click":
                                Click(Arg(words, 1), Arg(words, 2));
                                return;
                        case "drag":
                                Drag(Arg(words, 1), Arg(words, 2));
                                return;
                        case "set":
                                Set(Arg(words, 1), Arg(words, 2));
                                return;
                        case "show":
                                Show();
                                return;
                        case "vis":
                                Vis();
                                return;
                        case "tooltip":
                                item = Carried(Arg(words, 1));
                                // Prints the whole tooltip; the tests find the plug-in's "Look:"
                                // line at its end.
                                if (item != null) Say(ItemDrop.ItemData.GetTooltip(item, 1, false));
                                return;
                        case "unload":
                                // Destroying the manager object is the unload. Plugin is cleared
                                // even when nothing was loaded, and "unloaded" is printed either
                                // way.
                                if (Plugin != null) UnityEngine.Object.Destroy(Plugin.gameObject);
                                Plugin = null;
                                Say("unloaded");
                                return;
                        default:
                                Say("unknown command: " + words[0] + " (commands: " + Commands + ")");
                                return;
                }
        }

        /// <summary>
        /// A missing word gives an empty string, so the lookups and TryParse calls that follow fail
        /// with a message instead of an index error.
        /// </summary>
        private static string Arg(string[] words, int index)
        {
                return index < words.Length ? words[index] : "";
        }

        private void Say(string text)
        {
                _out.WriteLine(text);
        }

        private GameObject Prefab(string name)
        {
                GameObject prefab = ObjectDB.instance.GetItemPrefab(name);
                if (prefab == null) Say("unknown prefab: " + name);
                return prefab;
        }

        /// <summary>The first carried item of the prefab.</summary>
        private ItemDrop.ItemData Carried(string name)
        {
                // The prefab is checked first, so an unknown name gets "unknown prefab" rather
                // than "not carried". Among several carried items of one prefab, the first in
                // GetAllItems order wins.
                if (Prefab(name) == null) return null;
                foreach (ItemDrop.ItemData item in Player.GetInventory().GetAllItems())
                    if (item.m_dropPrefab.name == name) return item;
                Say("not carried: " + name);
                return null;
        }

        /// <summary>The first object of that name on the screen, hidden ones included.</summary>
        public GameObject Find(string name)
        {
                // Passing true includes inactive objects and the canvas itself, so callers check
                // activeInHierarchy themselves. Only the first match is returned, so names such as
                // "Content" must be unique on the screen.
                foreach (Transform t in Canvas.GetComponentsInChildren<Transform>(true))
                    if (t.name == name) return t.gameObject;
                return null;
        }

        /// <summary>A click reaches a button only while it is active and interactable.</summary>
        private void Click(string what, string number)
        {
                GameObject target = null;
                // Names are built from GlamourPlugin.Name; the tests find the same objects as
                // "GlamourButton" and "Glamour".
                if (what == "glamour") target = Find(GlamourPlugin.Name + "Button");
                else if (what == "close") target = Find(GlamourPlugin.Name + "Close");
                else if (what == "slot" || what == "look")
                {
                        // "slot" picks a cell of the "Slots" row and "look" one of the "Content"
                        // row. A missing row, a non-number or an index outside 0 to childCount - 1
                        // all give "no slot N" or "no look N".
                        GameObject row = Find(what == "slot" ? "Slots" : "Content");
                        int index;
                        if (row == null || !int.TryParse(number, out index) || index < 0 || index >= row.transform.childCount) { Say("no " + what + " " + number); return; }
                        target = row.transform.GetChild(index).gameObject;
                }
                else { Say("click what: glamour, close, slot N or look N"); return; }
                Button button = target != null ? target.GetComponent<Button>() : null;
                // A target with no Button component ends here with the same reply as a disabled
                // one.
                if (button == null || !button.interactable || !target.activeInHierarchy) { Say("nothing to click there"); return; }
                button.onClick.Invoke();
        }

        /// <summary>Drags the window by its backdrop, as the event system would.</summary>
        private void Drag(string dx, string dy)
        {
                GameObject window = Find(GlamourPlugin.Name);
                float x, y;
                // The invariant culture makes "0.5" parse whatever the machine's locale. Both
                // numbers are checked before the window is.
                if (!float.TryParse(dx, NumberStyles.Float, CultureInfo.InvariantCulture, out x) || !float.TryParse(dy, NumberStyles.Float, CultureInfo.InvariantCulture, out y)) { Say("drag DX DY: two numbers"); return; }
                if (window == null || !window.activeInHierarchy) { Say("the Glamour window is not open"); return; }
                // The whole move travels in one event, so "drag 30 -20" moves the window by (30,
                // -20), as the drag test measures.
                PointerEventData e = new PointerEventData { delta = new Vector2(x, y) };
                // Sent in the event system's order of begin, drag, end. The window object itself
                // must carry all three handlers.
                window.GetComponent<IBeginDragHandler>().OnBeginDrag(e);
                window.GetComponent<IDragHandler>().OnDrag(e);
                window.GetComponent<IEndDragHandler>().OnEndDrag(e);
        }

        /// <summary>Sets a setting by its key, as the in-game configuration manager does.</summary>
        private void Set(string key, string value)
        {
                if (Plugin == null) { Say("the plug-in is not loaded"); return; }
                ConfigEntryBase entry = null;
                // Keys are matched on their key alone, whatever their section.
                foreach (KeyValuePair<ConfigDefinition, ConfigEntryBase> pair in Plugin.Config) if (pair.Key.Key == key) entry = pair.Value;
                if (entry == null) { Say("unknown setting: " + key); return; }
                object parsed = null;
                bool flag;
                object choice;
                string[] xy = value.Split(',');
                float x, y;
                // The value is parsed by the entry's type. Bools go through bool.TryParse
                // ("false", "True"), enums by name ignoring case (Enum.TryParse also takes a
                // number), and Vector2 as "x,y" with invariant decimals, so "4,-2" gives (4, -2).
                // Any other type, or a failed parse, leaves parsed null.
                if (entry.SettingType == typeof(bool) && bool.TryParse(value, out flag)) parsed = flag;
                else if (entry.SettingType.IsEnum && Enum.TryParse(entry.SettingType, value, true, out choice)) parsed = choice;
                else if (entry.SettingType == typeof(Vector2) && xy.Length == 2 && float.TryParse(xy[0], NumberStyles.Float, CultureInfo.InvariantCulture, out x)
                         && float.TryParse(xy[1], NumberStyles.Float, CultureInfo.InvariantCulture, out y)) parsed = new Vector2(x, y);
                if (parsed == null) { Say("not a value for " + key + ": " + value); return; }
                entry.BoxedValue = parsed;
                // Reading BoxedValue back prints what the entry now holds, not the text that was
                // typed.
                Say(key + " = " + entry.BoxedValue);
        }

        /// <summary>Prints the button and the window: places, texts and each cell.</summary>
        private void Show()
        {
                GameObject button = Find(GlamourPlugin.Name + "Button");
                if (button == null || !button.activeInHierarchy) Say("button: not shown");
                else Say("button: \"" + button.GetComponentInChildren<TMP_Text>(true).text + "\" at " + Place(button));
                GameObject window = Find(GlamourPlugin.Name);
                if (window == null || !window.activeInHierarchy) { Say("window: not shown"); return; }
                Say("window: at " + Place(window));
                foreach (TMP_Text text in window.GetComponentsInChildren<TMP_Text>(true))
                    if (text.transform.parent == window.transform) Say("  " + text.name.ToLowerInvariant() + ": " + text.text);
                ShowCells("slot", Find("Slots"));
                ShowCells("look", Find("Content"));
        }

        /// <summary>
        /// Both rows must exist and every child must carry an InventoryElement, since nothing here
        /// checks for null. Show calls this only once the window is shown.
        /// </summary>
        private void ShowCells(string what, GameObject row)
        {
                for (int i = 0; i < row.transform.childCount; i++)
                {
                        InventoryElement cell = row.transform.GetChild(i).GetComponent<InventoryElement>();
                        // The sprite name counts only while the icon is enabled. Then ", marked"
                        // follows when the selection frame is active, ", dimmed" when alpha is
                        // below 1 and ", disabled" when the button is not interactable.
                        string icon = cell.m_icon.enabled && cell.m_icon.sprite != null ? cell.m_icon.sprite.name : "(no icon)";
                        if (cell.m_selected.activeSelf) icon += ", marked";
                        if (cell.m_icon.color.a < 1f) icon += ", dimmed";
                        if (!cell.m_button.interactable) icon += ", disabled";
                        // The tooltip is appended only when the cell has a topic.
                        Say("  " + what + " " + i + ": " + icon + (cell.m_tooltip.m_topic != "" ? " - " + cell.m_tooltip.m_topic + ": " + cell.m_tooltip.m_text : ""));
                }
        }

        /// <summary>An object's screen rectangle, bottom-left to top-right.</summary>
        private static string Place(GameObject obj)
        {
                Vector3[] corners = new Vector3[4];
                ((RectTransform)obj.transform).GetWorldCorners(corners);
                // GetWorldCorners fills bottom-left, top-left, top-right, bottom-right, so [0] and
                // [2] span the rectangle; the casts drop z.
                return (Vector2)corners[0] + "-" + (Vector2)corners[2];
        }

        /// <summary>Prints what each of the local player's slots renders, by prefab name.</summary>
        private void Vis()
        {
                // Slots that have a style pass their variant field, the rest pass -1 so that no
                // style is shown. The trinket is kept as a prefab name, not a hash, and an empty
                // name means none.
                VisEquipment vis = Player.GetComponent<VisEquipment>();
                Say("left hand: " + Rendered(vis.m_leftItem, vis.m_leftItemVariant));
                Say("right hand: " + Rendered(vis.m_rightItem, -1));
                Say("left back: " + Rendered(vis.m_leftBackItem, vis.m_leftBackItemVariant));
                Say("right back: " + Rendered(vis.m_rightBackItem, -1));
                Say("chest: " + Rendered(vis.m_chestItem, -1));
                Say("legs: " + Rendered(vis.m_legItem, -1));
                Say("helmet: " + Rendered(vis.m_helmetItem, -1));
                Say("cape: " + Rendered(vis.m_shoulderItem, vis.m_shoulderItemVariant));
                Say("utility: " + Rendered(vis.m_utilityItem, -1));
                Say("trinket: " + (vis.m_trinketItem != "" ? vis.m_trinketItem : "-"));
        }

        private static string Rendered(int hash, int style)
        {
                // A hash of 0 means nothing is rendered in that slot.
                if (hash == 0) return "-";
                foreach (GameObject prefab in ObjectDB.instance.m_items)
                {
                        // A linear scan that compares each prefab name's stable hash; a hash that
                        // matches no item prefab prints as "#" and the number.
                        if (prefab.name.GetStableHashCode() != hash) continue;
                        // Styles are shown counting from one, as the plug-in names them.
                        return style >= 0 && prefab.GetComponent<ItemDrop>().m_itemData.m_shared.m_variants > 1 ? prefab.name + " (style " + (style + 1) + ")" : prefab.name;
                }
                return "#" + hash;
        }
    }
}
