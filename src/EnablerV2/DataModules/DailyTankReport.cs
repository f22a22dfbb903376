using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Xml;
using System.Globalization;
using System.Xml.Xsl;
using System.Text;

using MELMELIN.Enabler.WebData;
using MELMELIN.Enabler.DataEntity;
using MELMELIN.Enabler.PageResources;
using System.Linq;

namespace MELMELIN.Enabler.DataModules
{

    public class DailyTankReport : BaseReport
    {
        /// <summary>
        /// These strings must match the DailyTankReport column names and the element names the
        /// stylesheet selects. Renaming one without the other leaves the cell or XPath empty.
        /// </summary>
        public static class DailyTankReportElements
        {
            public const String DailyTotalsDataName = "DailyTotals";
            public const String Period1TotalsDataName = "FiveDayTotals";
            public const String Period2TotalsDataName = "ThirtyDayTotals";
            public const String PeriodCloseDataName = "Period_Close";
            public const String StaticTextDataName = "StaticText";

            public static class Elements
            {
                public static string Open_DipStock = "Open_DipStock";
                public static string Delivery = "Delivery";
                public static string Transfer_In = "Transfer_In";
                public static string Transfer_Out = "Transfer_Out";
                public static string PumpUse_By_Deliveries = "PumpUse_By_Deliveries";
                public static string Close_DipStock = "Close_DipStock";

                public static string Tank_ID = "Tank_ID";
                public static string Tank_Number = "Tank_Number";
                public static string Gain_Tolerance_Vol = "Gain_Tolerance_Vol";
                public static string Loss_Tolerance_Vol = "Loss_Tolerance_Vol";
                public static string Gain_Tolerance = "Gain_Tolerance";
                public static string Loss_Tolerance = "Loss_Tolerance";
                public static string StrappedTankID = "StrappedTankID";

                public static string Open_Date_Locale = "Open_Date_Locale";
                public static string Close_Date_Locale = "Close_Date_Locale";
                public static string SubTotal_Book_Stock = "SubTotal_Book_Stock";
                public static string Computed_Book_Stock = "Computed_Book_Stock";
                public static string Variance_Volume = "Variance_Volume";
                public static string Variance_Percentage = "Variance_Percentage";
                public static string Variance_Status = "Variance_Status";
                public static string Group_ID = "Group_ID";
                public static string Group_Members = "Group_Members";
                public static string Group_Str = "Group_Str";
                public static string Group_PumpUse = "Group_PumpUse";
                public static string Group_SubTotal_Book_Stock = "Group_SubTotal_Book_Stock";
                public static string Group_Computed_Book_Stock = "Group_Computed_Book_Stock";
                public static string Group_Variance_Volume = "Group_Variance_Volume";
                public static string Group_Variance_Percentage = "Group_Variance_Percentage";
                public static string Group_Variance_Status = "Group_Variance_Status";

                public static string Period1DayFirstClose = "First5DayClose";
                public static string Period1DayLastClose = "Last5DayClose";
                public static string Period2DayFirstClose = "First30DayClose";
                public static string Period2DayLastClose = "Last30DayClose";
            }

            public static class TextElements
            {
                public static String Title = "Title";
                public static String CloseDate = "CloseDate";
                public static String OpenDate = "OpenDate";
                public static String Period = "Period";
                public static String Tank = "Tank";
                public static String Number = "Number";
                public static String LinkedTo = "LinkedTo";
                public static String Product = "Product";
                public static String Capacity = "Capacity";
                public static String InitialStock = "InitialStock";
                public static String Deliveries = "Deliveries";
                public static String Transfers = "Transfers";
                public static String SubTotal = "SubTotal";
                public static String PumpUse = "PumpUse";
                public static String BookStock = "BookStock";
                public static String DipStock = "DipStock";
                public static String Variance = "Variance";
                public static String ByVolume = "ByVolume";
                public static String ByPercentage = "ByPercentage";
                public static String DayVariance = "DayVariance";
                public static String VarianceReasons = "VarianceReasons";
                public static String NoteNumber = "NoteNumber";
                public static String DeliveryVolume = "DeliveryVolume";
                public static String VarianceConfirmationText = "VarianceConfirmationText";
                public static String Signature = "Signature";
                public static String ApproversName = "ApproversName";
                public static String VarianceID = "VarianceID";
                public static String VarianceDescription = "VarianceDescription";

                public static String Number_Group_Separator = "Number_Group_Separator";
                public static String Decimal_Separator = "Decimal_Separator";
                public static String Volume_Decimals = "Volume_Decimals";
                public static String Percent_Symbol = "Percent_Symbol";
                public static String Volume_Format_String = "Volume_Format_String";
                public static String Percent_Format_String = "Percent_Format_String";
            }
        }

        public DailyTankReport(ref EnablerData enablerData)
            : base(ref enablerData)
        {
            // ReportName forms the .xsl, data and strings file names, and is also used as the
            // DataSet name.
            ReportName = "DailyTankReport";
        }

        /// <summary>
        /// DBNull becomes 0, so missing readings count as zero in every sum and comparison. Other
        /// values go through Convert.ToDecimal and throw if they are not numeric.
        /// </summary>
        private decimal ConvertToDecimal(Object value)
        {
            if (value is DBNull)
                return 0;
            else
                return Convert.ToDecimal(value);
        }

