/*
 * xUnit tests that build a fresh SQLite site for each test from the schema script plus the Site
 * rows, then run DailyTankReport and LegacyTankReport against it through EnablerData. They check
 * the report tables, variance marks, localized labels, the transformed HTML, the legacy program's
 * output and the written HTML file. Each expected number is traced from the Site rows, whose
 * Tank_History values read as period, tank, opening dip, closing dip, transfer in, transfer out
 * and pump use.
 */
using System;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using Microsoft.Data.Sqlite;
using MELMELIN.Enabler.DataModules;
using MELMELIN.Enabler.WebData;
using Xunit;

namespace MELMELIN.Enabler.Tests
{
    /// <summary>
    /// The tests share no state except files under AppContext.BaseDirectory and the legacy program
    /// path, since each database is named after its test.
    /// </summary>
    public class ReportTests
    {
        // Three tanks, tank 2 strapped to tank 1; daily periods 5 (outside the 5-day window of period 10) and 9 (inside it).
        // Every tank: Gain_Tolerance_Vol 10, Loss_Tolerance_Vol 35, Gain_Tolerance 0.1%, Loss_Tolerance 0.4% of pump use.
        const string Site = @"
INSERT INTO Grades VALUES (1, 'Unleaded'), (2, 'Diesel');
INSERT INTO Tanks VALUES (1, 1, 1, 20000, 10, 35, 0.1, 0.4, NULL), (2, 2, 1, 20000, 10, 35, 0.1, 0.4, 1), (3, 3, 2, 10000, 10, 35, 0.1, 0.4, NULL);
INSERT INTO Pumps VALUES (1, 2), (2, 3);
INSERT INTO Periods VALUES (5, 2, '2026-12-01 00:00:00', '2026-12-01 23:00:00'), (9, 2, '2026-12-09 00:00:00', '2026-12-09 23:00:00'),
    (10, 2, '2026-12-10 00:00:00', '2026-12-10 23:00:00');
INSERT INTO Tank_History VALUES (10, 1, 10000, 10950, 0, 0, 4000), (10, 2, 8000, 5020, 0, 0, 3000), (10, 3, 6000, 4400, 500, 100, 2000),
    (9, 1, 11000, 9990, 0, 0, 2000), (9, 2, 9000, 8000, 0, 0, 1000), (9, 3, 7000, 6000, 0, 0, 1000),
    (5, 1, 12000, 11000, 0, 0, 1000), (5, 2, 9000, 8510, 0, 0, 500), (5, 3, 7000, 7000, 0, 0, 0);
INSERT INTO Tank_Delivery VALUES (1, 10, 1, 1001, 3000), (2, 10, 1, 1002, 2000), (3, 9, 1, 901, 1000);
INSERT INTO Tank_Variance_Reason VALUES (1, 'Dip error'), (2, 'Theft');";

