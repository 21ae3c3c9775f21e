// Stand-in for the game's items and inventory modules (ElleLia.VF.Items): item schemes and instances with values
// and modifiers, stacks and their saving, object inventories keyed by scheme then GUID, equipment, the scene's
// inventory config (the currency), and the statistics module (ElleLia.Core.Statistics) that holds max weight.
using System;
using System.Collections.Generic;
using System.Linq;
using ElleLia.Core.Architecture.Data;
using ElleLia.Core.Architecture.Logic;
using ElleLia.Core.Save.Logic;
using ElleLia.VF.Items.Data;
using ElleLia.VF.Items.Inventory.Logic;
using UnityEngine;

namespace ElleLia.VF.Items.Data
{
    [Serializable]
    public class ItemData
    {
        public string Name;
        public bool CanBeStacked;
        public int Value;
        public float Weight;
        public bool Bounded;
        public Sprite Icon;
    }

    public class ItemSchemeSO : DatabaseElementSO
    {
        [SerializeField] private ItemData _data = new();

        public ItemData Data => _data;

        public Item CreateEntityInstance(ISceneContainer p_container, uint p_uint2, string p_guid) => new(this, p_uint2, p_guid);
    }

    public class ItemCategorySO : ScriptableObject
    {
    }

    public class ItemsDatabaseSO : DatabaseSO<ItemSchemeSO>
    {
        [field: SerializeField]
        public override ItemSchemeSO[] Elements { get; set; }
    }

    public class Item
    {
        public event Func<Item, float> OnGetValueModifiers;

        public ItemSchemeSO Scheme { get; }
        public UlongID ID { get; }
        public Guid GUID { get; }
        public string Name => Scheme.Data.Name;
        public bool CanBeStacked => Scheme.Data.CanBeStacked;
        public Sprite Icon => Scheme.Data.Icon;
        public float Weight => Scheme.Data.Weight;
        public bool Bounded => Scheme.Data.Bounded;

        public Item(ItemSchemeSO p_scheme, uint p_uint2, string p_guid)
        {
            Scheme = p_scheme;
            ID = new UlongID(p_scheme.ElementID.Value, p_uint2);
            GUID = string.IsNullOrEmpty(p_guid) ? Guid.NewGuid() : Guid.Parse(p_guid);
        }

        /// <summary>The base value times each modifier's result, rounded.</summary>
        public int GetValue()
        {
            float l_value = Scheme.Data.Value;
            foreach (Func<Item, float> l_modifier in OnGetValueModifiers?.GetInvocationList() ?? new Delegate[0])
                l_value *= l_modifier(this);

            return Mathf.RoundToInt(l_value);
        }
    }

    /// <summary>An amount of one item; a copy shares the item.</summary>
    public class ItemStack
    {
        public Item Item { get; }
        public int Amount { get; set; }

        public ItemStack(Item p_item, int p_amount)
        {
            Item = p_item;
            Amount = p_amount;
        }

        public ItemStack(ItemStack p_other) : this(p_other.Item, p_other.Amount)
        {
        }

        public ItemStack(ISceneContainer p_container, Item p_item, int p_amount) : this(p_item, p_amount)
        {
        }

        public void Save(ISaveRegisterController p_register, ItemsDatabaseSO p_database)
        {
            p_register.SetValue(0u, Item.ID.Uint1, true);
            p_register.SetValue(1u, Item.ID.Uint2, true);
            p_register.SetValue(2u, Item.GUID.ToString(), true);
            p_register.SetValue(3u, Amount, true);
        }

        /// <summary>Reads the register's next saved stack; false when there is none left.</summary>
        public static bool IsLoadedSuccessfully(ILoadRegisterController p_register, ItemsDatabaseSO p_database, out ItemStack p_itemStack)
        {
            SaveRegister l_register = ((SaveRegister)p_register).ReadNextRuntimeRegister();
            ItemSchemeSO l_scheme = l_register == null ? null : p_database.Elements.FirstOrDefault(p_scheme => p_scheme.ElementID.Value == l_register.GetValue<uint>(0u));
            p_itemStack = l_scheme == null ? null : new ItemStack(new Item(l_scheme, l_register.GetValue<uint>(1u), l_register.GetValue<string>(2u)), l_register.GetValue<int>(3u));
            return p_itemStack != null;
        }
    }
}

namespace ElleLia.VF.Items.Inventory
{
}

namespace ElleLia.VF.Items.Inventory.Logic
{
    public interface IInventoryObjectManager
    {
        event Action<Item, int> OnRemoveItems;

        Dictionary<uint, Dictionary<Guid, ItemStack>> ItemStacksLookup { get; }

        List<ItemStack> GetAllStacks();
        void Add(ItemStack p_itemStack);
        void Add(UlongID p_id, string p_guid, int p_amount);
        void AddWithGuid(ItemStack p_itemStack);
        void Remove(ItemStack p_itemStack);
    }

    [Serializable]
    public class StartingItem
    {
        public ItemSchemeSO Scheme;
        public int Amount;
    }

    public class InventoryObjectManager : LogicManager<IObjectContainer>, IInventoryObjectManager
    {
        public event Action<Item, int> OnRemoveItems;

        public Dictionary<uint, Dictionary<Guid, ItemStack>> ItemStacksLookup { get; } = new();

        public InventoryObjectManager(IObjectContainer p_container, StartingItem[] p_items) : base(p_container)
        {
            foreach (var l_item in p_items)
                Add(new UlongID(l_item.Scheme.ElementID.Value, 0), "", l_item.Amount);
        }

        public List<ItemStack> GetAllStacks() => ItemStacksLookup.Values.SelectMany(p_group => p_group.Values).ToList();

