/*
 * Creates a TraderObjectManager on this object's container using the assortment config set in the
 * inspector.
 */
using ElleLia.Core.Architecture.Logic;
using ElleLia.VF.Trade.Data;
using UnityEngine;

namespace ElleLia.VF.Trade.Logic
{
    public class TraderObjectInstaller : ObjectContainerInstaller
    {
        [SerializeField] private TraderAssortmentConfigSO _assortmentConfig = null;
        
        public override void Install()
        {
            new TraderObjectManager(Container, _assortmentConfig);
        }
    }
}
