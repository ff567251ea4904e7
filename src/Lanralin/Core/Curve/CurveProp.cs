/*
 * One named numeric value; CurveGroup parses Id and files Value as a curve coefficient.
 */
using System;

namespace Lanralin.Core.Curve
{
    public class CurveProp
    {
        //נתוני נכס חייב
        public string Id;
        public double Value;
        public CurveProp()
        {
            Id = String.Empty;
            Value = 0;
        }
    }
}
