/*
 * Estimates a function value at X from tabulated samples, using Neville polynomial interpolation
 * in POLINT (1-based arrays) or a rational tableau in Extrapolate (0-based). Each starts from the
 * sample nearest X and adds tableau corrections, and the last correction is returned as DY.
 */
using System;
using System.Runtime.CompilerServices;

namespace Approx{
	public class Poly{
		private const double TINY = 1e-15;

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void POLINT(double[] XA, double[] YA, int N, double X, out double Y, out double DY)
		{
			Y = 0.0;
			DY = 0.0;
			double[] C = new double[N + 1];
			double[] D = new double[N + 1];
			// NS ends as the 1-based index of the sample nearest X, and a tie keeps the earlier
			// one.
			int NS = 1;
			double HP = Math.Abs(X - XA[1]);
			int I = 1;
			while (I <= N)
			{
				double H = Math.Abs(X - XA[I]);
				if (H < HP)
				{
					NS = I;
					HP = H;
				}
				C[I] = YA[I];
				D[I] = YA[I];
				I++;
			}
			Y = YA[NS];
			NS = NS - 1;
			int M = 1;
			while (M < N)
			{
				I = 1;
				while (I <= N - M)
				{
					double HO = XA[I] - X;
					double HP2 = XA[I + M] - X;
					double W = C[I + 1] - D[I];
					double DEN = HO - HP2;
					// Equal abscissas make DEN zero, and the method then returns with Y and DY as
					// accumulated so far.
					if (DEN == 0.0)
					{
						return;
					}
					DEN = W / DEN;
					D[I] = HP2 * DEN;
					C[I] = HO * DEN;
					I++;
				}
				// This keeps the path centred on NS: it goes up through C while NS is in the lower
				// half, otherwise down through D, shifting NS.
				if (2 * NS < (N - M))
				{
					DY = C[NS + 1];
				}
				else
				{
					DY = D[NS];
					NS = NS - 1;
				}
				Y = Y + DY;
				M++;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Extrapolate(double[] XA, double[] YA, int N, double X, out double Y, out double DY)
		{
			Y = 0.0;
			DY = 0.0;
			double[] C = new double[N];
			double[] D = new double[N];

			int NS = 1;

			double DIF = Math.Abs(X - XA[0]);
			for (int I = 0; I < N; I++)
			{
				double DIFT = Math.Abs(X-XA[I]);

				if (DIFT == 0)
				{
					Y = YA[I];
					DY = 0;
					return;
				}

				if (DIFT < DIF)
				{
					// NS stays 1-based, hence YA[NS - 1] below; nearest at I = 2 gives NS = 3.
					NS = I + 1;
					DIF = DIFT;
				}

				C[I] = YA[I];
				// TINY keeps D from starting at exactly zero when a sample is zero.
				D[I] = YA[I]+TINY;
			}

			Y = YA[NS - 1];
			NS--;

			for (int M = 1; M < N; M++)
			{
				double HO, HP, W;
				for (int I = 0; I < N - M; I++)
				{
					W = C[I+1]-D[I];
					HO = (XA[I]-X)*D[I]/(XA[I+M]-X);
					HP = HO-C[I+1];

					if (HP == 0d)
					{
						return;
					}
					
					HP = W/HP;
					D[I] = C[I+1]*HP;
					C[I] = HO*HP;
				}

				if (2 * NS >= (N - M))
				{
					DY = D[NS - 1];
					NS--;
				}
				else
				{
					DY = C[NS];
				}

				Y = Y+DY;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private double TestFunction(double X)
		{
			return Math.Sin(X)-2*Math.Cos(X);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void main1()
		{
			int MAX1 = 120;
			double[] XX = new double[MAX1];     
			double[] YY = new double[MAX1];

			XX[0] = 0.0;
			YY[0] = TestFunction(XX[0]);

			double H = 0.1;
			// This gives 120 points from 0.0 in steps of 0.1, with the last X about 11.9.
			for (int I = 1; I< MAX1; I++)
			{
				XX[I] = XX[I-1]+H;
				YY[I] = TestFunction(XX[I]);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public Poly()
		{

		}
	}
}
