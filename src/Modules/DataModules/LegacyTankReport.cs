/*
 * Builds a report for one period by running an external program with the period's start and close
 * times, waiting for it to exit, and reading back the HTML file it writes into ReportDirectory.
 * CreateReport returns null if the program or the period cannot be found, or if any step throws.
 * The second class is an XmlTextWriter that puts an xml-stylesheet processing instruction right
 * after the XML declaration, and writes that declaration itself if the first element comes before
 * one.
 */
using System.Data;
using System.Text;
using System.Diagnostics;
using System.IO;
using System.Xml;
using MELMELIN.Enabler.WebData;

namespace MELMELIN.Enabler.DataModules
{
	//	***************************************************************************
	//	LegacyTankReport
	//	***************************************************************************
	public class LegacyTankReport : BaseReport
	{
		/// <summary>
		/// CreateReport returns null without starting anything when nothing exists at this path.
		/// </summary>
		const string LEGACY_REPORT_FILE = @"C:\Enabler\FuelReconReport.exe";
		const string CSS_DIRECTORY = @"/css/";

		public LegacyTankReport(ref EnablerData enablerData) : base(ref enablerData)
		{
			ReportName = "LegacyTankReport";
		}

		//	***************************************************************************
		//	Method:  CreateReport(int)
		//	***************************************************************************
		//	Create the Legacy Tank Report.
		public override StringBuilder CreateReport(int periodID)
		{
			StringBuilder html = null;

			// The external program is told to write this file name, so period 12 gives
			// "LegacyTankReport_12.html"; it is later opened as ReportDirectory plus this name
			// with no separator added.
			string htmlFile = ReportName + "_" + periodID + ".html";

			if (!File.Exists(LEGACY_REPORT_FILE))
			{
				return html;
			}

			ProcessStartInfo startInfo = new ProcessStartInfo();
			startInfo.CreateNoWindow = false;
			startInfo.UseShellExecute = false;
			startInfo.FileName = LEGACY_REPORT_FILE;
			startInfo.WindowStyle = ProcessWindowStyle.Hidden;

			DataEntity.enablerdbDataSet.PeriodsRow period = EnablerDS.Periods.FindByPeriod_ID(periodID);
			if (period == null)
			{
				return html;
			}
			// Zero-padded fields with no separators, year first; for example month 3 is written as
			// 03 and minute 8 as 08.
			string formatPeriod = "{0:0000}{1:00}{2:00}{3:00}{4:00}{5:00}";
			string fromDateTime = string.Format(formatPeriod, period.Period_Create_TS.Year, period.Period_Create_TS.Month, period.Period_Create_TS.Day, period.Period_Create_TS.Hour, period.Period_Create_TS.Minute, period.Period_Create_TS.Second);
			string toDateTime = string.Format(formatPeriod, period.Period_Close_DT.Year, period.Period_Close_DT.Month, period.Period_Close_DT.Day, period.Period_Close_DT.Hour, period.Period_Close_DT.Minute, period.Period_Close_DT.Second);
			// Positional arguments in order: period ID, create time, close time, output file name,
			// 0, the fixed values, ReportDirectory, then the CSS path.
			startInfo.Arguments = string.Format("{0} {1} {2} {3} {4} 5 30 True {5} {6}", periodID, fromDateTime, toDateTime, htmlFile, 0, ReportDirectory, CSS_DIRECTORY);
			// A failure while starting the program or reading its output falls into the empty
			// catch, so html stays null.
			try
			{
				using (Process myProcess = Process.Start(startInfo))
				{
					// Blocking here lets the program finish writing the HTML file before it is
					// read.
					myProcess.WaitForExit();
				}

				StreamReader myReader = new StreamReader(ReportDirectory + htmlFile);
				html = new StringBuilder();
				html.Append(myReader.ReadToEnd());
				myReader.Close();
			}
			catch
			{
			}

			return html;
		}


		//	LRT does not support CreateDataSetReport since it uses dos to build the report.
		public override DataSet CreateDataSetReport(int parameter)
		{
			//	Not Supported.
			return null;
		}
	}

	//**************************************************************************
	// XmlTextWriterWithStyleSheet
	//**************************************************************************
	//	  Utility function used to write a proper style letter for XML output.
	//	  The basic function is to add a proper xml-stylesheet statement in the
	//	  proper order expected.  .<xml>.<stylesheet>.<doctype>.<html>....
	public class XmlTextWriterWithStyleSheet : XmlTextWriter
	{
		private string xslStylesheetFilename;
		private bool xmlDeclWritten = false;

		public XmlTextWriterWithStyleSheet(System.IO.TextWriter writer, string stylesheetFilename) 
			: base(writer)
		{
			xslStylesheetFilename = stylesheetFilename;
			xmlDeclWritten = false;
		}

		/// <summary>
		/// The flag is set first so that WriteStartElement does not start a second document, and
		/// the stylesheet instruction lands before any root element.
		/// </summary>
		public override void WriteStartDocument(bool standalone)
		{
			xmlDeclWritten = true;
			base.WriteStartDocument(standalone);
			base.WriteProcessingInstruction("xml-stylesheet", 
				string.Format("type=\"text/xsl\" href=\"{0}\"", xslStylesheetFilename));
		}

		public override void WriteStartElement(string prefix, string localName, string nsUri)
		{
			// Writes a standalone declaration and the stylesheet instruction before the first
			// element; after that the flag is true, so this happens only once.
			if (!xmlDeclWritten)
				this.WriteStartDocument(true);
			base.WriteStartElement(prefix, localName, nsUri);
		}
	}
}
