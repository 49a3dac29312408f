using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx.Configuration;
using Example;
using HudLayout;
using UnityEngine;
using Xunit;

// Harmony patches are process-wide, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Glamour.Tests
{
    /// <summary>Each test builds the scene and loads the plug-in as the example does, acts as the
    /// player and the host would, reads what the game stand-in keeps, and unloads the plug-in.</summary>
    public sealed class GlamourTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so each test gets its own Host.
        /// </summary>
        private readonly Host _host = new Host(new StringWriter());

        public GlamourTests()
        {
                _host.Load();
        }

        /// <summary>
        /// Runs "unload" after each test; the first test shows that the worn models are the items'
        /// own again after it.
        /// </summary>
        public void Dispose()
        {
                _host.Run("unload");
        }

        private VisEquipment Vis
        {
                get { return _host.Player.GetComponent<VisEquipment>(); }
        }

        /// <summary>
        /// The VisEquipment model fields keep the stable hash of a prefab name, which Host.Rendered
        /// turns back into a name.
        /// </summary>
        private static int Hash(string prefab)
        {
                return prefab.GetStableHashCode();
        }

        /// <summary>Picks an item up, with a look already saved in it when given.</summary>
        private ItemDrop.ItemData Carry(string prefab, string look = null, int style = 0)
        {
                ItemDrop.ItemData item = _host.Player.Pickup(ObjectDB.instance.GetItemPrefab(prefab), style);
                // Writes the look straight into the item, without going through the window.
                if (look != null) item.m_customData[GlamourPlugin.Guid] = look;
                return item;
        }

        private ItemDrop.ItemData Wear(string prefab, string look = null, int style = 0)
        {
                ItemDrop.ItemData item = Carry(prefab, look, style);
                _host.Player.EquipItem(item);
                return item;
        }

        private void Run(params string[] lines)
        {
                foreach (string line in lines) _host.Run(line);
        }

        private ConfigEntry<T> Setting<T>(string key)
        {
                // The cast must match the entry's type, and First throws when no entry has the
                // key.
                return (ConfigEntry<T>)_host.Plugin.Config.First(pair => pair.Key.Key == key).Value;
        }

        private static string Look(ItemDrop.ItemData item)
        {
                string value;
                // Null means no look is stored; choosing "Own look" removes the key.
                return item.m_customData.TryGetValue(GlamourPlugin.Guid, out value) ? value : null;
        }

        /// <summary>The tooltip topics of a row of the window's cells: "Slots" or "Content".</summary>
        private List<string> Cells(string row)
        {
                Transform t = _host.Find(row).transform;
                // Topics are listed by child index, so position N here is the cell that "click
                // look N" or "click slot N" hits.
                return Enumerable.Range(0, t.childCount).Select(i => t.GetChild(i).GetComponent<InventoryElement>().m_tooltip.m_topic).ToList();
        }

        private static Vector3[] Corners(GameObject obj)
        {
                Vector3[] corners = new Vector3[4];
                ((RectTransform)obj.transform).GetWorldCorners(corners);
                return corners;
        }

        // --- one test a job ----------------------------------------------------

        [Fact]
        public void LoadedPluginDressesSavedLooksAndUnloadingRestoresOwnModels()
        {
                ItemDrop.ItemData helmet = Wear("HelmetA", "HelmetB");
                Run("open");
                Assert.Equal(Hash("HelmetB"), Vis.m_helmetItem);
                Assert.NotNull(_host.Find("GlamourButton"));

                // Unequipping and equipping again makes the game redraw with the plug-in gone. The
                // saved look stays in the item's data, as the next assertion shows.
                Run("unload", "unequip HelmetA", "equip HelmetA");
                Assert.Equal(Hash("HelmetA"), Vis.m_helmetItem);
                Assert.Null(_host.Find("GlamourButton"));
                Assert.Equal("HelmetB", Look(helmet));
        }

        [Fact]
        public void LocalPlayerWearsLooksStylesAndHidden()
        {
                Wear("HelmetA", "HelmetB");
                Wear("ShieldA", "ShieldA|1");
                Wear("CapeA", "-");
                // Nothing is run between the equips and these checks, so the looks take effect at
                // equip time without a frame.
                Assert.Equal(Hash("HelmetB"), Vis.m_helmetItem);
                Assert.Equal(Hash("ShieldA"), Vis.m_leftItem);
                Assert.Equal(1, Vis.m_leftItemVariant);
                Assert.Equal(0, Vis.m_shoulderItem);
        }

        [Fact]
        public void TooltipNamesTheLook()
        {
                ItemDrop.ItemData item = Carry("CapeA", "CapeA|2");
                // The stored style 2 is shown as style 3, counting from one.
                Assert.EndsWith("Look: Deer cape (style 3)</color>", ItemDrop.ItemData.GetTooltip(item, 1, false));
        }

        [Fact]
        public void GlamourButtonOpensWindowWithWornGearAndLooks()
        {
                Run("give HelmetA", "give SwordA", "equip HelmetA", "equip SwordA", "open", "click glamour");
                Assert.True(_host.Find("Glamour").activeInHierarchy);
                List<string> slots = Cells("Slots");
                // Seven slots, with the helmet first and the right-hand weapon last; the look list
                // always starts with "Own look".
                Assert.Equal(7, slots.Count);
                Assert.Equal("Leather cap", slots[0]);
                Assert.Equal("Iron sword", slots[6]);
                Assert.Equal("Own look", Cells("Content")[0]);

                Run("click close");
                Assert.False(_host.Find("Glamour").activeInHierarchy);
        }

        [Fact]
        public void ClickingALookStoresItAndOwnLookRemovesIt()
        {
                Run("give HelmetA", "give HelmetB", "equip HelmetA", "open", "click glamour");
                ItemDrop.ItemData helmet = _host.Player.GetInventory().GetAllItems()[0];
                // For a helmet the list is Own look, Hidden and then the carried looks, so index 2
                // is HelmetB.
                Assert.Equal("Bronze helmet", Cells("Content")[2]);

                // Scrolled down, as the scroll wheel leaves the grid: a click keeps it there.
                RectTransform grid = (RectTransform)_host.Find("Content").transform;
                grid.anchoredPosition = new Vector2(0f, 64f);
                Run("click look 2");
                Assert.Equal("HelmetB", Look(helmet));
                Assert.Equal(Hash("HelmetB"), Vis.m_helmetItem);
                Assert.Equal(new Vector2(0f, 64f), grid.anchoredPosition);

                Run("click look 0");
                // Look 0, "Own look", removes the stored key and brings the helmet's own model
                // back.
                Assert.Null(Look(helmet));
                Assert.Equal(Hash("HelmetA"), Vis.m_helmetItem);
        }

        [Fact]
        public void DraggingTheWindowMovesItAndAddsToPanelOffset()
        {
                Run("give HelmetA", "open", "click glamour");
                // Corner 1 is the top-left corner. The two drags add up to (30 + 5, -20 + 5) =
                // (35, -15), and PanelOffset grows by the same amount.
                Vector3 before = Corners(_host.Find("Glamour"))[1];
                Run("drag 30 -20", "drag 5 5");
                Vector3 after = Corners(_host.Find("Glamour"))[1];
                Assert.Equal(new Vector2(35f, -15f), new Vector2(after.x - before.x, after.y - before.y));
                Assert.Equal(new Vector2(35f, -15f), Setting<Vector2>("PanelOffset").Value);
        }

        [Fact]
        public void TurningEnabledOffRedressesAtOnce()
        {
                Wear("HelmetA", "HelmetB");
                // Each Run includes one frame, so the change must show within that frame.
                Run("set Enabled false");
                Assert.Equal(Hash("HelmetA"), Vis.m_helmetItem);
                Run("set Enabled true");
                Assert.Equal(Hash("HelmetB"), Vis.m_helmetItem);
        }

        [Fact]
        public void ButtonAndWindowRegisterWithHudLayout()
        {
                Run("open");
                // Single asserts exactly one registration for each id among those with a target.
                List<HudLayoutApi.Registration> mine = HudLayoutApi.Registrations.Where(r => r.Target != null).ToList();
                Assert.Equal(_host.Find("GlamourButton").transform, mine.Single(r => r.Id == "Glamour.Button").Target);
                Assert.Equal(_host.Find("Glamour").transform, mine.Single(r => r.Id == "Glamour.Window").Target);
        }

        // --- the rules the jobs rest on -------------------------------------

        [Fact]
        public void HiddenOnlyHidesHelmetCapeUtilityAndTrinket()
        {
                foreach (string prefab in new[] { "HelmetA", "CapeA", "BeltA", "TrinketA", "ChestA", "SwordA" }) Wear(prefab, "-");
                Assert.Equal(0, Vis.m_helmetItem);
                Assert.Equal(0, Vis.m_shoulderItem);
                Assert.Equal(0, Vis.m_utilityItem);
                Assert.Equal("", Vis.m_trinketItem);
                Assert.Equal(Hash("ChestA"), Vis.m_chestItem);
                Assert.Equal(Hash("SwordA"), Vis.m_rightItem);

                // The window agrees with the models: the look list for slot 1 offers no Hidden
                // entry.
                Run("open", "click glamour", "click slot 1");
                Assert.DoesNotContain("Hidden", Cells("Content"));
        }

        [Fact]
        public void WeaponsOffKeepsHandGearOwnLook()
        {
                Wear("SwordA", "SwordB");
                Wear("HelmetA", "HelmetB");
                Assert.Equal(Hash("SwordB"), Vis.m_rightItem);
                // Only hand gear loses its look; the helmet keeps HelmetB.
                Run("set Weapons false");
                Assert.Equal(Hash("SwordA"), Vis.m_rightItem);
                Assert.Equal(Hash("HelmetB"), Vis.m_helmetItem);
        }

        [Fact]
        public void LookOfAGoneItemFallsBackToOwnModel()
        {
                // The look names a prefab that ObjectDB does not have, so the helmet shows its own
                // model and the tooltip marks the look as missing.
                ItemDrop.ItemData helmet = Wear("HelmetA", "RemovedHelmet");
                Assert.Equal(Hash("HelmetA"), Vis.m_helmetItem);
                Assert.Contains("Look: RemovedHelmet (missing)", ItemDrop.ItemData.GetTooltip(helmet, 1, false));
        }

        [Fact]
        public void AnotherPlayerIsNotDressed()
        {
                // This player is never made the local player, so its stored look is not drawn.
                Player other = new GameObject("Other", typeof(VisEquipment), typeof(Player)).GetComponent<Player>();
                ItemDrop.ItemData helmet = other.Pickup(ObjectDB.instance.GetItemPrefab("HelmetA"), 0);
                helmet.m_customData[GlamourPlugin.Guid] = "HelmetB";
                other.EquipItem(helmet);
                Assert.Equal(Hash("HelmetA"), other.GetComponent<VisEquipment>().m_helmetItem);
        }

        [Fact]
        public void LooksOfferedFollowKindGripAndSource()
        {
                ObjectDB.instance.Add("HelmetC", "$item_trinketa", ItemDrop.ItemData.ItemType.Helmet);
                Run("give SwordA", "give SwordB", "give KnifeA", "give HelmetC", "equip SwordA", "open", "click glamour");
                // Only the carried sword of the same kind is offered. The knife and HelmetC are
                // left out, and no Hidden entry appears for a sword.
                Assert.Equal(new[] { "Own look", "Bronze sword" }, Cells("Content"));

                Run("unequip SwordA", "give HelmetA", "equip HelmetA");
                // By default only carried items are offered; Looks All adds HelmetB from the
                // database, which is not carried.
                Assert.Equal(new[] { "Own look", "Hidden", "Amber charm" }, Cells("Content"));
                Run("set Looks All");
                Assert.Equal(new[] { "Own look", "Hidden", "Amber charm", "Bronze helmet" }, Cells("Content"));

                Run("give CapeA 1", "equip CapeA", "click slot 3");
                // The cape is worn in style index 1, shown as style 2, so the list offers its
                // other styles 1 and 3 but not the one it already wears.
                Assert.Equal(new[] { "Own look", "Hidden", "Deer cape (style 1)", "Deer cape (style 3)" }, Cells("Content"));
        }

        [Fact]
        public void FishingRodsKeepTheirOwnLook()
        {
                // A second rod of the same kind and animation is still not offered as a look.
                ObjectDB.instance.Add("FishingRodB", "$item_fishingrod", ItemDrop.ItemData.ItemType.Tool, ItemDrop.ItemData.AnimationState.FishingRod);
                Run("give FishingRod", "give FishingRodB", "equip FishingRod", "open", "click glamour");
                Assert.Equal(new[] { "Own look" }, Cells("Content"));
        }

        [Fact]
        public void ApplyToAllOfKindDressesEveryCarriedItemOfTheKind()
        {
                Run("set ApplyToAllOfKind true", "give HelmetA", "give HelmetB", "give ChestA", "give HelmetA", "equip HelmetA", "open", "click glamour");
                List<ItemDrop.ItemData> items = _host.Player.GetInventory().GetAllItems();
                // Items are HelmetA (worn), HelmetB, ChestA and HelmetA. Choosing HelmetB dresses
                // both HelmetA items and clears HelmetB's own look, since that would be HelmetB
                // itself; the chest is left alone.
                items[1].m_customData[GlamourPlugin.Guid] = "HelmetA";

                Run("click look 2");
                Assert.Equal(new[] { "HelmetB", null, null, "HelmetB" }, items.Select(Look));
                Assert.Equal(Hash("HelmetB"), Vis.m_helmetItem);
        }

        [Fact]
        public void ButtonSitsLeftOfMinimapOrBesideThePanel()
        {
                Run("open");
                Vector3 minimapTopLeft = Corners(Minimap.instance.m_smallRoot)[1];
                Vector3 buttonTopRight = Corners(_host.Find("GlamourButton"))[2];
                // By default the button's top-right corner sits 12 left of the minimap's top-left
                // corner, at the same height.
                Assert.Equal(new Vector2(minimapTopLeft.x - 12f, minimapTopLeft.y), (Vector2)buttonTopRight);

                Run("set ButtonPlace Inventory", "set ButtonOffset 4,-2");
                Vector3 panelTopRight = Corners(_host.Gui.m_player.gameObject)[2];
                Vector3 buttonTopLeft = Corners(_host.Find("GlamourButton"))[1];
                // Placed by the inventory, the button's top-left corner lands 12 right of the
                // panel's top-right corner and 2 below it.
                Assert.Equal(new Vector2(panelTopRight.x + 12f, panelTopRight.y - 2f), (Vector2)buttonTopLeft);
        }
    }
}
