/*
 * Trading mode choices: no trading as 0, trading system as 1.
 */
using Solvelin.Ace;

namespace Solvelin.Ace.UI
{
    public enum TradingModeOptions
    {
        [GlobalizedDescription("ללא מסחר")]
        NoTrading = 0,

        [GlobalizedDescription("מערכת מסחר")]
        Trading = 1
    }

}
