/*
 * A plain data holder with two public string fields, both null until assigned.
 */
namespace Solvelin.Ace.UI
{
    public class Account
    {
        public string Id;
        public string Name;
    }
}