        /// <summary>
        /// Returns 1 for a gain, -1 for a loss and 0 otherwise. The gain check runs first, so a row
        /// is never flagged as both. Each side picks its test by comparing the percentage
        /// tolerance, applied to pump use, against the volume tolerance. Example: pump use 10000 at
        /// 0.5% gives 50. If the volume tolerance is 40, then 50 &gt; 40, so the percentage test is
        /// used. If the volume tolerance is 60, the volume test against 60 is used.
        /// </summary>
        private int GetVarianceStatus(decimal tankVarianceVolume, decimal tankVariancePercentage, decimal pumpUse, 
            decimal tankGainVolume, decimal tankLossVolume, decimal gradeGainVolumeP, decimal gradeLossVolumeP)
        {
            bool isPercentageOfTankGain = true;
            bool isPercentageOfTankLoss = true;
            int varianceStatus = 0;  // 1 = gain, -1 = loss

            // Get the gain and lost percentage tank values
            decimal gainPercentageTankVolume = pumpUse * (gradeGainVolumeP / 100);
            decimal lossPercentageTankVolume = pumpUse * (gradeLossVolumeP / 100);

            // Compare to either the volume tolerance (whichever is less) to 
            // determine which to use for calculations
            if (gainPercentageTankVolume > tankGainVolume)
                isPercentageOfTankGain = false;

            if (lossPercentageTankVolume > tankLossVolume)
                isPercentageOfTankLoss = false;

            // Check for Gain status
            if (isPercentageOfTankGain)
            {
                // The signed value is compared here, so a negative variance can never produce a
                // gain status.
                if (tankVarianceVolume > tankGainVolume)
                {
                    varianceStatus = 1;
                }
            }
            else
            {
                // tankVariancePercentage is a fraction (variance / book stock, e.g. -0.0045), not
                // a value times 100, so the grade percentage is divided by 100 before comparing.
                if (tankVariancePercentage > gradeGainVolumeP / 100)
                {
                    varianceStatus = 1;
                }
            }

            // If Gain status was not set earlier then check Loss status
            if (varianceStatus == 0)
            {
                if (isPercentageOfTankLoss)
                {
                    // The loss tests use the magnitude, because loss variances arrive as negative
                    // numbers.
                    if (Math.Abs(tankVarianceVolume) > tankLossVolume)
                    {
                        varianceStatus = -1;
                    }
                }
                else
                {
                    if (Math.Abs(tankVariancePercentage) > gradeLossVolumeP / 100)
                    {
                        varianceStatus = -1;
                    }
                }
            }

            // Normal status of 0 will be returned if both checks fail
            return varianceStatus;
        }

