/*
 * Asset that creates the trade-income achievement controller and hands it the threshold set in the
 * editor.
 */
using ElleLia.VF.Achievements.Data;
using ElleLia.VF.Achievements.Logic;
using UnityEngine;

namespace ElleLia.VF.Trade.Logic
{
    [CreateAssetMenu(menuName = "Schemes/Trade/Reach Trade Income Constructions Achievement")]
    public class ReachTradeIncomeAchievementsSchemeSO : AchievementSchemeSO
    {
        // Editor Fields
        [SerializeField] private int _requiredIncome = default;


        /// <summary>
        /// A new controller is built on each call, and each one starts with its own income total.
        /// </summary>
        protected override AchievementController OnCreateController(AchievementControllerArgs p_args)
        {
            return new ReachTradeIncomeAchievementController(p_args, _requiredIncome);
        }
    }
}
