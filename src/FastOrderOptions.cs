/*
 * Holds the settings for a quick order: three pairs of whole-number amounts (a regular and a
 * larger one each for a shekel value, an option quantity and a bond value) and a choice of what a
 * double-click does. Each property carries localized category, display-name and, for some,
 * description attributes, which a property grid can show. Setters only store the new value, with
 * no range check, so zero or negative amounts are kept as given.
 */
using System.ComponentModel;
using Solvelin.Ace.Util;
namespace Solvelin.Ace.UI {
  [SaveAsElement]
  [AceObjectImage("Solvelin.Ace.UI.Resources.log.png;Mzi")]
  public class FastOrderOptions: MziObject {
    public override string ToString() {
      return Locale.GetString("פקודה מהירה");
    }

    /// <summary>
    /// Always returns the localized text from ToString, and the setter throws the assigned value
    /// away, so the caption can't be changed.
    /// </summary>
    public override string Caption {
      get { return ToString(); }
      set { }
    }

    /// <summary>
    /// These amount fields start at zero until a setter assigns them.
    /// </summary>
    int m_IlsValue;
    int m_IlsLargeValue;
    int m_MaofOptionQuantity;
    int m_MaofOptionLargeQuantity;
    int m_BondValue;
    int m_BondLargeValue;
    /// <summary>
    /// Starts as Default, which matches the DefaultValue attribute on the property; keep the two in
    /// step.
    /// </summary>
    DoubleClickBehavior m_DoubleClickBehavior = DoubleClickBehavior.Default;

    /// <summary>
    /// Default is declared last, so its underlying value is 4; reordering the members changes every
    /// member's integer value.
    /// </summary>
    public enum DoubleClickBehavior {
      [GlobalizedDescription("פקודה מהירה ומיידית")]
      TransmitFastOrder,
      [GlobalizedDescription("מסך העברת פקודה")]
      OpenOrderFeedSmallControl,
      [GlobalizedDescription("מסך העברת פקודה מורחב")]
      OpenOrderFeedControl,
      [GlobalizedDescription("מסך פרטי נייר")]
      OpenDetailsControl,
      [GlobalizedDescription("ברירת מחדל")]
      Default
    }

    [Saveable, GlobalizedCategory("Properties"), GlobalizedDisplayName("שווי בש\"ח")]
    public int ILSValue {
      get { return m_IlsValue; }
      set {
        // An equal value returns early, so assigning the same value again does nothing.
        if (m_IlsValue == value) { return; }
        m_IlsValue = value;
      }
    }

    [Saveable, GlobalizedCategory("Properties"), GlobalizedDisplayName("שווי בש\"ח מוגדל"), GlobalizedDescription("השווי מוגדל ע\"י לחיצה כפולה + Shift")]
    public int ILSLargeValue {
      get { return m_IlsLargeValue; }
      set {
        if (m_IlsLargeValue == value) { return; }
        m_IlsLargeValue = value;
      }
    }

    [Saveable, GlobalizedCategory("Properties"), GlobalizedDisplayName("כמות אופציות מעוף")]
    public int MaofOptionsQuantity {
      get { return m_MaofOptionQuantity; }
      set {
        if (m_MaofOptionQuantity == value) { return; }
        m_MaofOptionQuantity = value;
      }
    }

    [Saveable, GlobalizedCategory("Properties"), GlobalizedDisplayName("כמות אופציות מעוף מוגדלת"), GlobalizedDescription("הכמות מוגדלת ע\"י לחיצה כפולה + Shift")]
    public int MaofOptionsLargeQuantity {
      get { return m_MaofOptionLargeQuantity; }
      set {
        if (m_MaofOptionLargeQuantity == value) { return; }
        m_MaofOptionLargeQuantity = value;
      }
    }


    [Saveable, GlobalizedCategory("Properties"), GlobalizedDisplayName("שווי אגח")]
    public int BondValue {
      get { return m_BondValue; }
      set {
        if (m_BondValue == value) { return; }
        m_BondValue = value;
      }
    }

    [Saveable, GlobalizedCategory("Properties"), GlobalizedDisplayName("שווי אגח מוגדל"), GlobalizedDescription("השווי מוגדל ע\"י לחיצה כפולה + Shift")]
    public int BondLargeValue {
      get { return m_BondLargeValue; }
      set {
        if (m_BondLargeValue == value) { return; }
        m_BondLargeValue = value;
      }
    }


    /// <summary>
    /// DefaultValue only tells System.ComponentModel consumers, such as a property grid, which
    /// value counts as the default for display and reset; it never sets the field.
    /// </summary>
    [Saveable, DefaultValue(DoubleClickBehavior.Default), GlobalizedCategory("Properties"), GlobalizedDisplayName("התנהגות לחיצה כפולה")]
    public DoubleClickBehavior doubleClickBehavior {
      get { return m_DoubleClickBehavior; }
      set {
        if (m_DoubleClickBehavior == value) { return; }
        m_DoubleClickBehavior = value;
      }
    }
  }
}