        public DataTable GetGroupedTankDataTable(int periodID)
        {
            // Get a copy since we don't want to clobber our cached data set
            enablerdbDataSet.DailyTankReportDataTable DTRDataTable = EnablerDS.GetDailyTankReportDataTable(periodID);
            DataTable dt = DTRDataTable.CopyToDataTable<enablerdbDataSet.DailyTankReportRow>();

            // Add new columns for infamous MELMELINPrint compatibility
            dt.Columns.Add(DailyTankReportElements.Elements.Open_Date_Locale, typeof(string));
            dt.Columns.Add(DailyTankReportElements.Elements.Close_Date_Locale, typeof(string));
            dt.Columns.Add(DailyTankReportElements.Elements.SubTotal_Book_Stock, typeof(decimal));
            dt.Columns.Add(DailyTankReportElements.Elements.Computed_Book_Stock, typeof(decimal));
            dt.Columns.Add(DailyTankReportElements.Elements.Variance_Volume, typeof(decimal));
            // Percentages are stored as fractions, e.g. 0.012 for 1.2%. The percent format string
            // is what scales them for display.
            dt.Columns.Add(DailyTankReportElements.Elements.Variance_Percentage, typeof(decimal));
            dt.Columns.Add(DailyTankReportElements.Elements.Variance_Status, typeof(int));
            dt.Columns.Add(DailyTankReportElements.Elements.Group_ID, typeof(int));
            dt.Columns.Add(DailyTankReportElements.Elements.Group_Members, typeof(int));
            dt.Columns.Add(DailyTankReportElements.Elements.Group_Str, typeof(string));
            dt.Columns.Add(DailyTankReportElements.Elements.Group_PumpUse, typeof(decimal));
            dt.Columns.Add(DailyTankReportElements.Elements.Group_SubTotal_Book_Stock, typeof(decimal));
            dt.Columns.Add(DailyTankReportElements.Elements.Group_Computed_Book_Stock, typeof(decimal));
            dt.Columns.Add(DailyTankReportElements.Elements.Group_Variance_Volume, typeof(decimal));
            dt.Columns.Add(DailyTankReportElements.Elements.Group_Variance_Percentage, typeof(decimal));
            dt.Columns.Add(DailyTankReportElements.Elements.Group_Variance_Status, typeof(int));

            // 
            // Calculate the individual Tank Trial (wetstock) values
            // 
            foreach (DataRow r in dt.Rows)
            {
                // Set temp date strings (used by MELMELINPrint)
                r[DailyTankReportElements.Elements.Open_Date_Locale] = r["Period_Create_TS"].ToString();
                r[DailyTankReportElements.Elements.Close_Date_Locale] = r["Period_Close_DT"].ToString();

                // Don't let sql deal with nulls (lookups)
                r[DailyTankReportElements.Elements.Group_ID] = 0;
                r[DailyTankReportElements.Elements.Group_Members] = 0;
                r[DailyTankReportElements.Elements.Group_Str] = string.Empty;
                r[DailyTankReportElements.Elements.Group_PumpUse] = 0;

                // Worked example: open 10000 + delivery 5000 + in 0 - out 0 = 15000 subtotal. Less
                // pump use 4000 gives 11000 book stock. A close dip of 10950 gives variance -50
                // and percentage -50 / 11000 ≈ -0.0045. Null source columns count as 0.
                r[DailyTankReportElements.Elements.SubTotal_Book_Stock] =
                    ConvertToDecimal(r[DailyTankReportElements.Elements.Open_DipStock]) + 
                    ConvertToDecimal(r[DailyTankReportElements.Elements.Delivery]) +
                    ConvertToDecimal(r[DailyTankReportElements.Elements.Transfer_In]) -
                    ConvertToDecimal(r[DailyTankReportElements.Elements.Transfer_Out]);

                r[DailyTankReportElements.Elements.Computed_Book_Stock] =
                    ConvertToDecimal(r[DailyTankReportElements.Elements.SubTotal_Book_Stock]) -
                    ConvertToDecimal(r[DailyTankReportElements.Elements.PumpUse_By_Deliveries]);

                r[DailyTankReportElements.Elements.Variance_Volume] =
                    ConvertToDecimal(r[DailyTankReportElements.Elements.Close_DipStock]) - 
                    ConvertToDecimal(r[DailyTankReportElements.Elements.Computed_Book_Stock]);
                
                // When book stock is zero or negative, Variance_Percentage is left as DBNull.
                // GetVarianceStatus then receives 0 for it through ConvertToDecimal.
                if (ConvertToDecimal(r[DailyTankReportElements.Elements.Computed_Book_Stock]) > 0)
                {
                    r[DailyTankReportElements.Elements.Variance_Percentage] =
                        ConvertToDecimal(r[DailyTankReportElements.Elements.Variance_Volume]) /
                        ConvertToDecimal(r[DailyTankReportElements.Elements.Computed_Book_Stock]);
                }

                r[DailyTankReportElements.Elements.Variance_Status] = GetVarianceStatus(
                    ConvertToDecimal(r[DailyTankReportElements.Elements.Variance_Volume]),
                    ConvertToDecimal(r[DailyTankReportElements.Elements.Variance_Percentage]),
                    ConvertToDecimal(r[DailyTankReportElements.Elements.PumpUse_By_Deliveries]),
                    ConvertToDecimal(r[DailyTankReportElements.Elements.Gain_Tolerance_Vol]),
                    ConvertToDecimal(r[DailyTankReportElements.Elements.Loss_Tolerance_Vol]),
                    ConvertToDecimal(r[DailyTankReportElements.Elements.Gain_Tolerance]),
                    ConvertToDecimal(r[DailyTankReportElements.Elements.Loss_Tolerance]));
            }

            // At this point the DataTable only contains the individual tank wetstock
            // Calculate and add the Group values so we can include merged rows in the resulting report

            // Link strapped tanks into groups by relating their StrappedTankID to the other tanks
            int groupCount = 0;
            // Group_ID 0 means the tank is in no group. Group ids are allocated from 1 upwards,
            // and groupCount ends as the highest id used.
            foreach (DataRow r in dt.Rows)
            {
                r[DailyTankReportElements.Elements.Group_Members] = 0;
                if (!r.IsNull(DailyTankReportElements.Elements.StrappedTankID))
                {
                    int id = Convert.ToInt32(r[DailyTankReportElements.Elements.StrappedTankID]);
                    if (id != 0)
                    {
                        // Find the tank this row is strapped to
                        string filter = DailyTankReportElements.Elements.Tank_ID + "=" + id.ToString();
                        // Only the first tank with the matching Tank_ID is used. If the
                        // strapped-to tank is not in this period's data, the row keeps Group_ID 0.
                        DataRow[] lfDr = dt.Select(filter, DailyTankReportElements.Elements.Tank_ID + " ASC");
                        if (lfDr.Length > 0)
                        {
                            // Get whatever group id is there since its the group id of the member of the other filter
                            DataRow otherRow = lfDr[0];
                            int existingGroupID = Convert.ToInt32(otherRow[DailyTankReportElements.Elements.Group_ID]);

                            // If the tank that the current row is tied to has no group ID yet 
                            // create a new one
                            if (existingGroupID == 0)
                            {
                                groupCount++;
                                existingGroupID = groupCount;
                            }

                            otherRow[DailyTankReportElements.Elements.Group_ID] = existingGroupID;
                            // The target tank's id always wins. Any id this row was given earlier,
                            // as someone else's target, is replaced.
                            r[DailyTankReportElements.Elements.Group_ID] = existingGroupID;
                        }
                    }
                }
            }

            // Go through each group id and determine grouped member data from any
            // matching group id, store a string represenation of the members in the merged rows vars
            // so MELMELINPrint can use it later on
            for (int gid = 1; gid <= groupCount; gid++)
            {
                string groupFilter = DailyTankReportElements.Elements.Group_ID + "=" + gid.ToString();
                DataRow[] lfDr = dt.Select(groupFilter);

                if (lfDr.Length > 0)
                {
                    // The first row Select returns becomes the group's carrier. It holds the
                    // member count and all Group_* totals. The other members get -1 in
                    // Group_Members, and their Group_* totals stay 0 or null.
                    DataRow firstGroupRow = lfDr[0];

                    // The first row of the group holds the number of members
                    firstGroupRow[DailyTankReportElements.Elements.Group_Members] = lfDr.Length;

                    // Store sum for group values of members in the first row we find
                    decimal groupSubTotal = 0;
                    decimal groupComputedBookStock = 0;
                    decimal groupVarianceVolume = 0;
                    decimal groupPumpUse = 0;

                    // Store human readable list of tanks in a string
                    string groupStr = string.Empty;

                    foreach (DataRow tr in lfDr)
                    {
                        // Only the carrier has a non-zero count at this point, because every row
                        // was reset to 0 in the loop above.
                        if (Convert.ToInt32(tr[DailyTankReportElements.Elements.Group_Members]) == 0)
                        {
                            // Indication for MELMELINPrint to not print these numbers in the conditional
                            // bottom of current column
                            tr[DailyTankReportElements.Elements.Group_Members] = -1;
                        }

                        if (groupStr.Length > 0)
                        {
                            groupStr += "-";
                        }
                        // This will show all members: e.g. "4-8-12"
                        groupStr += tr[DailyTankReportElements.Elements.Tank_Number];

                        // Combine member values
                        groupSubTotal += ConvertToDecimal(tr[DailyTankReportElements.Elements.SubTotal_Book_Stock]);
                        groupComputedBookStock += ConvertToDecimal(tr[DailyTankReportElements.Elements.Computed_Book_Stock]);
                        groupVarianceVolume += ConvertToDecimal(tr[DailyTankReportElements.Elements.Variance_Volume]);
                        groupPumpUse += ConvertToDecimal(tr[DailyTankReportElements.Elements.PumpUse_By_Deliveries]);
                    }

                    // Always provide this info in all member rows who are part of a group
                    foreach (DataRow tr in lfDr)
                    {
                        tr[DailyTankReportElements.Elements.Group_Str] = groupStr;
                    }

                    // Since its a merged group provide the merged values in the first member rows
                    firstGroupRow[DailyTankReportElements.Elements.Group_SubTotal_Book_Stock] = groupSubTotal;
                    firstGroupRow[DailyTankReportElements.Elements.Group_Computed_Book_Stock] = groupComputedBookStock;
                    firstGroupRow[DailyTankReportElements.Elements.Group_Variance_Volume] = groupVarianceVolume;
                    firstGroupRow[DailyTankReportElements.Elements.Group_PumpUse] = groupPumpUse;

                    // Same rule as for single tanks: a group book stock of zero or below leaves
                    // the group percentage null.
                    if (ConvertToDecimal(firstGroupRow[DailyTankReportElements.Elements.Group_Computed_Book_Stock]) > 0)
                    {
                        firstGroupRow[DailyTankReportElements.Elements.Group_Variance_Percentage] = 
                            ConvertToDecimal(firstGroupRow[DailyTankReportElements.Elements.Group_Variance_Volume]) /
                            ConvertToDecimal(firstGroupRow[DailyTankReportElements.Elements.Group_Computed_Book_Stock]);
                    }

                    // Tolerances for the whole group are read from the carrier row alone. The
                    // other members' tolerance columns are ignored.
                    firstGroupRow[DailyTankReportElements.Elements.Group_Variance_Status] = GetVarianceStatus(
                        ConvertToDecimal(firstGroupRow[DailyTankReportElements.Elements.Group_Variance_Volume]),
                        ConvertToDecimal(firstGroupRow[DailyTankReportElements.Elements.Group_Variance_Percentage]),
                        ConvertToDecimal(firstGroupRow[DailyTankReportElements.Elements.Group_PumpUse]),
                        ConvertToDecimal(firstGroupRow[DailyTankReportElements.Elements.Gain_Tolerance_Vol]),
                        ConvertToDecimal(firstGroupRow[DailyTankReportElements.Elements.Loss_Tolerance_Vol]),
                        ConvertToDecimal(firstGroupRow[DailyTankReportElements.Elements.Gain_Tolerance]),
                        ConvertToDecimal(firstGroupRow[DailyTankReportElements.Elements.Loss_Tolerance]));

                }
            }

            // Make sure MELMELINPrint sees the report name we expect since it doesnt accept parameter to choose report
            // without having to change external app config files in the user directories
            dt.TableName = DailyTankReportElements.DailyTotalsDataName;
            // TableName is set before sorting because ToTable copies the source table's name.
            // After the sort, ungrouped tanks (Group_ID 0) come first, then each group in id
            // order, ordered by Tank_ID inside each block.
            DataView dv = dt.AsDataView();
            dv.Sort = DailyTankReportElements.Elements.Group_ID + "," + DailyTankReportElements.Elements.Tank_ID + " ASC";
            dt = dv.ToTable();

            return dt;
        }

