using System;
using System.Data.Linq;

namespace Brironix.ERPAnalyser.Core
{
	/// <summary>
	/// Names a probe script, for Utils.RunProbeScript.
	/// </summary>
	[AttributeUsage (AttributeTargets.Class)]
	public class ProbeScriptAttribute : Attribute
	{
		public ProbeScriptAttribute (string name)
		{
			Name = name;
		}

		public string Name { get; }
	}

	/// <summary>
	/// Utils.RunProbeScript builds subclasses by reflection, so each needs a public parameterless
	/// constructor and a ProbeScript attribute.
	/// </summary>
	public abstract class ProbeScript<T>
	{
		/// <summary>
		/// The ERP's database.
		/// </summary>
		public DataContext Db { get; set; }

		public abstract T Run ();
	}
}
