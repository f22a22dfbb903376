using System;
using System.IO;
using Microsoft.Data.Sqlite;
using MELMELIN.Enabler.DataModules;
using MELMELIN.Enabler.WebData;

namespace MELMELIN.Enabler.Example
{
    /// <summary>
    /// Does the part of the Enabler web page: makes the site's database, runs both tank reports
    /// for its last daily period and saves them as HTML files.
    /// </summary>
    class Program
    {
        const string LEGACY_REPORT_FILE = @"C:\Enabler\FuelReconReport.exe";

        static void Main()
        {
            // The database, made anew from the schema and the site's rows
            string database = Path.Combine(AppContext.BaseDirectory, "enablerdb.sqlite");
            File.Delete(database);
            string connectionString = "Data Source=" + database;
            using (SqliteConnection connection = new SqliteConnection(connectionString))
            {
                connection.Open();
                SqliteCommand command = connection.CreateCommand();
                command.CommandText = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "enablerdb.sql")) +
                    File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "site.sql"));
                command.ExecuteNonQuery();
            }

            // The stand-in of the legacy report program, where LegacyTankReport looks for it
            File.Copy(Path.Combine(AppContext.BaseDirectory, "FuelReconReport"), LEGACY_REPORT_FILE, true);
            File.SetUnixFileMode(LEGACY_REPORT_FILE, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);

            EnablerData data = new EnablerData(connectionString);
            data.LoadPeriods();
            int periodID = (int)data.Periods.Select("Period_Type = 2", "Period_Close_DT DESC")[0]["Period_ID"];

            BaseReport[] reports = { new DailyTankReport(ref data), new LegacyTankReport(ref data) };
            foreach (BaseReport report in reports)
            {
                string htmlFile = Path.GetFullPath(report.ReportDirectory + report.ReportName + "_" + periodID + ".html");
                report.CreateHtmlFile(htmlFile, report.CreateReport(periodID));
                Console.WriteLine(htmlFile);
            }
        }
    }
}