        /// <summary>
        /// Create filter that selects rows based on the desired date of the period
        /// </summary>
        /// <param name="numberOfDays"></param>
        /// <param name="baseDateTime"></param>
        /// <returns></returns>
        private String CreatePeriodConditionForVariance(int numberOfDays, DateTime baseDateTime)
        {
            // Move the date back by the number of days and set time to midnight 
            DateTime d = baseDateTime.AddDays((numberOfDays + 1));
            // For the values this class passes, -5 and -30, the lower bound is (numberOfDays + 1)
            // days back, cut to midnight. For -5 that is AddDays(-4), so the window starts at
            // midnight four calendar days before the base close.
            d = new DateTime(d.Year, d.Month, d.Day);

            // Create conditions that filter the Periods database to find what we need
            string condition = "Period_Type = 2" + 
                " AND Period_Close_DT < '" + baseDateTime.ToString() + "'" + 
                " AND Period_Close_DT > '" + d.ToString() + "'";

            // Both comparisons are strict. The base period's own close equals baseDateTime, so it
            // never matches and is not counted twice with the base table. Only Period_Type 2 rows
            // are selected. The dates are written with the current culture's DateTime.ToString().
            return condition;
        }

        /// <summary>
        /// Get a grouped tank DataTable that has additional changes to
        /// support Variance day and day based data of the tanks 
        /// 
        /// Use the numVarianceDays parameter -5 or -30
        /// </summary>
        /// <param name="numVarianceDays"></param>
        /// <param name="periodID"></param>
        /// <param name="dataTableName"></param>
        /// <returns></returns>
        private DataTable GetGroupDayVarianceTankDataTable(int numVarianceDays, int periodID, string dataTableName, out DateTime firstCloseDT, out DateTime lastCloseDT)
        {
            // Make sure periods data is loaded
            EnablerDS.LoadPeriods();

            // Grab our base report data for the period we want, we will use the base
            // columns and override the Variance columns while adding up the total
            // values so we can properly base variance by two differnt lengths
            DataTable dt = GetGroupedTankDataTable(periodID);

            // Create collections to store current tank matches and sum totals
            int rowCount = dt.Rows.Count;

            firstCloseDT = DateTime.MinValue;
            lastCloseDT = DateTime.MinValue;

            // The periodID must exist in Periods. If it does not, the [0] access below throws.
            // lastCloseDT is always the base period's close.
            enablerdbDataSet.PeriodsRow[] currentPeriodRows = (enablerdbDataSet.PeriodsRow[])EnablerDS.Periods.Select("Period_ID=" + periodID.ToString(), "Period_ID DESC");
            lastCloseDT = currentPeriodRows[0].Period_Close_DT;

            // The arrays are indexed by row position in dt, not by Tank_ID. That is why index has
            // to advance on every row, including skipped ones.
            decimal[] sum_PumpUse = new decimal[rowCount];
            decimal[] sum_Variance = new decimal[rowCount];
            decimal[] sum_BookStock = new decimal[rowCount];
            decimal[] sum_Group_PumpUse = new decimal[rowCount];
            decimal[] sum_Group_Variance = new decimal[rowCount];
            decimal[] sum_Group_BookStock = new decimal[rowCount];

            // Read all the rows in the report table for the base report and
            // store the column values for the row (all day variance tanks will use this data 
            // so its the common starting point)
            int index = 0;

            // Seeding with the base period's own values makes the window total cover the base
            // period plus every earlier period the condition selects.
            foreach (DataRow r in dt.Rows)
            {
                sum_PumpUse[index] += ConvertToDecimal(r[DailyTankReportElements.Elements.PumpUse_By_Deliveries]);
                sum_Variance[index] += ConvertToDecimal(r[DailyTankReportElements.Elements.Variance_Volume]);
                sum_BookStock[index] += ConvertToDecimal(r[DailyTankReportElements.Elements.Computed_Book_Stock]);
                sum_Group_PumpUse[index] += ConvertToDecimal(r[DailyTankReportElements.Elements.Group_PumpUse]);
                sum_Group_Variance[index] += ConvertToDecimal(r[DailyTankReportElements.Elements.Group_Variance_Volume]);
                sum_Group_BookStock[index] += ConvertToDecimal(r[DailyTankReportElements.Elements.Group_Computed_Book_Stock]);
                index++;
            }

            // Create a condition to select periods based on date
            string condition = CreatePeriodConditionForVariance(numVarianceDays, currentPeriodRows[0].Period_Close_DT);

            // Select all the periods to process and work on them by opening a new data table
            // each iteration and adding the variance totals to the original base data table
            enablerdbDataSet.PeriodsRow[] periodRows = (enablerdbDataSet.PeriodsRow[])EnablerDS.Periods.Select(condition);
            // firstCloseDT ends as the close of whichever selected period is enumerated last. If
            // none match, it stays DateTime.MinValue, and the caller replaces that value.
            foreach (enablerdbDataSet.PeriodsRow pr in periodRows)
            {
                DataTable newDT = GetGroupedTankDataTable(pr.Period_ID);

                firstCloseDT = pr.Period_Close_DT;

                index = 0;
                foreach (DataRow r in dt.Rows)
                {
                    // Make sure we have a tank to deal with, row order must always be in sync
                    DataRow[] so = newDT.Select(DailyTankReportElements.Elements.Tank_ID + "=" + r[DailyTankReportElements.Elements.Tank_ID].ToString());
                    // A tank missing from an earlier period adds nothing for that period, but its
                    // slot must still be skipped to keep positions aligned.
                    if (so.Length == 0)
                    {
                        // Tank not found in this period's data table
                        index++;
                        continue;
                    }

                    DataRow nr = so[0];

                    sum_PumpUse[index] += ConvertToDecimal(nr[DailyTankReportElements.Elements.PumpUse_By_Deliveries]);
                    sum_Variance[index] += ConvertToDecimal(nr[DailyTankReportElements.Elements.Variance_Volume]);
                    sum_BookStock[index] += ConvertToDecimal(nr[DailyTankReportElements.Elements.Computed_Book_Stock]);
                    sum_Group_PumpUse[index] += ConvertToDecimal(nr[DailyTankReportElements.Elements.Group_PumpUse]);
                    sum_Group_Variance[index] += ConvertToDecimal(nr[DailyTankReportElements.Elements.Group_Variance_Volume]);
                    sum_Group_BookStock[index] += ConvertToDecimal(nr[DailyTankReportElements.Elements.Group_Computed_Book_Stock]);

                    index++;
                }
            }

            index = 0;
            foreach (DataRow r in dt.Rows)
            {
                // Only pump use, variance and the group equivalents are replaced with window
                // totals. Book stock, dip stock and the other columns still show the base period
                // alone.
                r[DailyTankReportElements.Elements.PumpUse_By_Deliveries] = sum_PumpUse[index];
                r[DailyTankReportElements.Elements.Variance_Volume] = sum_Variance[index];

                // If the summed book stock is zero or less, Variance_Percentage keeps the base
                // period's value, or null, from GetGroupedTankDataTable.
                if (sum_BookStock[index] > 0)
                {
                    r[DailyTankReportElements.Elements.Variance_Percentage] =
                        sum_Variance[index] / sum_BookStock[index];
                }

                r[DailyTankReportElements.Elements.Variance_Status] = GetVarianceStatus(
                    ConvertToDecimal(r[DailyTankReportElements.Elements.Variance_Volume]),
                    ConvertToDecimal(r[DailyTankReportElements.Elements.Variance_Percentage]),
                    ConvertToDecimal(r[DailyTankReportElements.Elements.PumpUse_By_Deliveries]),
                    ConvertToDecimal(r[DailyTankReportElements.Elements.Gain_Tolerance_Vol]),
                    ConvertToDecimal(r[DailyTankReportElements.Elements.Loss_Tolerance_Vol]),
                    ConvertToDecimal(r[DailyTankReportElements.Elements.Gain_Tolerance]),
                    ConvertToDecimal(r[DailyTankReportElements.Elements.Loss_Tolerance]));

                // Group sums are non-zero only at positions whose rows were group carriers in each
                // period's table. For other members they stay 0.
                r[DailyTankReportElements.Elements.Group_PumpUse] = sum_Group_PumpUse[index];
                r[DailyTankReportElements.Elements.Group_Variance_Volume] = sum_Group_Variance[index];
                if (sum_Group_BookStock[index] > 0)
                {
                    r[DailyTankReportElements.Elements.Group_Variance_Percentage] =
                        sum_Group_Variance[index] / sum_Group_BookStock[index];
                }

                r[DailyTankReportElements.Elements.Group_Variance_Status] = GetVarianceStatus(
                    ConvertToDecimal(r[DailyTankReportElements.Elements.Group_Variance_Volume]),
                    ConvertToDecimal(r[DailyTankReportElements.Elements.Group_Variance_Percentage]),
                    ConvertToDecimal(r[DailyTankReportElements.Elements.Group_PumpUse]),
                    ConvertToDecimal(r[DailyTankReportElements.Elements.Gain_Tolerance_Vol]),
                    ConvertToDecimal(r[DailyTankReportElements.Elements.Loss_Tolerance_Vol]),
                    ConvertToDecimal(r[DailyTankReportElements.Elements.Gain_Tolerance]),
                    ConvertToDecimal(r[DailyTankReportElements.Elements.Loss_Tolerance]));

                index++;
            }

            // This overrides the DailyTotals name set by GetGroupedTankDataTable, so the three
            // totals tables can live in one DataSet.
            dt.TableName = dataTableName;
            return dt;
        }

