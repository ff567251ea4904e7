/*
 * Tri-state bridge choice: default, yes or no, numbered 0 to 2.
 */
using System.Web.ModelBinding;
using Solvelin.Ace;

namespace Solvelin.Ace.UI
{
    public enum OpenWithBridge
    {
        Default,
        Yes,
        No
    }
}
