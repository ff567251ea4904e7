/*
 * Context scope choices: holdings in the cluster, portfolio holdings only, or the cluster alone;
 * the first two share the account image, while ClusterOnly uses the no-account image.
 */
using Lanralin.Core;
using Solvelin.Ace;
using Janus.Windows.GridEX;

namespace Solvelin.Ace.UI
{
    public enum ContextClusterType
    {

        [AceObjectImage("Solvelin.Ace.UI.Resources.account.png;Mzi")]
        [EnumDisplayName("אחזקות בענף")]
        HoldingsInCluster = 0,

        [AceObjectImage("Solvelin.Ace.UI.Resources.account.png;Mzi")]
        [EnumDisplayName("אחזקות - תיק")]
        PortfolioOnly = 1,

        [EnumDisplayName("הניירות בענף")]
        [AceObjectImage("Solvelin.Ace.UI.Resources.NoAccount.png;Mzi")]
        ClusterOnly = 2
    }

}
