/*
 * Defines the XML shape that Program prints and the tests read back. A ReportAnalysis holds one
 * CustomAnalysis, and its list gathers the BAQ entries that probes add through AddBAQ.
 */
using System.Collections.Generic;

namespace Brironix.ERPAnalyser.Schema
{
	public class ReportAnalysis
	{
		public CustomAnalysis Custom { get; set; } = new CustomAnalysis ();
	}

	public class CustomAnalysis
	{
		public List<BAQ> BAQs { get; set; } = new List<BAQ> ();

		public void AddBAQ (BAQ baq)
		{
			BAQs.Add (baq);
		}
	}

	public class BAQ
	{
		public string Company { get; set; }
		public string QueryID { get; set; }
		public string Author { get; set; }
		public string Description { get; set; }
		public string QueryPhrase { get; set; }
		public int Tables { get; set; }
		public int CalculatedFields { get; set; }
		public bool AdvancedBPMLogic { get; set; }
		public bool Shared { get; set; }
		public bool Updatable { get; set; }
		public bool External { get; set; }
		public bool Compatible { get; set; }
		/// <summary>
		/// Starts empty, so a BAQ with no recorded incompatibility still has an empty list.
		/// </summary>
		public List<string> Incompatibilities { get; set; } = new List<string> ();
		public string WhereUsed { get; set; }
	}
}
