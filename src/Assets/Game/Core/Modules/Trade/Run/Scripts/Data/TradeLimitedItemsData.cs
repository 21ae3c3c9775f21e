/*
 * Holds the remaining stock of limited items for one assortment config as a list of item stacks,
 * and writes it to or reads it from the save system. Save creates one runtime register per stack
 * and defers the actual write to a callback. Load waits for the register's load callback to report
 * success, then replaces the whole list.
 */
using System;
using System.Collections.Generic;
using ElleLia.Core.Architecture.Data;
using ElleLia.Core.Save.Logic;
using ElleLia.VF.Items.Data;

namespace ElleLia.VF.Trade.Data
{
    class TradeLimitedItemsData
    {
        public const string SAVE_REGISTER_ID = "af8abb01-ab39-43a5-925e-cbef985e8d20";

        public TraderAssortmentConfigSO Assortment;
        public readonly List<ItemStack> Items = new List<ItemStack>();

        public void Save(ISaveRegisterController p_register, ISceneContainer p_sceneContainer)
        {
            ItemsDatabaseSO itemsDatabase = p_sceneContainer.Project.Databases.GetDatabasesOfType<ItemsDatabaseSO>(true)[0];

            foreach (var item in Items)
            {
                Guid guid = p_register.CreateRuntimeRegister("451e793c-5952-4aeb-a1de-0c97e9f911ef");
                // The lambda captures the foreach variable, which since C# 5 is a fresh variable
                // on each pass, so each callback saves its own stack.
                p_register.SubscribeRuntimeRegisterSaveCallback(guid, (ISaveRegisterController register) => { item.Save(register, itemsDatabase); });
            }
        }

        public void Load(ILoadRegisterController p_register, ISceneContainer p_sceneContainer)
        {
            ItemsDatabaseSO itemsDatabase = p_sceneContainer.Project.Databases.GetDatabasesOfType<ItemsDatabaseSO>(true)[0];
            p_register.SubscribeRuntimeRegisterLoadCallback(
                (result) =>
                {
                    if (result != LoadResult.SUCCESS)
                        return;

                    Items.Clear();
                    // Reads stacks one after another until IsLoadedSuccessfully reports false.
                    while (ItemStack.IsLoadedSuccessfully(p_register, itemsDatabase, out ItemStack data))
                        Items.Add(data);
                }
            );
        }
    }
}
