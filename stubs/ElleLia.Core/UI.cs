// Stand-in for the maker's UI framework (ElleLia.Core.UI, ElleLia.VF.UI) and the game's item list UI
// (ElleLia.VF.Items.Presentation): panel schemes that create controllers on an instance of their view, panel
// elements with named references and runtime elements made from a template, sub-panels by name, the HUD, and the
// item list with its slot pool, tabs, silver and weight texts. Nothing is drawn; the host reads the views.
using System;
using System.Collections.Generic;
using System.Linq;
using ElleLia.Core.Architecture.Data;
using ElleLia.Core.Architecture.Logic;
using ElleLia.Core.UI.Data;
using ElleLia.Core.UI.Logic;
using ElleLia.Core.UI.Presentation;
using ElleLia.VF.Items.Data;
using TMPro;
using UnityEngine;
using Object = UnityEngine.Object;
using UnityEngine.Localization;

namespace ElleLia.Core.UI.Data
{
    [Serializable]
    public class UiElement
    {
        [SerializeField] private RectTransform _transform;
        [SerializeField] private RectTransform _template;
        private List<RectTransform> _runtimeElements;

        public UiElement(RectTransform p_transform, RectTransform p_template = null)
        {
            _transform = p_transform;
            _template = p_template;
        }

        public RectTransform Transform => _transform;
        public List<RectTransform> RuntimeElements => _runtimeElements ??= new List<RectTransform>();

        /// <summary>The component T of the element's descendant with that name.</summary>
        public T GetReference<T>(string p_name) => Find(_transform, p_name).GetComponent<T>();

        public RectTransform AddRuntimeElement()
        {
            RectTransform l_element = Object.Instantiate(_template, _transform);
            l_element.gameObject.name = _template.gameObject.name;
            l_element.gameObject.SetActive(true);
            RuntimeElements.Add(l_element);
            return l_element;
        }

        public void DestroyRuntimeElement(RectTransform p_element)
        {
            RuntimeElements.Remove(p_element);
            Object.Destroy(p_element.gameObject);
        }

        public void DestroyAllRuntimeElements()
        {
            foreach (var l_element in RuntimeElements.ToList())
                DestroyRuntimeElement(l_element);
        }

        private static Transform Find(Transform p_parent, string p_name)
        {
            foreach (var l_child in p_parent.Children)
            {
                var l_found = l_child.gameObject.name == p_name ? l_child : Find(l_child, p_name);
                if (l_found != null)
                    return l_found;
            }

            return null;
        }
    }
}

namespace ElleLia.Core.UI.Presentation
{
    public class PanelReferences : MonoBehaviour
    {
        [SerializeField] private UiElement[] _panelElements = new UiElement[0];

        public UiElement[] PanelElements => _panelElements;
    }
}

namespace ElleLia
{
    /// <summary>In the root namespace: the trade item list names it without importing ElleLia.Core.UI.Logic.</summary>
    public struct PanelControllerBaseData
    {
        public PanelReferences References;
        public ISceneContainer SceneContainer;
    }
}

namespace ElleLia.Core.UI.Logic
{
    public abstract class PanelControllerSchemeSO : ScriptableObject
    {
        [SerializeField] private GameObject _view;

        public GameObject View => _view;

        public abstract PanelController CreatePanelController(ref PanelControllerBaseData p_baseData);
    }

    public abstract class PanelController
    {
        public PanelReferences PanelReferences { get; }
        public ISceneContainer SceneContainer { get; }
        public Dictionary<string, PanelController> SubPanels { get; } = new();
        public bool IsActive { get; private set; }
        public static bool IsCursorAvailable { get; private set; }

        protected PanelController(ref PanelControllerBaseData p_baseData)
        {
            PanelReferences = p_baseData.References;
            SceneContainer = p_baseData.SceneContainer;
        }

        public virtual void OnStart()
        {
        }

        public virtual void OnDispose()
        {
        }

        public virtual void PreActivationLogic()
        {
        }

