/*
 * Copies the connection string and the optional provider name into Utils' static settings, runs
 * each probe against one shared ReportAnalysis, and then prints that analysis as XML to standard
 * output.
 */
using System;
using System.Xml.Serialization;
using Brironix.ERPAnalyser.Core;

namespace Brironix.ERPAnalyser
{
	public static class Program
	{
		public static int Main (string[] args)
		{
			if (args.Length == 0) {
				Console.Error.WriteLine ("Usage: ERPAnalyser.exe <connection string> [<provider invariant name>]");
				return 1;
			}
			Utils.ConnectionString = args[0];
			// Omitting the second argument selects System.Data.SqlClient.
			Utils.ProviderName = args.Length > 1 ? args[1] : "System.Data.SqlClient";
			var reportAnalysis = new Schema.ReportAnalysis ();
			foreach (var probe in new ProbeBase[] { new Probe.BAQProbe () }) {
				probe.Run (reportAnalysis);
			}
			new XmlSerializer (typeof (Schema.ReportAnalysis)).Serialize (Console.Out, reportAnalysis);
			Console.WriteLine ();
			return 0;
		}
	}
}
