/*
 * Event data that pairs a property name with a value; both stay null unless the two-argument
 * constructor is used.
 */
using System;

namespace Solvelin.Ace.UI
{
  public class PropertyEventArgs : EventArgs
  {
    public PropertyEventArgs()
    {
    }

    public PropertyEventArgs(string name, object value)
    {
      Name = name;
      Value = value;
    }

    public string Name { get; private set; }

    public object Value { get; private set; }
  }
}
