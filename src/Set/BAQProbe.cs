/*
 * Turns each query record returned by the "BAQs" probe script into a Schema.BAQ entry in the
 * report. It copies the record's fields and counts its tables. It then marks the entry
 * incompatible, with a reason, when the record reports a FIRST or LAST qualifier or uses any table
 * in a fixed list of dropped names. Table names are matched against that list with
 * case-insensitive regular expressions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Brironix.ERPAnalyser.Core;

namespace Brironix.ERPAnalyser.Probe
{
	public class BAQProbe : ProbeBase
	{
		public override string ProbeName {
			get { return "BAQs"; }
		}

		/// <summary>
		/// Probe-specific processing logic.
		/// </summary>
		/// <param name="reportAnalysis">Analysis of the report</param>
		protected override void RunInternal (Schema.ReportAnalysis reportAnalysis)
		{
			// A null script result or a null list falls back to an empty list, so the loop simply
			// adds nothing.
			foreach (var baq in Utils.RunProbeScript<BAQData> ("BAQs")?.DynamicQuerys ?? new List<DynamicQuery> (0)) {
				var upgradeBaq = new Schema.BAQ ();

				upgradeBaq.Company = baq.Company;
				upgradeBaq.QueryID = baq.ExportID;
				upgradeBaq.AdvancedBPMLogic = baq.Updatable;
				upgradeBaq.Author = baq.DcdUserID;
				upgradeBaq.Description = baq.Description;
				upgradeBaq.QueryPhrase = baq.GeneratedQueryPhrase;
				// Empty segments are skipped, so an empty TableNames gives 0 rather than 1; "A~B"
				// gives 2.
				upgradeBaq.Tables = baq.TableNames.Split('~').Count (table => table != "");
				upgradeBaq.CalculatedFields = baq.CalculatedFields;
				upgradeBaq.Shared = baq.IsShared;
				upgradeBaq.Updatable = baq.Updatable;
				upgradeBaq.External = baq.IsExternal;
				upgradeBaq.Compatible = true;
				upgradeBaq.WhereUsed = null;

				// Mark incompatible if first or last qualifier is used, because these are not
				// automatically converted by the upgrade process.
				if (baq.HasIncompatibleQualifier)
				{
					upgradeBaq.Compatible = false;
					upgradeBaq.Incompatibilities.Add("Uses at least one FIRST or LAST qualifier which will not automatically upgrade.");
				}

				// Mark incompatible if uses Brironix's removed tables.
				var removedTables = baq.TableNames.Split ('~')
					.Where (IsDroppedTable)
					.Distinct ()
					.OrderBy (str => str)
					.ToList ();
				if (removedTables.Count > 0) {
					// Joins all names except the last with commas, then appends the last after
					// "and". For ["A","B","C"] this gives "A, B and C". For ["A"] Take(0) yields
					// "", so no "and" is added and the result is "A".
					string tablesStr = string.Join (", ", removedTables.Take (removedTables.Count - 1));
					if (tablesStr != "") {
						tablesStr = tablesStr + " and ";
					}
					tablesStr = tablesStr + removedTables.Last ();
					upgradeBaq.Compatible = false;
					upgradeBaq.Incompatibilities.Add (string.Format ("Uses table(s) that were dropped in Brironix 10.1: {0}.", tablesStr));
				}

				reportAnalysis.Custom.AddBAQ (upgradeBaq);
			}
		}

		/// <summary>
		/// A name counts as dropped if any single pattern in the list matches it.
		/// </summary>
		private bool IsDroppedTable (string table)
		{
			return DroppedTableRegexes.Any (regex => regex.IsMatch (table));
		}

		private static Regex DroppedTableRegexForName (string table)
		{
			// Matches the name as a whole or after a dot at the end, case-insensitively.
			// "Ice.BpAction" and "bpaction" match "BpAction", while "MyBpAction" and
			// "Ice.BpActionData" do not.
			return DroppedTableRegexWithPattern ("(^|[.])" + table + "$");
		}

		private static Regex DroppedTableRegexWithPattern (string pattern)
		{
			// The pattern is used as given, without anchors added.
			return new Regex (pattern, RegexOptions.IgnoreCase);
		}

		/// <summary>
		/// Built once per probe instance. The GlbUD entry is unanchored, so it matches "GlbUD"
		/// followed by a digit anywhere in the name, such as "Ice.GlbUD01".
		/// </summary>
		private IList<Regex> DroppedTableRegexes { get; } = new[] {
			DroppedTableRegexForName ("BpConfig"),
			DroppedTableRegexForName ("ZBOMethodSec"),
			DroppedTableRegexForName ("QueryCalcFld"),
			DroppedTableRegexForName ("QueryLikeRef"),
			DroppedTableRegexForName ("LicUser"),
			DroppedTableRegexForName ("BpAction"),
			DroppedTableRegexForName ("BpActionData"),
			DroppedTableRegexForName ("BpActionGroup"),
			DroppedTableRegexForName ("BpActionSrc"),
			DroppedTableRegexForName ("BpArgumentTypeDef"),
			DroppedTableRegexForName ("BpBaseProcDirective"),
			DroppedTableRegexForName ("BpCondition"),
			DroppedTableRegexForName ("BpConditionData"),
			DroppedTableRegexForName ("BpConditionGroup"),
			DroppedTableRegexForName ("BpConditionSrc"),
			DroppedTableRegexForName ("BpPostProcDirective"),
			DroppedTableRegexForName ("BpPreProcDirective"),
			DroppedTableRegexForName ("DashBdRev"),
			DroppedTableRegexForName ("IntQueCtrl"),
			DroppedTableRegexForName ("IntTrig"),
			DroppedTableRegexForName ("IntTrigChunk"),
			DroppedTableRegexForName ("IntTrigTable"),
			DroppedTableRegexForName ("LicCnfg"),
			DroppedTableRegexForName ("LicUser"),
			DroppedTableRegexForName ("ExtCompTable"),
			DroppedTableRegexWithPattern ("GlbUD[0-9].*"),
			DroppedTableRegexForName ("FSAssetConditionType"),
			DroppedTableRegexForName ("VBFormHeader"),
			DroppedTableRegexForName ("VBFormDetail"),
		};
	}
}
