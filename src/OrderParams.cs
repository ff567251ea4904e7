/*
 * Carries the fields of one order request. IsJumbo is false for null or empty Instructions and
 * otherwise tests Instructions against the "jumbo" pattern through the rx conversion.
 */
using System.Windows;

using Lanralin;
using Lanralin.Core;
using Lanralin.Mapping;
using Lanralin.SqlDB;
using System.Windows.Interop;

namespace Solvelin.Ace.UI
{
  public class OrderParams
  {
    public string AccountId;
    public string ItemSymbol;
    public string Op;
    public string SubOp;
    public decimal Amount;
    public decimal Rate;
    public string ExtData;
    public string Instructions;

    public bool IsJumbo
    {
      get
      {
        if (string.IsNullOrEmpty(Instructions))
        {
          return false;
        }
        return Instructions == (rx)(rx_i)"jumbo";
      }
    }
  }
}
