// Stand-in for the game's screens: the inventory screen (InventoryGui with its player panel, slot
// grid and Take All button, built in code), the slot element, tooltips, the gamepad hint and the
// minimap. Written from what the plug-in touches; nothing is drawn.
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>The inventory screen. Its parts are built in Awake, inside the object's own
/// rectangle, which is stretched over its parent (the screen's canvas).</summary>
public class InventoryGui : MonoBehaviour
{
    public static InventoryGui instance;

    /// <summary>Everything the open inventory shows; closing hides it.</summary>
    public Transform m_inventoryRoot;
    /// <summary>The player's inventory panel.</summary>
    public RectTransform m_player;
    public InventoryGrid m_playerGrid;
    public Button m_takeAllButton;

    public static bool IsVisible()
    {
            return instance != null && instance.m_inventoryRoot.gameObject.activeInHierarchy;
    }

    public void Show()
    {
            m_inventoryRoot.gameObject.SetActive(true);
    }

    public void Hide()
    {
            m_inventoryRoot.gameObject.SetActive(false);
    }

    protected void Awake()
    {
            instance = this;
            GameUi.Stretch((RectTransform)transform);
            RectTransform root = GameUi.Child<RectTransform>(transform, "root");
            GameUi.Stretch(root);
            root.gameObject.SetActive(false);
            m_inventoryRoot = root;

            m_player = GameUi.Child<RectTransform>(root, "Player");
            m_player.anchoredPosition = new Vector2(-250f, 150f);
            m_player.sizeDelta = new Vector2(560f, 300f);
            Image backdrop = GameUi.Child<Image>(m_player, "Bkg");
            GameUi.Stretch(backdrop.rectTransform);
            backdrop.sprite = new Sprite { name = "panel_bkg" };
            backdrop.type = Image.Type.Sliced;
            backdrop.color = new Color(1f, 1f, 1f, 0.85f);

            m_playerGrid = GameUi.Child<InventoryGrid>(m_player, "PlayerGrid");
            m_playerGrid.m_elementPrefab = MakeElementPrefab();

            m_takeAllButton = GameUi.Child<Button>(root, "TakeAll");
            ((RectTransform)m_takeAllButton.transform).sizeDelta = new Vector2(110f, 32f);
            m_takeAllButton.gameObject.AddComponent<Image>();
            m_takeAllButton.gameObject.AddComponent<UIGamePad>();
            TextMeshProUGUI label = GameUi.Child<TextMeshProUGUI>(m_takeAllButton.transform, "Text");
            label.text = "Take all";
            label.font = new TMP_FontAsset { name = "GameFont" };
            label.fontSharedMaterial = new Material { name = "GameFont Material" };
    }

    /// <summary>A 64 by 64 inventory slot with its icon and overlays; not in the scene.</summary>
    private static GameObject MakeElementPrefab()
    {
            GameObject obj = new GameObject("InventoryElement", typeof(RectTransform), typeof(Image), typeof(Button), typeof(UITooltip), typeof(InventoryElement));
            ((RectTransform)obj.transform).sizeDelta = new Vector2(64f, 64f);
            InventoryElement e = obj.GetComponent<InventoryElement>();
            e.m_button = obj.GetComponent<Button>();
            e.m_tooltip = obj.GetComponent<UITooltip>();
            e.m_icon = GameUi.Child<Image>(obj.transform, "icon");
            e.m_amount = GameUi.Child<TextMeshProUGUI>(obj.transform, "amount");
            e.m_quality = GameUi.Child<TextMeshProUGUI>(obj.transform, "quality");
            e.m_durability = GameUi.Child<Image>(obj.transform, "durability");
            e.m_queued = GameUi.Child<Image>(obj.transform, "queued");
            e.m_noteleport = GameUi.Child<Image>(obj.transform, "noteleport");
            e.m_food = GameUi.Child<Image>(obj.transform, "foodicon");
            e.m_equiped = GameUi.Child<Image>(obj.transform, "equiped");
            e.m_dropFocus = GameUi.Child<Image>(obj.transform, "dropFocus");
            e.m_selected = GameUi.Child<Image>(obj.transform, "selected").gameObject;
            GameUi.Child<TextMeshProUGUI>(obj.transform, "binding");
            return obj;
    }
}

/// <summary>A grid of inventory slots, made from the element prefab.</summary>
public class InventoryGrid : MonoBehaviour
{
    public GameObject m_elementPrefab;
}

/// <summary>One inventory slot and its overlays.</summary>
public class InventoryElement : MonoBehaviour
{
    public Button m_button;
    public Image m_icon;
    public TMP_Text m_amount;
    public TMP_Text m_quality;
    public Image m_durability;
    public Image m_queued;
    public Image m_noteleport;
    public Image m_food;
    public Image m_equiped;
    public Image m_dropFocus;
    public GameObject m_selected;
    public UITooltip m_tooltip;
}

/// <summary>The tooltip a UI element shows: a topic and a text.</summary>
public class UITooltip : MonoBehaviour
{
    public string m_topic = "";
    public string m_text = "";
}

/// <summary>The gamepad key that presses a button.</summary>
public class UIGamePad : MonoBehaviour
{
}

/// <summary>The minimap; its small map sits at the screen's top right.</summary>
public class Minimap : MonoBehaviour
{
    public static Minimap instance;

    public GameObject m_smallRoot;

    protected void Awake()
    {
            instance = this;
            GameUi.Stretch((RectTransform)transform);
            RectTransform small = GameUi.Child<RectTransform>(transform, "small");
            small.anchorMin = small.anchorMax = small.pivot = new Vector2(1f, 1f);
            small.anchoredPosition = new Vector2(-10f, -10f);
            small.sizeDelta = new Vector2(200f, 200f);
            m_smallRoot = small.gameObject;
    }
}

/// <summary>Builds the game's UI in code.</summary>
internal static class GameUi
{
    /// <summary>A new child object with a RectTransform and a T.</summary>
    public static T Child<T>(Transform parent, string name) where T : Component
    {
            GameObject obj = new GameObject(name, typeof(RectTransform), typeof(T));
            obj.transform.SetParent(parent, false);
            return obj.GetComponent<T>();
    }

    /// <summary>Fills the parent.</summary>
    public static void Stretch(RectTransform rt)
    {
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = new Vector2(1f, 1f);
            rt.sizeDelta = Vector2.zero;
            rt.anchoredPosition = Vector2.zero;
    }
}