        public DataTable GetGroupedFiveDayVarianceTankDataTable(int periodID, out DateTime firstCloseDT, out DateTime lastCloseDT)
        {
            return GetGroupDayVarianceTankDataTable(-5, periodID, DailyTankReportElements.Period1TotalsDataName, out firstCloseDT, out lastCloseDT);
        }

        public DataTable GetGroupedThirtyDayVarianceTankDataTable(int periodID, out DateTime firstCloseDT, out DateTime lastCloseDT)
        {
            return GetGroupDayVarianceTankDataTable(-30, periodID, DailyTankReportElements.Period2TotalsDataName, out firstCloseDT, out lastCloseDT);
        }

        public override DataSet CreateDataSetReport(int periodID)
        {
            DateTime period1StartDT;
            DateTime period1EndDT;
            DateTime period2StartDT;
            DateTime period2EndDT;
            // The start dates come back as DateTime.MinValue when no earlier period matched. In
            // that case they are rebuilt below as end minus the nominal window length.
            DataTable dailyTotalsDT = GetGroupedTankDataTable(periodID);
            DataTable fiveDayTotalsDT = GetGroupedFiveDayVarianceTankDataTable(periodID, out period1StartDT, out period1EndDT);
            DataTable thirtyDayTotalsDT = GetGroupedThirtyDayVarianceTankDataTable(periodID, out period2StartDT, out period2EndDT);

            // Derive the first close DT from the last close DT if there were
            // no previous periods to grab it from
            if (period1StartDT == DateTime.MinValue)
                period1StartDT = period1EndDT.AddDays(-5);
            if (period2StartDT == DateTime.MinValue)
                period2StartDT = period2EndDT.AddDays(-30);

            // Variance Date information isn't known until the sub queries have been executed
            // and stored, this data for the variance header is in a seperate data table to keep
            // the dailyTotalsDT (which was the old .xml file data.tables[0]) so the associated
            // XSL xpath statements are not messed up
            DataTable periodTable = new DataTable();
            periodTable.Columns.Add(DailyTankReportElements.Elements.Period1DayFirstClose);
            periodTable.Columns.Add(DailyTankReportElements.Elements.Period1DayLastClose);
            periodTable.Columns.Add(DailyTankReportElements.Elements.Period2DayFirstClose);
            periodTable.Columns.Add(DailyTankReportElements.Elements.Period2DayLastClose);
            periodTable.TableName = DailyTankReportElements.PeriodCloseDataName;

            DataRow tempRow = periodTable.NewRow();
            tempRow[DailyTankReportElements.Elements.Period1DayFirstClose] = period1StartDT;
            tempRow[DailyTankReportElements.Elements.Period1DayLastClose] = period1EndDT;
            tempRow[DailyTankReportElements.Elements.Period2DayFirstClose] = period2StartDT;
            tempRow[DailyTankReportElements.Elements.Period2DayLastClose] = period2EndDT;
            periodTable.Rows.Add(tempRow);

            DataSet dailytankreportDS = new DataSet();
            // Table order and names are what the stylesheet addresses. DailyTotals must stay the
            // first table.
            dailytankreportDS.Tables.Add(dailyTotalsDT);
            dailytankreportDS.Tables.Add(fiveDayTotalsDT);
            dailytankreportDS.Tables.Add(thirtyDayTotalsDT);
            dailytankreportDS.Tables.Add(periodTable);

            // Add the delivery data
            enablerdbDataSet.Tank_DeliveryDataTable td = EnablerDS.GetTank_DeliveryDataTableByPeriodID(periodID);
            dailytankreportDS.Tables.Add(td);

            // Add a copy of the Tank_Variance_Reason table so the
            // variance reasons can be shown in the report
            enablerdbDataSet.Tank_Variance_ReasonDataTable tr = EnablerDS.GetTank_Variance_ReasonDataTable();
            // A copy is added because a DataTable can belong to only one DataSet, and the cached
            // table already has one.
            enablerdbDataSet.Tank_Variance_ReasonDataTable tvr = (enablerdbDataSet.Tank_Variance_ReasonDataTable)tr.Copy();
            dailytankreportDS.Tables.Add(tvr);

            dailytankreportDS.DataSetName = ReportName;
            return dailytankreportDS;
        }

