/*
 * Reads every query definition whose SystemFlag is false from three database tables and reshapes
 * them into an XML-serializable BAQData document. Run loads the header, table and calculated-field
 * rows into memory. It then builds one DynamicQuery per header, matching table and field rows to
 * it by the pair of Company and QueryID. BAQProbe asks for this data by the same "BAQs" name.
 */
using System;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Data.Linq.Mapping;
using Brironix.ERPAnalyser.Core;
using System.Linq;

namespace Brironix.ERPAnalyser.Probe
{
	/// <summary>
	/// One exported query record, serialized as a t-Exports element. The property names match the
	/// element names, so renaming a property does not change the XML.
	/// </summary>
	[XmlRoot(ElementName="t-Exports")]
	public class DynamicQuery
	{
		[XmlElement(ElementName="ExportID")]
		public string ExportID
		{
			get;
			set;
		}
		[XmlElement(ElementName="Description")]
		public string Description
		{
			get;
			set;
		}
		[XmlElement(ElementName="GeneratedQueryPhrase")]
		public string GeneratedQueryPhrase
		{
			get;
			set;
		}
		[XmlElement(ElementName="SelFields")]
		public string SelFields
		{
			get;
			set;
		}
		[XmlElement(ElementName="Company")]
		public string Company
		{
			get;
			set;
		}
		[XmlElement(ElementName="DcdUserID")]
		public string DcdUserID
		{
			get;
			set;
		}
		[XmlElement(ElementName="Updatable")]
		public bool Updatable
		{
			get;
			set;
		}
		[XmlElement(ElementName="IsShared")]
		public bool IsShared
		{
			get;
			set;
		}
		[XmlElement(ElementName="GlobalQuery")]
		public bool GlobalQuery
		{
			get;
			set;
		}
		[XmlElement(ElementName="SysRowID")]
		public string SysRowID
		{
			get;
			set;
		}
		[XmlElement(ElementName="SysRevID")]
		public int SysRevID
		{
			get;
			set;
		}
		/// <summary>
		/// Tilde-separated list of table names, for example "Ice.QueryHdr~Erp.Part", or an empty
		/// string when the query has no non-system table rows.
		/// </summary>
		[XmlElement(ElementName="TableNames")]
		public string TableNames
		{
			get;
			set;
		}
		/// <summary>
		/// This holds a count of calculated fields, not the fields themselves.
		/// </summary>
		[XmlElement(ElementName="CalculatedFields")]
		public int CalculatedFields
		{
			get;
			set;
		}
		[XmlElement(ElementName="HasIncompatibleQualifier")]
		public bool HasIncompatibleQualifier
		{
			get;
			set;
		}
		[XmlElement(ElementName="IsExternal")]
		public bool IsExternal
		{
			get;
			set;
		}
	}

	/// <summary>
	/// The document root; each DynamicQuery in the list becomes a repeated t-Exports element
	/// directly under BAQData.
	/// </summary>
	[XmlRoot(ElementName="BAQData")]
	public class BAQData
	{
        [XmlElement(ElementName="t-Exports")]
        public List<DynamicQuery> DynamicQuerys
        {
            get;
            set;
        }
        /// <summary>
        /// Serialized as an attribute in the xmlns namespace, so it is written as a namespace
        /// declaration for the xsi prefix.
        /// </summary>
        [XmlAttribute(AttributeName = "xsi", Namespace = "http://www.w3.org/2000/xmlns/")]
        public string Xsi
        {
            get;
            set;
        }
	}

	/// <summary>
	/// Row mapping for the query header table; Run reads only rows whose SystemFlag is false.
	/// </summary>
	[Table (Name = "Ice.QueryHdr")]
	public class QueryHdr
	{
		[Column]
		public string Company { get; set; }
		[Column]
		public string QueryID { get; set; }
		[Column]
		public bool SystemFlag { get; set; }
		[Column]
		public string AuthorID { get; set; }
		[Column]
		public string Description { get; set; }
		[Column]
		public bool IsShared { get; set; }
		[Column]
		public bool IsGlobal { get; set; }
		[Column]
		public bool Updatable { get; set; }
		[Column]
		public bool ExtQuery { get; set; }
		[Column]
		public string DisplayPhrase { get; set; }
	}

	/// <summary>
	/// One row per table that a query uses, keyed to its header by Company and QueryID.
	/// </summary>
	[Table (Name = "Ice.QueryTable")]
	public class QueryTable
	{
		[Column]
		public string Company { get; set; }
		[Column]
		public string QueryID { get; set; }
		[Column]
		public bool SystemFlag { get; set; }
		[Column]
		public string DBTableName { get; set; }
	}

	/// <summary>
	/// One row per query field; Run keeps only calculated, non-system rows and needs them only for
	/// counting.
	/// </summary>
	[Table (Name = "Ice.QueryField")]
	public class QueryField
	{
		[Column]
		public string Company { get; set; }
		[Column]
		public string QueryID { get; set; }
		[Column]
		public bool SystemFlag { get; set; }
		[Column]
		public bool IsCalculated { get; set; }
	}

	[ProbeScript ("BAQs")]
	public class BAQsScript : ProbeScript<BAQData>
	{
		/// <summary>
		/// Each ToList runs its query once, so the per-header matching below filters in-memory
		/// lists rather than issuing a database query for every header.
		/// </summary>
		public override BAQData Run ()
		{
			var headers = Db.GetTable<QueryHdr> ()
				.Where (header => !header.SystemFlag)
				.ToList ();
			var tables = Db.GetTable<QueryTable> ()
				.Where (table => !table.SystemFlag)
				.ToList ();
			var calculatedFields = Db.GetTable<QueryField> ()
				.Where (field => !field.SystemFlag && field.IsCalculated)
				.ToList ();
			// Tables are joined in the order the table query returned them; for a header with rows
			// "A" and "B" TableNames becomes "A~B", and with no rows it is "". CalculatedFields is
			// the number of matching calculated rows, so 0 when none match. SysRowID, SysRevID,
			// SelFields and HasIncompatibleQualifier are given fixed values rather than read from
			// the database.
			return new BAQData {
                DynamicQuerys = new List<DynamicQuery>(headers.Select (header => new DynamicQuery {
					Company = header.Company,
					ExportID = header.QueryID,
					DcdUserID = header.AuthorID,
					Description = header.Description,
					IsShared = header.IsShared,
					GlobalQuery = header.IsGlobal,
					Updatable = header.Updatable,
					IsExternal = header.ExtQuery,
					GeneratedQueryPhrase = header.DisplayPhrase,
					SysRowID = null,
					SysRevID = 0,
					SelFields = null,
					TableNames = string.Join("~", tables.Where (table => table.Company == header.Company && table.QueryID == header.QueryID)
						.Select (table => table.DBTableName)),
					CalculatedFields = calculatedFields.Where (field => field.Company == header.Company && field.QueryID == header.QueryID).Count (),
					HasIncompatibleQualifier = false
				}))
			};
		}
	}
}
