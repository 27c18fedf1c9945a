using System;

namespace Brironix.ERPAnalyser.Core
{
	public abstract class ProbeBase
	{
		public abstract string ProbeName { get; }

		/// <summary>
		/// Runs the probe into the report.
		/// </summary>
		/// <param name="reportAnalysis">Analysis of the report</param>
		public void Run (Schema.ReportAnalysis reportAnalysis)
		{
			// The name goes to stderr, so stdout carries only the XML report.
			Console.Error.WriteLine (ProbeName);
			RunInternal (reportAnalysis);
		}

		protected abstract void RunInternal (Schema.ReportAnalysis reportAnalysis);
	}
}
