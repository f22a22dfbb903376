using MELMELIN.Enabler;
using System;
using System.Data;
using System.IO;
using System.Text;
using MELMELIN.Enabler.WebData;
using MELMELIN.Enabler.DataModules;
using MELMELIN.Enabler.Utilities;

namespace MELMELIN.Enabler.DataModules {
	/// <summary>
	/// Classe pai dos relatórios
	/// </summary>
	public abstract class BaseReport {

		#region Fields

		/// <summary>
		/// Enabler Data
		/// </summary>
		protected EnablerData EnablerDS;

		/// <summary>
		/// Report Directory
		/// </summary>
		public string ReportDirectory;

		/// <summary>
		/// Report Name
		/// </summary>
		public string ReportName;

		#endregion

		#region Constructors

		/// <summary>
		/// Construtor
		/// </summary>
		public BaseReport(ref EnablerData enablerData) {

			ReportDirectory = Utilities.Params.EnablerWebDirectory + "/reports/";
			ReportDirectory = ReportDirectory.Replace("\\", "/");

			EnablerDS = enablerData;
		}

		#endregion

		#region Public methods

		/// <summary>
		/// Creates the report.
		/// </summary>
		/// <param name="parameter">Parametro numerico, que pode representar um ID, por exemplo</param>
		public abstract StringBuilder CreateReport(int parameter);

		public abstract DataSet CreateDataSetReport(int parameter);

		public void CreateHtmlFile(string htmlFile, StringBuilder reportResult) {
			// Write meta charset in the top of the file
			reportResult.Insert(0, "<META http-equiv=\"content-type\" content=\"text/html; charset=UTF-8\" />");

			// Write to html file
			File.WriteAllText(htmlFile, reportResult.ToString());
		}

		#endregion
	}
}
