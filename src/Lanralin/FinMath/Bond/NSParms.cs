/*
 * Holds the four values of a Nelson-Siegel curve in public fields; the constructor only copies its
 * arguments, with no range checks.
 */
namespace Lanralin.FinMath.Bond
{
    /// <summary>
    /// The parameters of a Nelson-Siegel yield curve.
    /// </summary>
    public class NSParms
    {
        public double tau;
        public double beta0;
        public double beta1;
        public double beta2;

        public NSParms(double tau, double beta0, double beta1, double beta2)
        {
            this.tau = tau;
            this.beta0 = beta0;
            this.beta1 = beta1;
            this.beta2 = beta2;
        }
    }
}
