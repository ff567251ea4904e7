/*
 * Holds one row of the holding grid: an ItemInfo fixed at construction plus settable rates, par
 * and bank values, a currency code, a balance kind and a last-update time, with no behaviour of
 * its own.
 */
using System;
using Lanralin.Core;

namespace Solvelin.Ace.UI
{
    /// <summary>
    /// Data format for holding grid
    /// </summary>
    public class AceHolding
    {
        public AceHolding(ItemInfo item)
        {
            m_Item = item;
        }

        private ItemInfo m_Item;
        /// <summary>
        /// Read-only. The item can only be supplied through the constructor and is returned as
        /// given.
        /// </summary>
        public ItemInfo Item
        {
            get
            {
                return m_Item;
            }
        }

        public double MorningAvgBuyRate { get; set; }

        public double AvgBuyRate { get; set; }

        public double CurrentParVal { get; set; }
        public double MorningParVal { get; set; }

        public double BankValue { get; set; }

        public double BankRate { get; set; }

        /// <summary>
        /// iso code
        /// </summary>
        public string Currency { get; set; }

        public int BalanceKind { get; set; }

        /// <summary>
        /// Date / datetime last update
        /// </summary>
        public DateTime Upd_dt { get; set; }


        public double OpenBuyOrdersParVal { get; set; }
        public double OpenSellOrdersParVal { get; set; }
        public double SimAvgBuyRate { get; set; }

        public double SimParVal { get; set; }

    }
}
