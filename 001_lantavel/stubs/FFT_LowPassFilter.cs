// Stand-in for the outside FFT low-pass filter (fftwlib). The transform is MathNet.Numerics'
// FFT; this file only keeps the lowest frequencies.
using System.Numerics;
using MathNet.Numerics.IntegralTransforms;

namespace fftwlib
{
    public class FFT_LowPassFilter
    {
        /// <summary>
        /// Returns the series with every frequency above the factor-th harmonic removed (the
        /// mean and the first factor harmonics are kept); the result has the input's length.
        /// </summary>
        public static double[] Run(double[] data, int factor)
        {
            int n = data.Length;
            Complex[] spectrum = new Complex[n];
            for (int i = 0; i < n; i++)
                spectrum[i] = new Complex(data[i], 0);

            Fourier.Forward(spectrum, FourierOptions.Matlab);
            for (int k = factor + 1; k < n - factor; k++)
                spectrum[k] = Complex.Zero;
            Fourier.Inverse(spectrum, FourierOptions.Matlab);

            double[] result = new double[n];
            for (int i = 0; i < n; i++)
                result[i] = spectrum[i].Real;
            return result;
        }
    }
}
