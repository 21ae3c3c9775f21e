namespace ElleLia.VF.Trade.Logic
{
    // Keys of the trade register; 8, 9 and 10 are written by TraderBoatController.
    public enum SaveKeyTrade : uint
    {
        /// <summary>
        /// These values are stored as register keys, so renumbering them breaks existing saves.
        /// </summary>
        IS_PORT_BUILD = 0,
        ASSORTMENT_ID_TO_GUID = 1,
        IS_SEA_TRADE_DAY = 2,
        SEA_TRADER_STAGE = 3,
        SEA_TRADER_ASSORTMENT = 4
    }
}
