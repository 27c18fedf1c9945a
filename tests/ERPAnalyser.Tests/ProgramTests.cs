/*
 * Tests run Program.Main end to end on a MySQL database reached through MySqlConnector. Each test
 * resets the Ice query tables and inserts its own rows. It then calls Main with the console
 * redirected and deserializes the printed XML into a ReportAnalysis to check it.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Brironix.ERPAnalyser.Schema;
using MySqlConnector;
using Xunit;

namespace Brironix.ERPAnalyser.Tests
{
	/// <summary>
	/// Runs the program on the stand-in from stubs/, which stubs/erp-db.sh starts.
	/// </summary>
	public class ProgramTests
	{
		/// <summary>
		/// Seeds rows directly and is also passed as Program's first argument, so the program reads
		/// what Rows wrote.
		/// </summary>
		const string StandIn = "Server=127.0.0.1;User ID=erp;Password=erp";

		/// <summary>
		/// Empties the Ice tables, then writes the rows of a test.
		/// </summary>
		static void Rows (string sql)
		{
			using (var connection = new MySqlConnection (StandIn)) {
				connection.Open ();
				// The DELETEs run in the same batch before the test's SQL, so rows left by an
				// earlier test can't change counts such as Tables.
				new MySqlCommand ("DELETE FROM Ice.QueryHdr; DELETE FROM Ice.QueryTable; DELETE FROM Ice.QueryField; " + sql, connection).ExecuteNonQuery ();
			}
		}

		static (int code, string output, string error) Run (params string[] args)
		{
			var output = new StringWriter ();
			var error = new StringWriter ();
			// These writers are process-wide and are never restored, so each Run sees only its own
			// output.
			Console.SetOut (output);
			Console.SetError (error);
			return (Program.Main (args), output.ToString (), error.ToString ());
		}

		static ReportAnalysis Report (string output)
		{
			return (ReportAnalysis) new XmlSerializer (typeof (ReportAnalysis)).Deserialize (new StringReader (output));
		}

		[Fact]
		public void ReportsUserBAQs ()
		{
			// Expected counts trace from these rows. Of the four Orders table rows, only the two
			// with EPIC06 and third value 0 make Tables 2. Of its field rows, the two with EPIC06,
			// 0 and last value 1 make CalculatedFields 2. zSys, with third value 1, must be left
			// out.
			Rows (@"INSERT INTO Ice.QueryHdr VALUES ('EPIC06', 'Orders', 0, 'ann', 'Open orders', 1, 0, 1, 0, 'for each OrderHed'),
					('EPIC06', 'Parts', 0, 'bob', 'Parts', 0, 1, 0, 1, 'for each Part'), ('EPIC06', 'zSys', 1, 'sys', 'System', 0, 0, 0, 0, '');
				INSERT INTO Ice.QueryTable VALUES ('EPIC06', 'Orders', 0, 'Erp.OrderHed'), ('EPIC06', 'Orders', 0, 'Erp.OrderDtl'), ('EPIC06', 'Orders', 1, 'Erp.Customer'),
					('OTHER', 'Orders', 0, 'Erp.Part'), ('EPIC06', 'Parts', 0, 'Erp.Part'), ('EPIC06', 'zSys', 1, 'Ice.UserFile');
				INSERT INTO Ice.QueryField VALUES ('EPIC06', 'Orders', 0, 1), ('EPIC06', 'Orders', 0, 1), ('EPIC06', 'Orders', 0, 0), ('EPIC06', 'Orders', 1, 1), ('EPIC06', 'Parts', 0, 0);");
			var (code, output, error) = Run (StandIn, "MySqlConnector");
			Assert.Equal (0, code);
			var baqs = Report (output).Custom.BAQs;
			Assert.Equal (new[] { "Orders", "Parts" }, baqs.Select (baq => baq.QueryID).OrderBy (id => id));
			var orders = baqs.Single (baq => baq.QueryID == "Orders");
			Assert.Equal (new object[] { "EPIC06", "ann", "Open orders", "for each OrderHed", 2, 2, true, true, false, true, true },
				new object[] { orders.Company, orders.Author, orders.Description, orders.QueryPhrase, orders.Tables, orders.CalculatedFields,
					orders.Shared, orders.Updatable, orders.External, orders.AdvancedBPMLogic, orders.Compatible });
			Assert.Empty (orders.Incompatibilities);
			var parts = baqs.Single (baq => baq.QueryID == "Parts");
			Assert.Equal (new object[] { 1, 0, false, true }, new object[] { parts.Tables, parts.CalculatedFields, parts.Shared, parts.External });
		}

		[Fact]
		public void MarksBAQsOnDroppedTables ()
		{
			// Two lists Ice.ZBOMethodSec twice, yet the expected message names it once and after
			// Ice.BpConfig, so names are expected deduplicated and sorted. Erp.XLicUser must not
			// match.
			Rows (@"INSERT INTO Ice.QueryHdr VALUES ('EPIC06', 'Two', 0, 'ann', '', 0, 0, 0, 0, ''),
					('EPIC06', 'Three', 0, 'ann', '', 0, 0, 0, 0, ''), ('EPIC06', 'None', 0, 'ann', '', 0, 0, 0, 0, '');
				INSERT INTO Ice.QueryTable VALUES ('EPIC06', 'Two', 0, 'Ice.ZBOMethodSec'), ('EPIC06', 'Two', 0, 'Ice.BpConfig'), ('EPIC06', 'Two', 0, 'Ice.ZBOMethodSec'),
					('EPIC06', 'Three', 0, 'Ice.licuser'), ('EPIC06', 'Three', 0, 'Erp.OrderHed'), ('EPIC06', 'Three', 0, 'Ice.GlbUD01'), ('EPIC06', 'Three', 0, 'Ice.DashBdRev'),
					('EPIC06', 'None', 0, 'Erp.XLicUser'), ('EPIC06', 'None', 0, 'Erp.OrderHed');");
			var baqs = Report (Run (StandIn, "MySqlConnector").output).Custom.BAQs;
			Assert.Equal (new[] { "Uses table(s) that were dropped in Brironix 10.1: Ice.BpConfig and Ice.ZBOMethodSec." },
				baqs.Single (baq => baq.QueryID == "Two").Incompatibilities);
			Assert.Equal (new[] { "Uses table(s) that were dropped in Brironix 10.1: Ice.DashBdRev, Ice.GlbUD01 and Ice.licuser." },
				baqs.Single (baq => baq.QueryID == "Three").Incompatibilities);
			Assert.False (baqs.Single (baq => baq.QueryID == "Two").Compatible);
			var none = baqs.Single (baq => baq.QueryID == "None");
			Assert.True (none.Compatible);
			Assert.Empty (none.Incompatibilities);
		}

		[Fact]
		public void ReportsErrors ()
		{
			Rows ("INSERT INTO Ice.QueryHdr VALUES ('EPIC06', 'Orders', 0, 'ann', '', 0, 0, 0, 0, '');");
			// A wrong password must still give exit code 0 and no BAQs, with the database's
			// message on standard error.
			var (code, output, error) = Run ("Server=127.0.0.1;User ID=erp;Password=wrong", "MySqlConnector");
			Assert.Equal (0, code);
			Assert.Empty (Report (output).Custom.BAQs);
			Assert.Contains ("Access denied", error);
			(code, output, error) = Run ();
			Assert.Equal (1, code);
			Assert.StartsWith ("Usage:", error);
		}
	}
}
