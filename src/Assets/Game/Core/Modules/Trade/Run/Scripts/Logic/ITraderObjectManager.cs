/*
 * Contract for a single trader object in the scene: it exposes the trader's inventory and returns
 * its current assortment as a list of item stacks.
 */
using ElleLia.Core.Architecture.Data;
using ElleLia.Core.Architecture.Logic;
using ElleLia.VF.Dialogues.Logic;
using ElleLia.VF.Items.Data;
using ElleLia.VF.Items.Inventory.Logic;
using ElleLia.VF.Items.Presentation;
using ElleLia.VF.UI.Presentation;
using System.Collections.Generic;
using UnityEngine;

namespace ElleLia.VF.Trade.Logic
{
    public interface ITraderObjectManager : ILogicManager<IObjectContainer>
    {
        public IInventoryObjectManager Inventory { get; }

        public List<ItemStack> GetAssortment();
    }
}
