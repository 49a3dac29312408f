/*
 * Builds and drives the look-picking window attached to the inventory screen. Each frame, UpdateUi
 * waits for the inventory to be visible. EnsureUi rebuilds the button and window whenever the
 * InventoryGui instance changes, and the window is redrawn when the worn items differ, by
 * reference, from the ones last drawn. RebuildAll picks the selected item, then RebuildSlots draws
 * the worn-item row and RebuildLooks fills the look grid from Looks; clicks in either row call
 * back into these rebuilds, and a look click goes through PutOn. Cells are clones of the
 * inventory's slot prefab stripped down to their icon, and dragging the window adds the distance
 * moved to the PanelOffset setting.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using BepInEx.Configuration;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Glamour
{
    public partial class GlamourPlugin
    {
        /// <summary>Where the Glamour button sits while the inventory is open.
        /// Minimap: at the top of the screen, just left of the minimap.
        /// Inventory: beside the panel's top right corner.</summary>
        public enum ButtonPlace
        {
                Minimap,
                Inventory
        }

        /// <summary>The looks offered for an item: what the player has seen, or
        /// everything there is.</summary>
        public enum LookSource
        {
                Found,
                All
        }

        /// <summary>
        /// The window is Pad wide on each side plus GridColumns cells; the scroll viewport shows
        /// GridRows rows of cells at a time.
        /// </summary>
        private const int GridColumns = 8;
        private const int GridRows = 4;
        private const float Pad = 14f;

        /// <summary>
        /// CollectSlots refills _slotItems on each check, and _shownSlots is the copy last drawn;
        /// UpdateUi compares the two by reference to decide whether to redraw.
        /// </summary>
        private readonly List<ItemDrop.ItemData> _slotItems = new List<ItemDrop.ItemData>();
        private readonly List<ItemDrop.ItemData> _shownSlots = new List<ItemDrop.ItemData>();
        /// <summary>
        /// The look values in grid order, with null for the Own look entry, added as RebuildLooks
        /// draws each cell.
        /// </summary>
        private readonly List<string> _shownLooks = new List<string>();

        /// <summary>
        /// Bound by BindUiConfig during Awake; static so that the change handlers and the static
        /// PutOn and Looks can read them.
        /// </summary>
        private static ConfigEntry<LookSource> _cfgLooks;
        private static ConfigEntry<ButtonPlace> _cfgButtonPlace;
        private static ConfigEntry<Vector2> _cfgButtonOffset;
        private static ConfigEntry<Vector2> _cfgPanelOffset;
        private static ConfigEntry<bool> _cfgAllOfKind;

        /// <summary>
        /// The InventoryGui the current button and window were built for; EnsureUi tears everything
        /// down and rebuilds when the game's instance differs from it.
        /// </summary>
        private InventoryGui _uiGui;
        private RectTransform _button;
        private RectTransform _panel;
        private RectTransform _slotRow;
        private RectTransform _gridContent;
        private ScrollRect _scroll;
        private TextMeshProUGUI _infoText;
        private TextMeshProUGUI _hintText;

        /// <summary>
        /// The wanted state, which outlives a rebuild: EnsureUi reopens and refills a fresh window
        /// when it is set.
        /// </summary>
        private bool _panelOpen;
        /// <summary>
        /// The worn item whose looks the grid shows; RebuildAll replaces it with the first worn
        /// item once it is no longer worn.
        /// </summary>
        private ItemDrop.ItemData _selected;
        /// <summary>
        /// EnsureUi overwrites this with the slot prefab's width plus 6, for example 64 + 6 = 70;
        /// every cell position, row height and grid size is a multiple of it.
        /// </summary>
        private float _cell = 70f; // an inventory slot in the inventory's space

        // The armor slots the window shows, one cell each, always in this
        // order; worn hand gear follows them.
        private static readonly ItemDrop.ItemData.ItemType[] ArmorSlots =
        {
                ItemDrop.ItemData.ItemType.Helmet,
                ItemDrop.ItemData.ItemType.Chest,
                ItemDrop.ItemData.ItemType.Legs,
                ItemDrop.ItemData.ItemType.Shoulder, // the cape
                ItemDrop.ItemData.ItemType.Utility,
                ItemDrop.ItemData.ItemType.Trinket
        };

        /// <summary>Builds the button and the window once per inventory; false
        /// while the inventory is not ready.</summary>
        private bool EnsureUi()
        {
                InventoryGui gui = InventoryGui.instance;
                // All four must exist before anything is parented or measured; returning false
                // makes UpdateUi skip this frame and try again on the next.
                if (gui == null || gui.m_player == null || gui.m_inventoryRoot == null || gui.m_playerGrid == null) return false;
                // The UI already exists for this same InventoryGui. A different instance falls
                // through, and the old objects are destroyed before new ones are built.
                if (gui == _uiGui && _button != null && _panel != null) return true;
                DestroyUi();
                _uiGui = gui;
                GameObject prefab = gui.m_playerGrid.m_elementPrefab;
                RectTransform slot = prefab != null ? prefab.transform as RectTransform : null;
                // A prefab width of 1 or less is treated as not laid out, so 64 is used instead,
                // which gives a 70 cell.
                float slotSize = slot != null && slot.rect.width > 1f ? slot.rect.width : 64f;
                _cell = slotSize + 6f;
                _button = MakeButton(gui, gui.m_inventoryRoot, Name, TogglePanel);
                PlaceButton();

                // Worked with a 70 cell: width = 2*14 + 8*70 = 588; height = 14 + 34 + 70 + 8 + 26
                // + 4*70 + 24 + 14 = 470; inner = 588 - 28 = 560, exactly eight cells.
                float width = 2f * Pad + GridColumns * _cell;
                float titleHeight = 34f;
                float infoHeight = 26f;
                float hintHeight = 24f;
                float height = Pad + titleHeight + _cell + 8f + infoHeight + GridRows * _cell + hintHeight + Pad;
                float inner = width - 2f * Pad;

                GameObject obj = new GameObject(Name, typeof(RectTransform), typeof(Image));
                obj.layer = gui.m_inventoryRoot.gameObject.layer;
                _panel = (RectTransform)obj.transform;
                _panel.SetParent(gui.m_inventoryRoot, false);
                // Anchored at the root's center with a top-left pivot, so the anchoredPosition set
                // by PlacePanel places the window's top-left corner relative to the root's center.
                _panel.anchorMin = _panel.anchorMax = new Vector2(0.5f, 0.5f);
                _panel.pivot = new Vector2(0f, 1f);
                _panel.sizeDelta = new Vector2(width, height);
                CopyBackground(obj.GetComponent<Image>(), gui.m_player);
                // DragHandle moves the window and reports the total distance back through
                // SavePanelOffset.
                obj.AddComponent<DragHandle>().Owner = this;

                // The take-all button's label supplies the font and material for every text in the
                // window; without it, MakeText leaves the new components on their own font.
                TMP_Text sample = gui.m_takeAllButton != null ? gui.m_takeAllButton.GetComponentInChildren<TMP_Text>(true) : null;
                TextMeshProUGUI title = MakeText(_panel, "Title", sample, 22f, new Vector2(Pad, -Pad), new Vector2(inner, titleHeight));
                title.text = Name;
                title.fontStyle = FontStyles.Bold;
                title.alignment = TextAlignmentOptions.Left;

                // The close button calls the same TogglePanel as the main button, so both keep
                // _panelOpen in step.
                RectTransform close = MakeButton(gui, _panel, "X", TogglePanel);
                close.anchorMin = close.anchorMax = new Vector2(1f, 1f);
                close.pivot = new Vector2(1f, 1f);
                close.sizeDelta = new Vector2(36f, 30f);
                close.anchoredPosition = new Vector2(-10f, -10f);

                // y runs downward from the window's top edge through the title, slot row, an 8
                // unit gap, info line, look grid and hint; each block subtracts its height.
                float y = -(Pad + titleHeight);
                _slotRow = MakeRect(_panel, "Slots", new Vector2(Pad, y), new Vector2(inner, _cell));
                y -= _cell + 8f;
                _infoText = MakeText(_panel, "Info", sample, 17f, new Vector2(Pad, y), new Vector2(inner, infoHeight));
                _infoText.alignment = TextAlignmentOptions.Left;
                y -= infoHeight;

                RectTransform viewport = MakeRect(_panel, "Looks", new Vector2(Pad, y), new Vector2(inner, GridRows * _cell));
                viewport.gameObject.AddComponent<RectMask2D>();
                Image catcher = viewport.gameObject.AddComponent<Image>();
                catcher.color = new Color(0f, 0f, 0f, 0.001f); // lets the scroll wheel work between the cells
                // Content starts at zero height; SetGridHeight grows it to rows * _cell, which
                // tells the ScrollRect how far it can scroll.
                _gridContent = MakeRect(viewport, "Content", Vector2.zero, new Vector2(inner, 0f));
                _scroll = viewport.gameObject.AddComponent<ScrollRect>();
                _scroll.content = _gridContent;
                _scroll.viewport = viewport;
                _scroll.horizontal = false;
                _scroll.movementType = ScrollRect.MovementType.Clamped;
                // Each scroll-wheel step moves the grid by half a cell.
                _scroll.scrollSensitivity = _cell * 0.5f;
                y -= GridRows * _cell;

                _hintText = MakeText(_panel, "Hint", sample, 14f, new Vector2(Pad, y - 2f), new Vector2(inner, hintHeight));
                _hintText.alignment = TextAlignmentOptions.Left;
                _hintText.color = new Color(0.8f, 0.8f, 0.76f);

                // Offers both finished objects to an optional layout API, if it is loaded.
                RegisterWithHudLayout(_button, _panel);
                // The window is built hidden. If it was wanted open, it is shown, placed and
                // filled here, because the previous window's contents were destroyed with it.
                obj.SetActive(false);
                if (_panelOpen)
                {
                        obj.SetActive(true);
                        PlacePanel();
                        RebuildAll();
                }
                return true;
        }

        private void DestroyUi()
        {
                // Unity defers Destroy to the end of the frame, so the fields are cleared at once
                // to keep later code off the dying objects; the window's children go with it.
                if (_button != null) UnityEngine.Object.Destroy(_button.gameObject);
                if (_panel != null) UnityEngine.Object.Destroy(_panel.gameObject);
                _button = null;
                _panel = null;
                _uiGui = null;
        }

        private void UpdateUi()
        {
                // Called each frame from Update; nothing is built or synced while the inventory
                // screen is closed.
                if (!InventoryGui.IsVisible() || Player.m_localPlayer == null) return;
                if (!EnsureUi()) return;
                // Re-applies the wanted visibility in case a rebuild or toggle left the window out
                // of step.
                if (_panel.gameObject.activeSelf != _panelOpen) _panel.gameObject.SetActive(_panelOpen);
                if (!_panelOpen) return;
                // Only a change in the worn items triggers a full redraw here; a look change
                // redraws through its own click handler.
                CollectSlots(_slotItems);
                if (!SameItems(_slotItems, _shownSlots)) RebuildAll();
        }

        private void TogglePanel()
        {
                // The flag flips even when no window exists yet, so that EnsureUi opens the window
                // on its next build.
                _panelOpen = !_panelOpen;
                if (_panel == null) return;
                _panel.gameObject.SetActive(_panelOpen);
                if (!_panelOpen) return;
                PlacePanel();
                // Moving the window to the last sibling draws it over the inventory's other
                // children.
                _panel.SetAsLastSibling();
                RebuildAll();
        }

        /// <summary>The painted slots, six armor columns then the hand gear.</summary>
        private static void CollectSlots(List<ItemDrop.ItemData> into)
        {
                into.Clear();
                Player player = Player.m_localPlayer;
                if (player == null || player.GetInventory() == null) return;
                // Each armor type yields exactly one entry, null when nothing of that type is
                // worn, so the six armor cells keep fixed columns; for example, no helmet gives
                // null at index 0.
                List<ItemDrop.ItemData> worn = player.GetInventory().GetEquippedItems();
                foreach (ItemDrop.ItemData.ItemType type in ArmorSlots)
                {
                        ItemDrop.ItemData found = null;
                        foreach (ItemDrop.ItemData gear in worn) if (gear.m_shared.m_itemType == type) { found = gear; break; }
                        into.Add(found);
                }
                // Hand gear follows in equipped-list order; items without a drop prefab are left
                // out, because WhyNot refuses them a look anyway.
                foreach (ItemDrop.ItemData gear in worn)
                        if (IsHand(gear.m_shared.m_itemType) && gear.m_dropPrefab != null) into.Add(gear);
        }

        private static bool SameItems(List<ItemDrop.ItemData> a, List<ItemDrop.ItemData> b)
        {
                // Equal only when both lists have the same length and hold the same object at each
                // index; two distinct items of one kind count as different.
                if (a.Count != b.Count) return false;
                for (int i = 0; i < a.Count; i++) if (!ReferenceEquals(a[i], b[i])) return false;
                return true;
        }

        /// <summary>The six armor columns always show a cell; the selected item
        /// stays while it is worn, else the first worn item is selected.</summary>
        private void RebuildAll()
        {
                CollectSlots(_slotItems);
                // The selection is kept only while it is both in the collected row and flagged
                // equipped; otherwise the first non-null entry wins, armor before hand gear, or
                // null when nothing is worn.
                if (_selected == null || !_slotItems.Contains(_selected) || !_selected.m_equipped)
                {
                        _selected = null;
                        foreach (ItemDrop.ItemData item in _slotItems) if (item != null) { _selected = item; break; }
                }
                RebuildSlots();
                RebuildLooks();
        }

        private void RebuildSlots()
        {
                // What is drawn is recorded before drawing, so UpdateUi stops asking for a redraw
                // even if the row object is missing.
                _shownSlots.Clear();
                _shownSlots.AddRange(_slotItems);
                if (_slotRow == null) return;
                Clear(_slotRow);
                for (int i = 0; i < _slotItems.Count; i++)
                {
                        ItemDrop.ItemData item = _slotItems[i];
                        // Cell i sits i cells from the row's left edge; every cell of the row is
                        // created anew on each redraw.
                        InventoryElement cell = MakeCell(_slotRow, new Vector2(i * _cell, 0f));
                        if (cell == null) continue;
                        if (item == null)
                        {
                                // An empty armor slot still gets a cell, blank and not clickable,
                                // so the columns stay in place.
                                SetIcon(cell, null, false);
                                cell.m_button.interactable = false;
                                continue;
                        }
                        string wears = GetLook(item);
                        Sprite icon = item.GetIcon();
                        bool dim = false;
                        // Hidden shows the item's own icon faded. Any other look shows the look
                        // item's icon, and falls back to the item's own icon when LookIcon cannot
                        // find the look prefab.
                        if (wears == HiddenValue) { dim = true; }
                        else if (wears != null) { Sprite look = LookIcon(wears); if (look != null) icon = look; }
                        SetIcon(cell, icon, dim);
                        SetShown(cell.m_selected, ReferenceEquals(item, _selected));
                        string text = wears != null ? "Looks like: " + LookName(wears) : "Own look";
                        SetTooltip(cell, ItemName(item), text);
                        ItemDrop.ItemData captured = item;
                        // A click makes this item the selection and redraws both the row and the
                        // grid without recollecting the worn items.
                        cell.m_button.onClick.AddListener(() => { _selected = captured; RebuildSlots(); RebuildLooks(); });
                }
        }

        private void RebuildLooks()
        {
                _shownLooks.Clear();
                if (_gridContent == null) return;
                Clear(_gridContent);
                ItemDrop.ItemData item = _selected;
                // With nothing selected, the grid is emptied and scrolled to the top; the hint
                // keeps whatever text it last had.
                if (item == null)
                {
                        _infoText.text = "Equip an armor piece or a weapon to give it a look.";
                        SetGridHeight(0);
                        return;
                }
                string wears = GetLook(item);
                _infoText.text = "<b>" + ItemName(item) + "</b>   " + (wears != null ? "looks like " + LookName(wears) : "own look");
                // The hint depends on both the Looks and ApplyToAllOfKind settings, which is why
                // their change handlers call RebuildLooks.
                _hintText.text = (_cfgLooks.Value == LookSource.Found ? "Looks of items you have found. Stats stay the item's own." : "All items of this kind. Stats stay the item's own.")
                                 + (_cfgAllOfKind.Value ? " A click dresses every item of this kind you carry." : "");
                // Looks returns Own look first, then Hidden where the slot allows it, then the
                // other looks sorted by name.
                List<LookEntry> looks = Looks(item);
                for (int i = 0; i < looks.Count; i++)
                {
                        LookEntry look = looks[i];
                        // Cells fill rows of eight from left to right; index 10, for example,
                        // lands in column 2 of row 1, at (2*_cell, -_cell).
                        InventoryElement cell = MakeCell(_gridContent, new Vector2((i % 8) * _cell, -(i / 8) * _cell));
                        if (cell == null) continue;
                        SetIcon(cell, look.Icon, look.Dim);
                        // The mark goes on the entry whose value equals the stored look; with no
                        // stored look, both are null, so Own look is marked.
                        SetShown(cell.m_selected, look.Value == wears);
                        SetTooltip(cell, look.Name, look.Value == null ? "The item's own look." : look.Value == HiddenValue ? "Not shown on the character." : "Click to wear this look.");
                        _shownLooks.Add(look.Value);
                        LookEntry captured = look;
                        ItemDrop.ItemData target = item;
                        // A click stores the look and redraws both rows so the new icon and mark
                        // show; the grid keeps its scroll, as its contents stay the same.
                        cell.m_button.onClick.AddListener(() => { Vector2 scrolled = _gridContent.anchoredPosition; PutOn(target, captured.Value); RebuildSlots(); RebuildLooks(); _gridContent.anchoredPosition = scrolled; });
                }
                // The row count is rounded up, so 17 looks give (17 + 7) / 8 = 3 rows.
                // SetGridHeight also scrolls back to the top, which the click handler undoes by
                // restoring the saved position.
                SetGridHeight((looks.Count + 7) / 8);
        }

        /// <summary>Where ButtonPlace says: beside the inventory panel's top
        /// right corner, or just left of the minimap.</summary>
        private void PlaceButton()
        {
                if (_button == null || _uiGui == null) return;
                if (_cfgButtonPlace.Value == ButtonPlace.Inventory)
                {
                        // The button is parented to the player panel and anchored at its top-right
                        // corner with a top-left pivot, so it starts 8 units right of that corner,
                        // plus ButtonOffset.
                        _button.SetParent(_uiGui.m_player, false);
                        _button.anchorMin = _button.anchorMax = new Vector2(1f, 1f);
                        _button.pivot = new Vector2(0f, 1f);
                        _button.anchoredPosition = new Vector2(8f, 0f) + _cfgButtonOffset.Value;
                        return;
                }
                // In the minimap place, the button is parented to the inventory root with a center
                // anchor and a top-right pivot.
                RectTransform root = _uiGui.m_inventoryRoot as RectTransform;
                if (root == null) return;
                _button.SetParent(root, false);
                _button.anchorMin = _button.anchorMax = new Vector2(0.5f, 0.5f);
                _button.pivot = new Vector2(1f, 1f); // right edge, just left of the minimap
                // The small minimap's corners are used only while it is shown; Unity's
                // GetWorldCorners lists bottom-left, top-left, top-right, bottom-right, so index 1
                // is the top-left.
                RectTransform minimap = Minimap.instance != null && Minimap.instance.m_smallRoot != null ? Minimap.instance.m_smallRoot.transform as RectTransform : null;
                Vector2 spot;
                if (minimap != null && minimap.gameObject.activeInHierarchy)
                {
                        Vector3[] corners = new Vector3[4];
                        minimap.GetWorldCorners(corners);
                        spot = (Vector2)root.InverseTransformPoint(corners[1]) + new Vector2(-12f, 0f); // top-left corner
                }
                else spot = new Vector2(root.rect.xMax - 12f, root.rect.yMax - 12f);
                // InverseTransformPoint and rect give points relative to the root's pivot, while
                // anchoredPosition is measured from the center anchor; subtracting rect.center
                // converts the first into the second.
                _button.anchoredPosition = spot - root.rect.center + _cfgButtonOffset.Value;
        }

        /// <summary>The window sits beside the inventory panel's top right
        /// corner, moved by PanelOffset.</summary>
        private void PlacePanel()
        {
                if (_panel == null || _uiGui == null) return;
                RectTransform root = _panel.parent as RectTransform;
                if (root == null) return;
                Vector3[] corners = new Vector3[4];
                _uiGui.m_player.GetWorldCorners(corners);
                Vector2 spot = root.InverseTransformPoint(corners[2]); // top-right corner of the panel
                float right = 8f;
                // When the button also sits beside the panel, the window moves further right to
                // clear it: 8 + 8 + offset x + button width, for example 16 + 0 + 110 = 134 for a
                // 110 wide button.
                if (_cfgButtonPlace.Value == ButtonPlace.Inventory && _button != null) right += 8f + _cfgButtonOffset.Value.x + _button.rect.width;
                // The same center conversion as PlaceButton is used here; PanelOffset, which
                // dragging accumulates, is added last.
                _panel.anchoredPosition = spot - root.rect.center + new Vector2(right, 0f) + _cfgPanelOffset.Value;
        }

        private void SetGridHeight(int rows)
        {
                if (_gridContent == null) return;
                // The content is rows * _cell tall, and resetting its position shows the grid from
                // its top.
                _gridContent.sizeDelta = new Vector2(_gridContent.sizeDelta.x, rows * _cell);
                _gridContent.anchoredPosition = Vector2.zero;
        }

        private InventoryElement MakeCell(RectTransform parent, Vector2 pos)
        {
                // Cells are clones of the inventory's slot prefab, so they bring along its frame,
                // button, tooltip and selection mark.
                GameObject prefab = _uiGui != null ? _uiGui.m_playerGrid.m_elementPrefab : null;
                if (prefab == null) return null;
                GameObject obj = UnityEngine.Object.Instantiate(prefab, parent, false);
                obj.name = "Cell";
                obj.SetActive(true);
                RectTransform rt = (RectTransform)obj.transform;
                rt.anchorMin = rt.anchorMax = new Vector2(0f, 1f);
                rt.pivot = new Vector2(0f, 1f);
                rt.anchoredPosition = pos + new Vector2(3f, -3f); // the 64px slot in its 70px cell
                InventoryElement cell = obj.GetComponent<InventoryElement>();
                // A clone without a button or icon is destroyed and null is returned; callers then
                // skip that entry.
                if (cell == null || cell.m_button == null || cell.m_icon == null) { UnityEngine.Object.Destroy(obj); return null; }
                // Extras on their own child objects are switched off, while those on the cell root
                // or the icon object are only disabled, so the cell and its icon stay visible.
                GameObject keep = cell.m_icon.gameObject;
                HideExtra(cell.m_amount, obj, keep);
                HideExtra(cell.m_quality, obj, keep);
                HideExtra(cell.m_durability, obj, keep);
                HideExtra(cell.m_queued, obj, keep);
                HideExtra(cell.m_noteleport, obj, keep);
                HideExtra(cell.m_food, obj, keep);
                HideExtra(cell.m_equiped, obj, keep);
                HideExtra(cell.m_dropFocus, obj, keep);
                SetShown(cell.m_selected, false);
                // A child named binding, when the prefab has one, is hidden as well.
                Transform binding = obj.transform.Find("binding");
                if (binding != null) binding.gameObject.SetActive(false);
                // A fresh click event drops any listeners the clone carried, so the only handler
                // is the one the caller adds.
                cell.m_button.onClick = new Button.ButtonClickedEvent();
                cell.m_button.interactable = true;
                return cell;
        }

        private static void SetIcon(InventoryElement cell, Sprite icon, bool dim)
        {
                // A null sprite disables the image rather than drawing an empty one; dim sets the
                // alpha to 0.3, which is used for Hidden.
                cell.m_icon.enabled = icon != null;
                cell.m_icon.sprite = icon;
                cell.m_icon.color = dim ? new Color(1f, 1f, 1f, 0.3f) : Color.white;
        }

        private static void SetTooltip(InventoryElement cell, string topic, string text)
        {
                // Cells without a tooltip component simply show no tooltip.
                if (cell.m_tooltip == null) return;
                cell.m_tooltip.m_topic = topic;
                cell.m_tooltip.m_text = text;
        }

        private static RectTransform MakeButton(InventoryGui gui, Transform parent, string label, Action onClick)
        {
                Button take = gui.m_takeAllButton;
                GameObject obj;
                // The take-all button is cloned so the new button matches the game's style;
                // without it, a plain 110 by 32 image button is built instead.
                if (take != null)
                {
                        obj = UnityEngine.Object.Instantiate(take.gameObject, parent, false);
                        // the clone must not answer the original's gamepad key
                        foreach (UIGamePad pad in obj.GetComponentsInChildren<UIGamePad>(true)) UnityEngine.Object.Destroy(pad);
                }
                else
                {
                        obj = new GameObject("Button", typeof(RectTransform), typeof(Image), typeof(Button));
                        obj.transform.SetParent(parent, false);
                        obj.GetComponent<Image>().color = new Color(0.3f, 0.25f, 0.2f, 0.9f);
                        ((RectTransform)obj.transform).sizeDelta = new Vector2(110f, 32f);
                }
                // The label X produces a name ending in Close, and any other label a name ending
                // in Button.
                obj.name = Name + (label == "X" ? "Close" : "Button");
                obj.SetActive(true);
                Button button = obj.GetComponent<Button>();
                // The clone's listeners are replaced, so a click runs only onClick and not the
                // take-all action; the label goes into the first text child, if there is one.
                button.onClick = new Button.ButtonClickedEvent();
                button.onClick.AddListener(() => onClick());
                button.interactable = true;
                TMP_Text text = obj.GetComponentInChildren<TMP_Text>(true);
                if (text != null) text.text = label;
                return (RectTransform)obj.transform;
        }

        private static RectTransform MakeRect(Transform parent, string name, Vector2 pos, Vector2 size)
        {
                GameObject obj = new GameObject(name, typeof(RectTransform));
                obj.layer = parent.gameObject.layer;
                RectTransform rt = (RectTransform)obj.transform;
                rt.SetParent(parent, false);
                // With a top-left anchor and pivot, pos is the offset of the top-left corner from
                // the parent's top-left, and a negative y moves down.
                rt.anchorMin = rt.anchorMax = new Vector2(0f, 1f);
                rt.pivot = new Vector2(0f, 1f);
                rt.anchoredPosition = pos;
                rt.sizeDelta = size;
                return rt;
        }

        private static TextMeshProUGUI MakeText(Transform parent, string name, TMP_Text sample, float fontSize, Vector2 pos, Vector2 size)
        {
                RectTransform rt = MakeRect(parent, name, pos, size);
                TextMeshProUGUI text = rt.gameObject.AddComponent<TextMeshProUGUI>();
                // Without a sample, the component keeps the font it started with.
                if (sample != null) { text.font = sample.font; text.fontSharedMaterial = sample.fontSharedMaterial; }
                text.fontSize = fontSize;
                text.color = new Color(1f, 0.93f, 0.8f);
                text.alignment = TextAlignmentOptions.Center;
                // Text stays on one line and is cut with an ellipsis; raycasts are off, so text
                // never catches clicks or drags meant for what lies under it.
                text.textWrappingMode = TextWrappingModes.NoWrap;
                text.overflowMode = TextOverflowModes.Ellipsis;
                text.raycastTarget = false;
                return text;
            }

        /// <summary>The window covers the inventory panel, so it copies the
        /// panel's own nine-sliced backdrop.</summary>
        private static void CopyBackground(Image target, RectTransform from)
        {
                // The largest image with a sprite under the panel, measured by rect area, is taken
                // as the panel's backdrop.
                Image best = null;
                float bestArea = 0f;
                foreach (Image image in from.GetComponentsInChildren<Image>(true))
                {
                        if (image.sprite == null) continue;
                        float area = image.rectTransform.rect.width * image.rectTransform.rect.height;
                        if (area > bestArea) { bestArea = area; best = image; }
                }
                // When no sprite image is found, a flat dark fill is used instead.
                if (best == null) { target.color = new Color(0.12f, 0.11f, 0.1f, 0.94f); return; }
                target.sprite = best.sprite;
                target.type = best.type;
                target.material = best.material;
                target.pixelsPerUnitMultiplier = best.pixelsPerUnitMultiplier;
                Color c = best.color;
                // Alpha is raised to at least 0.92 so the inventory behind barely shows through;
                // the other colour channels are copied as they are.
                c.a = Mathf.Max(c.a, 0.92f);
                target.color = c;
            }

        private static void Clear(Transform parent)
        {
                // Children are destroyed from the last to the first; the destruction itself
                // happens at frame end.
                for (int i = parent.childCount - 1; i >= 0; i--) UnityEngine.Object.Destroy(parent.GetChild(i).gameObject);
        }

        /// <summary>Keeps only the cell's own frame of a slot clone.</summary>
        private static void HideExtra(Component c, GameObject root, GameObject keep)
        {
                if (c == null) return;
                // A part on its own child object is deactivated; a part on the cell root or the
                // icon object cannot be deactivated without hiding them, so only the component is
                // disabled.
                if (c.gameObject != root && c.gameObject != keep) { c.gameObject.SetActive(false); return; }
                Behaviour b = c as Behaviour;
                if (b != null) b.enabled = false;
        }

        private static void SetShown(object o, bool on)
        {
                // Accepts a GameObject, a Behaviour or another Component: a GameObject or
                // non-Behaviour component toggles the active state, while a Behaviour toggles only
                // its enabled flag.
                if (o == null) return;
                GameObject go = o as GameObject;
                if (go != null) { go.SetActive(on); return; }
                Behaviour b = o as Behaviour;
                if (b != null) { b.enabled = on; return; }
                Component c = o as Component;
                if (c != null) c.gameObject.SetActive(on);
        }

        // --- layout mods -------------------------------------------------------
        // HudLayout is an optional plugin, so it is reached by reflection;
        // without it the button and the window stay where the config puts them.

        private static void RegisterWithHudLayout(RectTransform button, RectTransform window)
        {
                try
                {
                        // An assembly-qualified lookup returns null when that assembly is not
                        // loaded, and registration is then skipped.
                        Type api = Type.GetType("HudLayout.HudLayoutApi, HudLayout");
                        if (api == null) return;
                        MethodInfo method = null;
                        // Only a public static Register(string, RectTransform, string) is
                        // accepted; any other overload is ignored.
                        foreach (MethodInfo m in api.GetMethods(BindingFlags.Public | BindingFlags.Static))
                        {
                                if (m.Name != "Register") continue;
                                ParameterInfo[] ps = m.GetParameters();
                                if (ps.Length == 3 && ps[0].ParameterType == typeof(string) && ps[1].ParameterType == typeof(RectTransform) && ps[2].ParameterType == typeof(string)) { method = m; break; }
                        }
                        if (method == null) return;
                        // Each object is registered under its own id and display label.
                        if (button != null) method.Invoke(null, new object[] { "Glamour.Button", button, "Glamour button" });
                        if (window != null) method.Invoke(null, new object[] { "Glamour.Window", window, "Glamour window" });
                }
                catch (Exception e)
                {
                        // Any reflection or registration error is logged once through Fail, so
                        // building the UI carries on.
                        if (_instance != null) _instance.Fail("HudLayout", e);
                }
        }

        /// <summary>The window follows a mouse drag and keeps the place in
        /// PanelOffset.</summary>
        private void SavePanelOffset(Vector2 delta)
        {
                // Adds the drag distance to the setting, so the window reopens where it was
                // dropped relative to its default place.
                _cfgPanelOffset.Value += delta;
        }

        /// <summary>
        /// One grid entry: Value is what PutOn stores (null for Own look, HiddenValue for Hidden),
        /// Name is the tooltip title and sort key, and Dim fades the icon.
        /// </summary>
        private sealed class LookEntry
        {
                public string Value;
                public string Name;
                public Sprite Icon;
                public bool Dim;
        }
        /// <summary>The floating window: drag it to move it.</summary>
        private sealed class DragHandle : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
        {
                public GlamourPlugin Owner;
                private Vector2 _start;

                public void OnBeginDrag(PointerEventData e)
                {
                        // The start position is kept so that the end of the drag can report the
                        // total distance moved.
                        _start = ((RectTransform)transform).anchoredPosition;
                }

                public void OnDrag(PointerEventData e)
                {
                        Canvas canvas = GetComponentInParent<Canvas>();
                        // PointerEventData.delta is in screen pixels; dividing by the canvas scale
                        // factor gives canvas units, so 20 pixels at scale 2 move the window 10
                        // units.
                        float scale = canvas != null && canvas.scaleFactor > 0f ? canvas.scaleFactor : 1f;
                        ((RectTransform)transform).anchoredPosition += e.delta / scale;
                }

                public void OnEndDrag(PointerEventData e)
                {
                        // The total move goes into PanelOffset, so PlacePanel puts the window back
                        // in the same place the next time it opens.
                        if (Owner != null) Owner.SavePanelOffset(((RectTransform)transform).anchoredPosition - _start);
                }
        }
    }
}