        /// <summary>
        /// Optional SQL in changes runs after the Site rows, so a test can alter them before the
        /// data set is made.
        /// </summary>
        static EnablerData CreateSite(string changes = "", [CallerMemberName] string test = null)
        {
            // CallerMemberName makes the file name the test's own, so tests don't reuse each
            // other's databases; File.Delete does nothing when the file is absent.
            string database = Path.Combine(AppContext.BaseDirectory, test + ".sqlite");
            File.Delete(database);
            string connectionString = "Data Source=" + database;
            using (SqliteConnection connection = new SqliteConnection(connectionString))
            {
                connection.Open();
                SqliteCommand command = connection.CreateCommand();
                // Schema, site rows and changes go in one command, so they run in that order.
                command.CommandText = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "enablerdb.sql")) + Site + changes;
                command.ExecuteNonQuery();
            }
            // Nothing is loaded yet; each test or report fills the tables it needs.
            return new EnablerData(connectionString);
        }

        static DataRow Tank(DataTable table, int tankID)
        {
            // Takes the first row with that tank; a missing tank throws instead of returning null.
            return table.Select("Tank_ID=" + tankID)[0];
        }

        [Fact]
        public void CreateDataSetReport_GivesTheTankFiguresGroupsAndDayTotals()
        {
            EnablerData data = CreateSite();
            DataSet report = new DailyTankReport(ref data).CreateDataSetReport(10);

            // The order of the tables is part of what is checked, not just their presence.
            Assert.Equal(new[] { "DailyTotals", "FiveDayTotals", "ThirtyDayTotals", "Period_Close", "Tank_Delivery", "Tank_Variance_Reason" },
                report.Tables.Cast<DataTable>().Select(t => t.TableName));

            DataTable daily = report.Tables["DailyTotals"];
            DataRow tank1 = Tank(daily, 1);
            // Tank 1 in period 10: opening 10000 plus deliveries 3000 and 2000 gives 15000, less
            // pump use 4000 gives 11000, and closing 10950 minus 11000 gives -50.
            Assert.Equal(15000m, tank1["SubTotal_Book_Stock"]);
            Assert.Equal(11000m, tank1["Computed_Book_Stock"]);
            Assert.Equal(-50m, tank1["Variance_Volume"]);
            Assert.Equal(6400m, Tank(daily, 3)["SubTotal_Book_Stock"]);

            // Tank 2 strapped to tank 1: the first row of the group holds the merged figures
            Assert.Equal("1-2", tank1["Group_Str"]);
            Assert.Equal("1-2", Tank(daily, 2)["Group_Str"]);
            Assert.Equal(2, tank1["Group_Members"]);
            Assert.Equal(-1, Tank(daily, 2)["Group_Members"]);
            // The group adds tank 2's 8000 opening, 5000 computed and 3000 pump use to tank 1's
            // figures; tank 2's own variance is 5020 - 5000 = +20, so the group's is -50 + 20 =
            // -30.
            Assert.Equal(23000m, tank1["Group_SubTotal_Book_Stock"]);
            Assert.Equal(16000m, tank1["Group_Computed_Book_Stock"]);
            Assert.Equal(7000m, tank1["Group_PumpUse"]);
            Assert.Equal(-30m, tank1["Group_Variance_Volume"]);
            Assert.Equal(string.Empty, Tank(daily, 3)["Group_Str"]);

            // Period 9 is in the 5-day window, period 5 only in the 30-day one
            DataRow five = Tank(report.Tables["FiveDayTotals"], 1);
            // Periods 10 and 9 give pump use 4000 + 2000, and variances -50 and 9990 - (11000 +
            // 1000 - 2000) = -10, so -60; tank 2 adds 3000 + 1000 of pump use and +20 + 0 of
            // variance.
            Assert.Equal(6000m, five["PumpUse_By_Deliveries"]);
            Assert.Equal(-60m, five["Variance_Volume"]);
            Assert.Equal(10000m, five["Group_PumpUse"]);
            Assert.Equal(-40m, five["Group_Variance_Volume"]);
            DataRow thirty = Tank(report.Tables["ThirtyDayTotals"], 2);
            // Tank 2 over periods 10, 9 and 5: pump use 3000 + 1000 + 500 = 4500, variances +20 +
            // 0 + (8510 - 8500) = +30.
            Assert.Equal(4500m, thirty["PumpUse_By_Deliveries"]);
            Assert.Equal(30m, thirty["Variance_Volume"]);

            DataRow close = report.Tables["Period_Close"].Rows[0];
            // The window's dates are compared as strings in the current culture: period 9's close
            // first, period 10's last.
            Assert.Equal(new DateTime(2026, 12, 9, 23, 0, 0).ToString(), close["First5DayClose"]);
            Assert.Equal(new DateTime(2026, 12, 10, 23, 0, 0).ToString(), close["Last5DayClose"]);

            DataTable deliveries = report.Tables["Tank_Delivery"];
            Assert.Equal(2, deliveries.Rows.Count);
            Assert.Equal(1001, deliveries.Rows[0]["Note_Number"]);
            Assert.Equal(2, report.Tables["Tank_Variance_Reason"].Rows.Count);
        }

        [Fact]
        public void VarianceStatus_MarksGainLossAndWithinTolerance()
        {
            EnablerData data = CreateSite();
            DailyTankReport report = new DailyTankReport(ref data);
            DataTable daily = report.GetGroupedTankDataTable(10);

            // Volume tolerances apply while they are above the percentage of pump use
            Assert.Equal(-1, Tank(daily, 1)["Variance_Status"]);
            // Tank 2's +20 is over its gain tolerance of 10; tank 1's -50 is over its loss
            // tolerance of 35.
            Assert.Equal(1, Tank(daily, 2)["Variance_Status"]);
            // Tank 3: 6000 + 500 - 100 - 2000 = 4400, equal to its closing dip, so no variance.
            Assert.Equal(0, Tank(daily, 3)["Variance_Status"]);
            // The group's -30 stays inside the 35 loss tolerance even though tank 1 alone is
            // outside it.
            Assert.Equal(0, Tank(daily, 1)["Group_Variance_Status"]);

            // Over 5 days the group's pump use makes the percentage tolerance apply: -40 is within it
            DateTime first, last;
            DataTable five = report.GetGroupedFiveDayVarianceTankDataTable(10, out first, out last);
            // Over five days tank 1 alone is still marked as a loss, with -60 against a loss
            // tolerance of 35.
            Assert.Equal(-1, Tank(five, 1)["Variance_Status"]);
            Assert.Equal(0, Tank(five, 1)["Group_Variance_Status"]);

            // Smaller volume tolerances make the percentage ones apply: +20 of 5000 and -50 of 11000 are over 0.1% and 0.4%
            data = CreateSite("UPDATE Tanks SET Gain_Tolerance_Vol = 2, Loss_Tolerance_Vol = 10 WHERE Tank_ID IN (1, 2);", "PercentageTolerance");
            daily = new DailyTankReport(ref data).GetGroupedTankDataTable(10);
            Assert.Equal(-1, Tank(daily, 1)["Variance_Status"]);
            Assert.Equal(1, Tank(daily, 2)["Variance_Status"]);
        }

        [Fact]
        public void CreateDailyTankReportStrings_GivesLabelsAndNumberFormats()
        {
            EnablerData data = CreateSite();
            DailyTankReport report = new DailyTankReport(ref data);
            CultureInfo culture = CultureInfo.CurrentCulture;
            try
            {
                // Fixing the invariant culture makes the expected separators and format strings
                // independent of the machine.
                CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
                DataRow text = report.CreateDailyTankReportStrings().Tables["StaticText"].Rows[0];
                Assert.Equal("Daily Tank Reconciliation Report", text["Title"]);
                Assert.Equal("Dip Stock", text["DipStock"]);
                Assert.Equal(".", text["Decimal_Separator"]);
                Assert.Equal(",", text["Number_Group_Separator"]);
                Assert.Equal("##,###,###,##0.000", text["Volume_Format_String"]);
                Assert.Equal("0.00%", text["Percent_Format_String"]);

                // Separators the report can't show fall back to '.' and ','
                CultureInfo odd = (CultureInfo)CultureInfo.InvariantCulture.Clone();
                odd.NumberFormat.NumberDecimalSeparator = "/";
                odd.NumberFormat.NumberGroupSeparator = "_";
                CultureInfo.CurrentCulture = odd;
                text = report.CreateDailyTankReportStrings().Tables["StaticText"].Rows[0];
                Assert.Equal(".", text["Decimal_Separator"]);
                Assert.Equal(",", text["Number_Group_Separator"]);
                Assert.Equal("##,###,###,##0.000", text["Volume_Format_String"]);
            }
            finally
            {
                // The culture is restored even when an assertion fails, so later tests run under
                // the machine's culture.
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void CreateReport_TransformsTheReportWithItsView()
        {
            EnablerData data = CreateSite();
            DailyTankReport report = new DailyTankReport(ref data);
            string html = report.CreateReport(10).ToString();

            Assert.Contains("<h1>Daily Tank Reconciliation Report</h1>", html);
            Assert.Contains("<tr><td>1</td><td>1-2</td>", html);
            Assert.Contains("<tr><td>2</td><td>1-2</td>", html);
            Assert.Contains("<tr><td>3</td><td></td><td>Diesel</td>", html);
            Assert.Contains("-50.000", html);
            Assert.Contains("<td>1001</td>", html);
            Assert.Contains("<td>Dip error</td>", html);
            // CreateReport also leaves the XML it transformed in the report directory, named by
            // report and period, pointing at the report's XSL.
            Assert.Contains("<?xml-stylesheet type=\"text/xsl\" href=\"" + report.ReportDirectory + "DailyTankReport.xsl\"?>",
                File.ReadAllText(report.ReportDirectory + "DailyTankReport_10.xml"));
        }

        [Fact]
        public void LegacyCreateReport_ReturnsTheLegacyProgramsPage()
        {
            File.Copy(Path.Combine(AppContext.BaseDirectory, "FuelReconReport"), @"C:\Enabler\FuelReconReport.exe", true);
            File.SetUnixFileMode(@"C:\Enabler\FuelReconReport.exe", UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
            EnablerData data = CreateSite();
            data.LoadPeriods();
            LegacyTankReport report = new LegacyTankReport(ref data);

            // The expected text carries period 10's create and close times in yyyyMMddHHmmss form.
            Assert.Contains("Period 10 from 20261210000000 to 20261210230000", report.CreateReport(10).ToString());
            // Period 99 is not among the loaded periods, and the report gives null for it.
            Assert.Null(report.CreateReport(99));
        }

        [Fact]
        public void CreateHtmlFile_WritesTheReportAfterTheCharsetLine()
        {
            EnablerData data = CreateSite();
            string file = Path.Combine(AppContext.BaseDirectory, "CreateHtmlFile.html");
            new DailyTankReport(ref data).CreateHtmlFile(file, new StringBuilder("<html></html>"));

            // The charset line is written with no line break before the given content, and the
            // whole file is compared.
            Assert.Equal("<META http-equiv=\"content-type\" content=\"text/html; charset=UTF-8\" /><html></html>", File.ReadAllText(file));
        }
    }
}
