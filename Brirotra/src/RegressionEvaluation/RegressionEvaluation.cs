using System.Collections.Generic;

namespace Brirotra.RegressionEvaluation
{
	/// <summary>
	/// RegressionEvaluation
	/// </summary>
	public class RegressionEvaluation
	{
		/// <summary>
		/// Name of Model
		/// </summary>
		public string Name { get; set; }
		/// <summary>
		/// R-squared
		/// </summary>
		public double RSquared { get; }
		/// <summary>
		/// Mean absolute error
		/// </summary>
		public double MeanAbsoluteError { get; }
		/// <summary>
		/// Mean square error
		/// </summary>
		public double MeanSquareError { get; }
		/// <summary>
		/// Root mean squared error
		/// </summary>
		public double RootMeanSquaredError { get; }
		/// <summary>
		/// Evaluations per sessions
		/// </summary>
		public List<RegressionFileEvaluation> RegressionFileEvaluations { get; }
		/// <summary>
		/// Residuals max for each output
		/// </summary>
		public double[] ResidualsMax { get; }
		/// <summary>
		/// Residuals average for each output
		/// </summary>
		public double[] ResidualsAvg { get; }
		/// <summary>
		/// Initialises a new instance of RegressionEvaluation
		/// </summary>
		/// <param name="name">Name of model</param>
		/// <param name="rSquared">R-squared</param>
		/// <param name="meanAbsoluteError">Mean absolute error</param>
		/// <param name="meanSquareError">Mean square error</param>
		/// <param name="rootMeanSquaredError">Root mean squared error</param>
		/// <param name="regressionFileEvaluations">Evaluations per file</param>
		/// <param name="residualsMax">Residuals max for each output</param>
		/// <param name="residualsAvg">Residuals average for each output</param>
		public RegressionEvaluation(string name, double rSquared, double meanAbsoluteError, double meanSquareError, double rootMeanSquaredError, List<RegressionFileEvaluation> regressionFileEvaluations, double[] residualsMax, double[] residualsAvg)
		{
			Name = name;
			RSquared = rSquared;
			MeanAbsoluteError = meanAbsoluteError;
			MeanSquareError = meanSquareError;
			RootMeanSquaredError = rootMeanSquaredError;
			// The list and both residual arrays are stored as passed, not copied, so later changes
			// by the caller show through this instance. The two arrays hold one entry per output,
			// indexed alike.
			RegressionFileEvaluations = regressionFileEvaluations;
			ResidualsMax = residualsMax;
			ResidualsAvg = residualsAvg;
		}
	}

	/// <summary>
	/// Regression file evaluation
	/// </summary>
	public class RegressionFileEvaluation : SessionFileBase
	{
		/// <summary>
		/// R-squared
		/// </summary>
		public double RSquared { get; }
		/// <summary>
		/// Mean absolute error
		/// </summary>
		public double MeanAbsoluteError { get; }
		/// <summary>
		/// Mean square error
		/// </summary>
		public double MeanSquareError { get; }
		/// <summary>
		/// Root mean squared error
		/// </summary>
		public double RootMeanSquaredError { get; }
		/// <summary>
		/// Initialises a new instance of RegressionFileEvaluation
		/// </summary>
		/// <param name="session">Session</param>
		/// <param name="rSquared">R-squared</param>
		/// <param name="meanAbsoluteError">Mean absolute error</param>
		/// <param name="meanSquareError">Mean square error</param>
		/// <param name="rootMeanSquaredError">Root mean squared error</param>
		public RegressionFileEvaluation(string session, double rSquared, double meanAbsoluteError, double meanSquareError, double rootMeanSquaredError)
		{
			RSquared = rSquared;
			MeanAbsoluteError = meanAbsoluteError;
			MeanSquareError = meanSquareError;
			RootMeanSquaredError = rootMeanSquaredError;
			// The session is expected as "id:name". For example "s42:Baseline" gives SessionId
			// "s42" and SessionName "Baseline". Extra parts are ignored, so "a:b:c" gives name
			// "b".
			if (session != null)
			{
				var parts = session.Split(':');
				// A session without a colon leaves SessionId and SessionName unassigned here, as
				// does a null session.
				if (parts.Length > 1)
				{
					SessionId = parts[0];
					SessionName = parts[1];
				}
			}
		}
	}
}