        public virtual void ActivationLogic()
        {
        }

        public virtual void PreDeactivationLogic()
        {
        }

        public virtual void DeactivationLogic()
        {
        }

        public void ShowHidePanel(bool p_show, bool changePageAlone = false) => ShowHidePanel(p_show, 0f);

        public void ShowHidePanel(bool p_show, float p_time, bool addToOpenedPages = true)
        {
            if (IsActive == p_show)
                return;

            if (p_show)
            {
                PreActivationLogic();
                IsActive = true;
                PanelReferences.gameObject.SetActive(true);
                ActivationLogic();
            }
            else
            {
                PreDeactivationLogic();
                IsActive = false;
                PanelReferences.gameObject.SetActive(false);
                DeactivationLogic();
            }
        }

        protected void SetCursorAvailability(bool p_available) => IsCursorAvailable = p_available;
    }

    public interface IUiSceneManager
    {
        T GetPanel<T>() where T : PanelController;
    }

    /// <summary>Creates each scheme's panel on an instance of its view (sub-panels inside it, by name), then starts them.</summary>
    public class UiSceneManager : LogicManager<ISceneContainer>, IUiSceneManager
    {
        private readonly PanelControllerSchemeSO[] _schemes;
        private readonly List<PanelController> _panels = new();

        public IReadOnlyList<PanelController> Panels => _panels;

        public UiSceneManager(ISceneContainer p_container, params PanelControllerSchemeSO[] p_schemes) : base(p_container)
        {
            _schemes = p_schemes;
        }

        public void InitializeElement()
        {
            foreach (var l_scheme in _schemes)
                _panels.Add(CreatePanel(l_scheme, null, null));
        }

        public void StartElement()
        {
            foreach (var l_panel in _panels.SelectMany(p_panel => p_panel.SubPanels.Values.Prepend(p_panel)).ToList())
                l_panel.OnStart();
        }

        public void DisposeElement()
        {
            foreach (var l_panel in _panels)
                l_panel.OnDispose();
        }

        public T GetPanel<T>() where T : PanelController => _panels.OfType<T>().FirstOrDefault();

        private PanelController CreatePanel(PanelControllerSchemeSO p_scheme, Transform p_parent, string p_name)
        {
            GameObject l_view = p_parent == null ? Object.Instantiate(p_scheme.View) : Object.Instantiate(p_scheme.View, p_parent);
            l_view.name = p_name ?? p_scheme.View.name;
            l_view.SetActive(false);

            var l_data = new PanelControllerBaseData { References = l_view.GetComponent<PanelReferences>(), SceneContainer = Container };
            var l_panel = p_scheme.CreatePanelController(ref l_data);

            if (p_scheme is VF.UI.Presentation.SubpanelUIControllerSchemeSO l_parentScheme)
            {
                foreach (var l_subPanel in l_parentScheme.SubPanels)
                    l_panel.SubPanels[l_subPanel.Name] = CreatePanel(l_subPanel.Scheme, l_view.transform, l_subPanel.Name);
            }

            return l_panel;
        }
    }
}

namespace ElleLia.VF.UI
{
}

namespace ElleLia.VF.UI.Presentation
{
    public abstract class SubpanelUIControllerSchemeSO : PanelControllerSchemeSO
    {
        [SerializeField] private SubPanel[] _subPanels = new SubPanel[0];

        public SubPanel[] SubPanels => _subPanels;

        [Serializable]
        public class SubPanel
        {
            public string Name;
            public PanelControllerSchemeSO Scheme;
        }
    }

    public class HUDPanelController : PanelController
    {
        public HUDPanelController(ref PanelControllerBaseData p_baseData) : base(ref p_baseData)
        {
        }
    }

    public class HUDPanelControllerSchemeSO : PanelControllerSchemeSO
    {
        public override PanelController CreatePanelController(ref PanelControllerBaseData p_baseData) => new HUDPanelController(ref p_baseData);
    }
}

