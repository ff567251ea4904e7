/*
 * Settings for one yield curve: volume and yield kinds, minimum expiry days, exclusion flags.
 */
namespace Lanralin.Core.Curve
{
    public struct YieldCurveParam
    {
        public CurveVolumeKind Volume;

        public CurveYieldKind Yield;

        public double MinExpDays;

        public bool IgnoreInDisplay;

        public bool IgnoreInCalc;
    }
}
