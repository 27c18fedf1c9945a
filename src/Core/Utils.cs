using System;
using System.Data.Common;
using System.Data.Linq;
using System.Linq;
using System.Reflection;

namespace Brironix.ERPAnalyser.Core
{
	public static class Utils
	{
		/// <summary>
		/// Connection string of the ERP's database.
		/// </summary>
		public static string ConnectionString { get; set; }

		/// <summary>
		/// Invariant name of the ADO.NET provider that reaches the ERP's database.
		/// </summary>
		public static string ProviderName { get; set; }

		/// <summary>
		/// Runs the probe script of that name on the ERP's database.
		/// </summary>
		/// <returns>The script's result, or default(T) where it can't run</returns>
		public static T RunProbeScript<T> (string name)
		{
			// Exactly one type here must carry the name; none or several throw, and the catch
			// below doesn't cover that.
			var type = typeof (Utils).Assembly.GetTypes ()
				.Single (t => t.GetCustomAttribute<ProbeScriptAttribute> ()?.Name == name);
			var script = (ProbeScript<T>) Activator.CreateInstance (type);
			try {
				using (var connection = DbProviderFactories.GetFactory (ProviderName).CreateConnection ()) {
					connection.ConnectionString = ConnectionString;
					script.Db = new DataContext (connection);
					// Run must materialise its result, because the connection is disposed as soon
					// as it returns.
					return script.Run ();
				}
			} catch (DbException exception) {
				Console.Error.WriteLine (exception.Message);
				return default (T);
			}
		}
	}
}