        private DataTable CreateDataTableStringsFromDictionary(Dictionary<String, String> stringDict)
        {
            DataTable dt = new DataTable();

            // Create our columns
            foreach (KeyValuePair<String, String> kvp in stringDict)
            {
                // One column per dictionary key, and the single row holds the texts.
                // Dictionary.Add above throws on a duplicate key, so every TextElements name must
                // stay distinct.
                dt.Columns.Add(kvp.Key);
            }

            DataRow dr = dt.NewRow();
            foreach (KeyValuePair<String, String> kvp in stringDict)
            {
                dr[kvp.Key] = kvp.Value;
            }

            // Add the created row
            dt.Rows.Add(dr);
            dt.TableName = DailyTankReportElements.StaticTextDataName;
            return dt;
        }

        /// <summary>
        /// Generate an XML representation of the strings used in the XSLT file so
        /// the static strings can be easily translated in port users.
        /// </summary>
        /// <returns></returns>
        public DataSet CreateDailyTankReportStrings()
        {
            DataSet resultDS = new DataSet();
            DataTable dtStrings;

            // Set number language cultures
            System.Globalization.NumberFormatInfo nfi = (System.Globalization.NumberFormatInfo)CultureInfo.CurrentCulture.NumberFormat.Clone();

            int iGroup = nfi.NumberGroupSizes[0];
            string formatString;
            string numberGroupSeparator = nfi.NumberGroupSeparator;
            string decimalSeparator = nfi.NumberDecimalSeparator;
            string percentSymbol = nfi.PercentSymbol;

            // If we are using an invalid number group and decimal
            // separators then use the US format for showing results
            switch (decimalSeparator)
            {
                // Only "." or "," is accepted as the decimal separator. Any other value switches
                // both separators to "." and ",".
                case ".":
                case ",":
                    break;
                default:
                    decimalSeparator = ".";
                    numberGroupSeparator = ",";
                    break;
            }

            switch (numberGroupSeparator)
            {
                // A space, ".", "," or "'" is accepted as the group separator. Anything else also
                // falls back to "." and ",", discarding a decimal separator accepted above.
                case " ":
                case ".":
                case ",":
                case "'":
                    break;
                default:
                    decimalSeparator = ".";
                    numberGroupSeparator = ",";
                    break;
            }

            // Set the maximum volume decimals
            int maxDecimalPlace = 0;
            // Number of decimal places to be shown on Variance by % rows
            int varPerDecPlaces = 2;
            // Grab the highest value the user has set to display volumes to
            EnablerDS.LoadPumps();
            // The volume format uses the largest Volume_Decimals of any pump, so every volume in
            // the report is shown with that many decimals.
            maxDecimalPlace = EnablerDS.Pumps.Max(P => P.Volume_Decimals);

            // -------------------------------------------------------------------------
            // Create our display text dictionary
            //
            // Hardcode it here so the reports don't have deceiving static text in the
            // .xslt file which would be translated by new ports
            // -------------------------------------------------------------------------

            Dictionary<String, String> stringReps = new Dictionary<string, string>();

            // Headers
            stringReps.Add(DailyTankReportElements.TextElements.Title, LegacyRes.Label_daily_tank_reconciliation_report);
            stringReps.Add(DailyTankReportElements.TextElements.CloseDate, LegacyRes.Label_close_date);
            stringReps.Add(DailyTankReportElements.TextElements.OpenDate, LegacyRes.Label_open_date);
            stringReps.Add(DailyTankReportElements.TextElements.Period, LegacyRes.Label_period);
            stringReps.Add(DailyTankReportElements.TextElements.Tank, LegacyRes.Label_tank);
            stringReps.Add(DailyTankReportElements.TextElements.Number, LegacyRes.Label_number);
            stringReps.Add(DailyTankReportElements.TextElements.LinkedTo, LegacyRes.Label_linked_to);
            stringReps.Add(DailyTankReportElements.TextElements.Product, LegacyRes.Label_product);
            stringReps.Add(DailyTankReportElements.TextElements.Capacity, LegacyRes.Label_capacity1);
            stringReps.Add(DailyTankReportElements.TextElements.InitialStock, LegacyRes.Label_initial_stock);
            stringReps.Add(DailyTankReportElements.TextElements.Deliveries, LegacyRes.Label_deliveries);
            stringReps.Add(DailyTankReportElements.TextElements.Transfers, LegacyRes.Label_transfers);
            stringReps.Add(DailyTankReportElements.TextElements.SubTotal, LegacyRes.Label_subtotal);
            stringReps.Add(DailyTankReportElements.TextElements.PumpUse, LegacyRes.Label_pump_use);
            stringReps.Add(DailyTankReportElements.TextElements.BookStock, LegacyRes.Button_book_stock);
            stringReps.Add(DailyTankReportElements.TextElements.DipStock, CommonRes.Label_Dip_Stock);
            stringReps.Add(DailyTankReportElements.TextElements.Variance, CommonRes.Label_Variance);
            stringReps.Add(DailyTankReportElements.TextElements.ByVolume, LegacyRes.Label_by_volume);
            stringReps.Add(DailyTankReportElements.TextElements.ByPercentage, CommonRes.Label_By_Percentage);
            stringReps.Add(DailyTankReportElements.TextElements.DayVariance, CommonRes.Label_Day_Variance_From);
            stringReps.Add(DailyTankReportElements.TextElements.VarianceReasons, LegacyRes.Label_variance_reasons);
            stringReps.Add(DailyTankReportElements.TextElements.NoteNumber, CommonRes.Label_Note_Number);
            stringReps.Add(DailyTankReportElements.TextElements.DeliveryVolume, CommonRes.Label_Tank_Drop_Volume);
            stringReps.Add(DailyTankReportElements.TextElements.VarianceConfirmationText, CommonRes.Label_Wetstock_Confirm_Message);
            stringReps.Add(DailyTankReportElements.TextElements.Signature, LegacyRes.Label_signature);
            stringReps.Add(DailyTankReportElements.TextElements.ApproversName, LegacyRes.Label_approvers_name);
            stringReps.Add(DailyTankReportElements.TextElements.VarianceID, CommonRes.Label_Variance_ID);
            stringReps.Add(DailyTankReportElements.TextElements.VarianceDescription, CommonRes.Label_Variance_Description);

            // Separator info
            stringReps.Add(DailyTankReportElements.TextElements.Number_Group_Separator, numberGroupSeparator);
            stringReps.Add(DailyTankReportElements.TextElements.Decimal_Separator, decimalSeparator);
            stringReps.Add(DailyTankReportElements.TextElements.Percent_Symbol, percentSymbol);

            formatString = "";
            for (int i = 1; i <= maxDecimalPlace; i++)
            {
                formatString = formatString + "0";
            }
            if (maxDecimalPlace > 0)
                formatString = decimalSeparator + formatString;

            // This builds 11 integer placeholders, with a group separator after every iGroup
            // digits. Example: 2 decimals, group size 3, "." and "," give "##,###,###,##0.00".
            for (int j = 1; j < 12; j++)
            {
                if (j == 1)
                {
                    formatString = "0" + formatString;
                }
                else
                {
                    formatString = "#" + formatString;
                }
                if ((j % iGroup) == 0)
                    formatString = numberGroupSeparator + formatString;
            }

            stringReps.Add(DailyTankReportElements.TextElements.Volume_Format_String, formatString);

            // Percent symbol info
            formatString = "0";
            // With two decimal places and "." this yields "0.00%".
            if (varPerDecPlaces > 0)
                formatString += decimalSeparator;
            for (int j = 1; j <= varPerDecPlaces; j++)
            {
                formatString += "0";
            }
            formatString += percentSymbol;

            stringReps.Add(DailyTankReportElements.TextElements.Percent_Format_String, formatString);

            // Create a DataTable
            dtStrings = CreateDataTableStringsFromDictionary(stringReps);

            // Add the DataTable to the DataSet
            resultDS.Tables.Add(dtStrings);

            // Set our arbitrary DataSet name
            resultDS.DataSetName = ReportName;
            return resultDS;
        }

