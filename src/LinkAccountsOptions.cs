/*
 * Account linking choices: none, link to a page or link to a zone.
 */
using Solvelin.Ace;

namespace Solvelin.Ace.UI
{
    public enum LinkAccountsOptions
    {
        [GlobalizedDescription("לא מקושר")]
        NoLink = 0,

        [GlobalizedDescription("קשר חשבון לדף")]
        LinkToPage = 1,

        [GlobalizedDescription("קשר חשבון לאזור")]
        LinkToZone = 2
    }

}
