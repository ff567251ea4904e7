/*
 * Wraps a toren.dofiaccount and exposes its Name and its Id as a string. Equality and hashing both
 * use that string Id, so two wrappers around different objects count as one account in sets and
 * dictionaries.
 */
namespace Solvelin.Ace.UI
{
  using System.Collections.Concurrent;

  using Lanralin;
  using Lanralin.Collections;

  using Toren.Client;

  public class TorenAccount
  {
    private toren.dofiaccount dofiacc;

    public TorenAccount(toren.dofiaccount acc)
    {
      this.dofiacc = acc;
    }

    public string AccountName
    {
      get
      {
        return this.dofiacc.Name;
      }
    }

    public string Id
    {
      get
      {
        return this.dofiacc.Id.ToString();
      }
    }

    /// <summary>
    /// Any non-TorenAccount argument, including null, compares unequal.
    /// </summary>
    public override bool Equals(object obj)
    {
      var other = (obj as TorenAccount);
      if (other == null)
      {
        return false;
      }

      return this.Id == other.Id;
    }

    public override int GetHashCode()
    {
      return this.Id.GetHashCode();
    }
  }
}