        /// <summary>
        /// Generate an XML rep of the daily tank reports and the suplemental data
        /// plus strings and transform the XML with the XSLT file
        /// 
        /// It generates xml files in the following format:
        /// Main Data: ReportDirectory/DailyTankReport_{periodID}.xml
        /// String Data: ReportDirectory/DailyTankReport_Strings.xml
        /// </summary>
        /// <param name="periodID"></param>
        /// <returns></returns>
        public override StringBuilder CreateReport(int periodID)
        {
            string xslFile = ReportDirectory + ReportName + ".xsl";
            string filename = ReportDirectory + ReportName + "_" + periodID.ToString() + ".xml";
            string stringFilename = ReportDirectory + ReportName + "_Strings.xml";

            // Create the report XML
            DataSet tankDS = CreateDataSetReport(periodID);
            // The data file is rewritten for each period id. The writer is closed before Transform
            // reads the same file back from disk.
            TextWriter textWriter = new StreamWriter(filename);
            XmlTextWriterWithStyleSheet xmlTextWriter = new XmlTextWriterWithStyleSheet(textWriter, xslFile);
            xmlTextWriter.Formatting = Formatting.Indented;
            tankDS.WriteXml(xmlTextWriter);
            xmlTextWriter.Flush();
            xmlTextWriter.Close();

            // Create the file that holds all the static text in the report
            // called _Strings.xml
            DataSet stringsDS = CreateDailyTankReportStrings();
            // The strings file is shared by all periods and rewritten on every call. It is written
            // before the transform runs, so any reference to it sees the current culture's text.
            stringsDS.WriteXml(stringFilename);


            // Load the generated XML file and transform it with
            // the XSLT file that also be included in MELMELINPrint so html
            // can be displayed
            StringBuilder resultXML = new StringBuilder();
            XslCompiledTransform transform = new XslCompiledTransform();


            // The two true flags enable the XSLT document() function and embedded script blocks in
            // the stylesheet.
            XsltSettings xslSetting = new XsltSettings(true, true);
            transform.Load(xslFile, xslSetting, null);

            XmlWriter xmlResults = System.Xml.XmlWriter.Create(resultXML);

            transform.Transform(filename, xmlResults);

            return resultXML;
        }
    }
}
