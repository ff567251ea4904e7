/*
 * Declares the settings and the contract shared by the trade-based and historical curve
 * calculators: yield kind, volume weighting kind and calculator kind, plus the formula, caption
 * and change event that a client reads.
 */
using System;

namespace Lanralin.Core.Curve
{
    /// <summary>
    /// Both calculators treat None the same as Gross; only Net selects the net fields and formula.
    /// </summary>
    public enum CurveYieldKind
    {
        None,
        [Solvelin.Ace.GlobalizedDescription("תשואה ברוטו")]
        Gross,
        [Solvelin.Ace.GlobalizedDescription("תשואה נטו")]
        Net,
    }
    public enum CurveVolumeKind
    {
        [Solvelin.Ace.GlobalizedDescription("ללא שקלול")]
        None,
        [Solvelin.Ace.GlobalizedDescription("מחזור היום")]
        Today,
        [Solvelin.Ace.GlobalizedDescription("מחזור אתמול")]
        Yesterday,
        [Solvelin.Ace.GlobalizedDescription("מחזור שבוע")]
        Week,
        [Solvelin.Ace.GlobalizedDescription("מחזור חודש")]
        Month,
    }
    #region ICurveMath
    public enum CurveMathKind
    {
        TradeCurve,
        HistoricalCurve,
    }
    public interface ICurveMath
    {
        event System.EventHandler DataChanged;
        CurveFormulaInfo CurveFormula { get; }

        CurveYieldKind YieldKind { get; set; }
        string GetCurveString();
        CurveMathKind Kind { get; }
        string Caption { get; set; }

    }
    #endregion
}