namespace ElleLia.VF.Items.Presentation
{
    [Serializable]
    public class ItemTab
    {
        [SerializeField] private LocalizeStringEvent _localizeStringEvent;

        public LocalizeStringEvent LocalizeStringEvent => _localizeStringEvent;
    }

    [Serializable]
    public class ItemListUIData
    {
        [SerializeField] private ItemTab[] _tabs = new ItemTab[0];

        public ItemTab[] Tabs => _tabs;
    }

    public class ItemSlot : MonoBehaviour
    {
        public ItemStack ItemStack { get; protected set; }
    }

    /// <summary>
    /// A list of item slots in the panel's element 0 (its template is the slot), with the texts "Silver" and "Weight"
    /// there; slots are pooled and kept sorted by item name.
    /// </summary>
    public abstract class ItemListUIController : PanelController
    {
        protected readonly Dictionary<Guid, ItemSlot> _slotsLookup = new();

        private readonly ItemListUIData _data;
        private readonly UiElement _slotsElement;
        private readonly TextMeshProUGUI _silverText;
        private readonly TextMeshProUGUI _weightText;
        private readonly Stack<ItemSlot> _pool = new();

        protected ItemListUIController(ref PanelControllerBaseData p_baseData, ItemListUIData p_data) : base(ref p_baseData)
        {
            _data = p_data;
            _slotsElement = PanelReferences.PanelElements[0];
            _silverText = _slotsElement.GetReference<TextMeshProUGUI>("Silver");
            _weightText = _slotsElement.GetReference<TextMeshProUGUI>("Weight");
        }

        public IEnumerable<ItemSlot> Slots => _slotsElement.RuntimeElements.Select(p_element => p_element.GetComponent<ItemSlot>()).Where(p_slot => p_slot.gameObject.activeSelf);

        protected void SetTab(int p_index) => OnSetTab(_data.Tabs[p_index]);

        protected virtual void OnSetTab(ItemTab p_currentTab)
        {
        }

        protected virtual void OnItemSlotSpawn(ItemSlot p_slot)
        {
        }

        protected ItemSlot GetSlotFromPool()
        {
            if (_pool.Count > 0)
                return _pool.Pop();

            var l_slot = _slotsElement.AddRuntimeElement().GetComponent<ItemSlot>();
            OnItemSlotSpawn(l_slot);
            return l_slot;
        }

        protected void PutBackSlotToPool(ItemSlot p_slot)
        {
            p_slot.gameObject.SetActive(false);
            _pool.Push(p_slot);
        }

        protected void UpdateStackVisibility(Guid p_guid) => _slotsLookup[p_guid].gameObject.SetActive(true);

        protected void UpdateSilver() => _silverText.text = GetSilverText();

        protected void UpdateWeight() => _weightText.text = GetWeightText();

        protected void UpdateSlotsWithCurrentSorting() =>
            _slotsElement.RuntimeElements.Sort((p_a, p_b) => string.CompareOrdinal(SortKey(p_a), SortKey(p_b)));

        protected abstract string GetSilverText();

        protected abstract string GetWeightText();

        private static string SortKey(RectTransform p_element) => p_element.GetComponent<ItemSlot>().ItemStack?.Item.Name ?? "";
    }
}

namespace ElleLia.VF.Items.Inventory.Presentation
{
    /// <summary>A slot of an inventory list; its texts are kept as strings, as nothing is drawn.</summary>
    public class InventorySlot : ElleLia.VF.Items.Presentation.ItemSlot
    {
        public bool IsDraggable { get; set; }
        public string AmountText { get; private set; }
        public string ValueText { get; private set; }

        public void SetLogicInventoryStack(ItemStack p_itemStack)
        {
            ItemStack = p_itemStack;
            UpdateAmount(p_itemStack.Amount);
            UpdateDynamicValues();
        }

        public void UpdateAmount(int p_amount) => AmountText = $"x{p_amount}";

        public void UpdateDynamicValues() => ValueText = ItemStack.Item.GetValue().ToString();
    }
}