        /// <summary>A stackable item merges into the stack of its scheme, or gets a new item; any other item keeps its GUID.</summary>
        public void Add(ItemStack p_itemStack)
        {
            if (p_itemStack.Item.CanBeStacked)
                Add(p_itemStack.Item.ID, "", p_itemStack.Amount);
            else
                AddWithGuid(new ItemStack(p_itemStack));
        }

        public void Add(UlongID p_id, string p_guid, int p_amount)
        {
            var l_scheme = Container.Scene.Project.Databases.GetDatabaseElement<ItemSchemeSO>(new UintID(p_id.Uint1));
            ItemStack l_stack = l_scheme.Data.CanBeStacked ? GetGroup(p_id.Uint1).Values.FirstOrDefault() : null;

            if (l_stack != null)
                l_stack.Amount += p_amount;
            else
                AddWithGuid(new ItemStack(new Item(l_scheme, p_id.Uint2, p_guid), p_amount));
        }

        public void AddWithGuid(ItemStack p_itemStack)
        {
            var l_group = GetGroup(p_itemStack.Item.ID.Uint1);
            if (l_group.TryGetValue(p_itemStack.Item.GUID, out ItemStack l_stack))
                l_stack.Amount += p_itemStack.Amount;
            else
                l_group[p_itemStack.Item.GUID] = p_itemStack;
        }

        public void Remove(ItemStack p_itemStack)
        {
            var l_group = GetGroup(p_itemStack.Item.ID.Uint1);
            if (!l_group.TryGetValue(p_itemStack.Item.GUID, out ItemStack l_stack))
                l_stack = p_itemStack.Item.CanBeStacked ? l_group.Values.FirstOrDefault() : null;
            if (l_stack == null)
                return;

            int l_amount = Math.Min(p_itemStack.Amount, l_stack.Amount);
            l_stack.Amount -= l_amount;
            if (l_stack.Amount <= 0)
                l_group.Remove(l_stack.Item.GUID);

            OnRemoveItems?.Invoke(l_stack.Item, l_amount);
        }

        private Dictionary<Guid, ItemStack> GetGroup(uint p_schemeId)
        {
            if (!ItemStacksLookup.TryGetValue(p_schemeId, out var l_group))
                ItemStacksLookup[p_schemeId] = l_group = new Dictionary<Guid, ItemStack>();

            return l_group;
        }
    }

    public class InventoryInstaller : ObjectContainerInstaller
    {
        [SerializeField] private StartingItem[] _items = new StartingItem[0];

        public override void Install() => new InventoryObjectManager(Container, _items);
    }

    public class InventorySceneConfigSO : ScriptableObject
    {
        [SerializeField] private ItemSchemeSO _currencyItemDefinition;

        public ItemSchemeSO CurrencyItemDefinition => _currencyItemDefinition;
    }

    public interface IInventorySceneManager
    {
        InventorySceneConfigSO Config { get; }
    }

    public class InventorySceneManager : LogicManager<ISceneContainer>, IInventorySceneManager
    {
        public InventorySceneConfigSO Config { get; }

        public InventorySceneManager(ISceneContainer p_container, InventorySceneConfigSO p_config) : base(p_container)
        {
            Config = p_config;
        }
    }
}

namespace ElleLia.VF.Items.Inventory.Equipment.Logic
{
    public interface IEquipmentObjectManager
    {
        bool IsEquipped(ItemStack p_itemStack);
    }

    /// <summary>Equips, when the object starts, the first item of each of its schemes in the object's inventory.</summary>
    public class EquipmentObjectManager : LogicManager<IObjectContainer>, IEquipmentObjectManager
    {
        private readonly ItemSchemeSO[] _equippedSchemes;
        private readonly HashSet<Guid> _equipped = new();

        public EquipmentObjectManager(IObjectContainer p_container, ItemSchemeSO[] p_equippedSchemes) : base(p_container)
        {
            _equippedSchemes = p_equippedSchemes;
        }

        public void InitializeElement()
        {
            var l_stacks = Container.GetElement<IInventoryObjectManager>().GetAllStacks();
            foreach (var l_scheme in _equippedSchemes)
            {
                var l_stack = l_stacks.FirstOrDefault(p_stack => p_stack.Item.Scheme == l_scheme);
                if (l_stack != null)
                    _equipped.Add(l_stack.Item.GUID);
            }
        }

        public bool IsEquipped(ItemStack p_itemStack) => _equipped.Contains(p_itemStack.Item.GUID);
    }

    public class EquipmentInstaller : ObjectContainerInstaller
    {
        [SerializeField] private ItemSchemeSO[] _equipped = new ItemSchemeSO[0];

        public override void Install() => new EquipmentObjectManager(Container, _equipped);
    }
}

namespace ElleLia.Core.Statistics.Logic
{
    public interface IStatistic
    {
        float GetValue(bool p_withModifiers);
    }

    public interface IStatisticsObjectManager
    {
        IStatistic GetStatistic(UintID p_id);
    }

    [Serializable]
    public class Statistic : IStatistic
    {
        public uint ID;
        public float Value;

        public float GetValue(bool p_withModifiers) => Value;
    }

    public class StatisticsObjectManager : LogicManager<IObjectContainer>, IStatisticsObjectManager
    {
        private readonly Statistic[] _statistics;

        public StatisticsObjectManager(IObjectContainer p_container, Statistic[] p_statistics) : base(p_container)
        {
            _statistics = p_statistics;
        }

        public IStatistic GetStatistic(UintID p_id) => _statistics.FirstOrDefault(p_statistic => p_statistic.ID == p_id.Value);
    }

    public class StatisticsInstaller : ObjectContainerInstaller
    {
        [SerializeField] private Statistic[] _statistics = new Statistic[0];

        public override void Install() => new StatisticsObjectManager(Container, _statistics);
    }
}
