using System.Data;
using Microsoft.Data.Sqlite;
using MELMELIN.Enabler.DataEntity;

namespace MELMELIN.Enabler.WebData {
	/// <summary>
	/// Enabler Data: the typed data set filled from the Enabler database, a SQLite file
	/// </summary>
	public class EnablerData : enablerdbDataSet {

		#region Fields

		/// <summary>
		/// Connection string of the Enabler database
		/// </summary>
		private string connectionString;

		#endregion

		#region Constructors

		/// <summary>
		/// Construtor
		/// </summary>
		public EnablerData(string connectionString) {
			this.connectionString = connectionString;
		}

		#endregion

		#region Public methods

		/// <summary>
		/// Fills Periods from the database
		/// </summary>
		public void LoadPeriods() {
			Fill(Periods, "SELECT Period_ID, Period_Type, Period_Create_TS, Period_Close_DT FROM Periods", 0);
		}

		/// <summary>
		/// Fills Pumps from the database
		/// </summary>
		public void LoadPumps() {
			Fill(Pumps, "SELECT Pump_ID, Volume_Decimals FROM Pumps", 0);
		}

		/// <summary>
		/// Each tank's figures in the period, with the tank's deliveries in the period added up
		/// </summary>
		public DailyTankReportDataTable GetDailyTankReportDataTable(int periodID) {
			return Fill(new DailyTankReportDataTable(),
				"SELECT p.Period_ID, p.Period_Create_TS, p.Period_Close_DT, t.Tank_ID, t.Tank_Number, g.Grade_Name, t.Capacity, " +
				"h.Open_DipStock, (SELECT TOTAL(d.Drop_Volume) FROM Tank_Delivery d WHERE d.Period_ID = h.Period_ID AND d.Tank_ID = h.Tank_ID) AS Delivery, " +
				"h.Transfer_In, h.Transfer_Out, h.PumpUse_By_Deliveries, h.Close_DipStock, " +
				"t.Gain_Tolerance_Vol, t.Loss_Tolerance_Vol, t.Gain_Tolerance, t.Loss_Tolerance, t.StrappedTankID " +
				"FROM Tank_History h JOIN Periods p ON p.Period_ID = h.Period_ID JOIN Tanks t ON t.Tank_ID = h.Tank_ID " +
				"JOIN Grades g ON g.Grade_ID = t.Grade_ID WHERE h.Period_ID = @periodID ORDER BY t.Tank_ID", periodID);
		}

		/// <summary>
		/// The deliveries of the period, in a new table
		/// </summary>
		public Tank_DeliveryDataTable GetTank_DeliveryDataTableByPeriodID(int periodID) {
			return Fill(new Tank_DeliveryDataTable(),
				"SELECT Tank_Delivery_ID, Period_ID, Tank_ID, Note_Number, Drop_Volume FROM Tank_Delivery " +
				"WHERE Period_ID = @periodID ORDER BY Tank_Delivery_ID", periodID);
		}

		/// <summary>
		/// Fills Tank_Variance_Reason from the database
		/// </summary>
		public Tank_Variance_ReasonDataTable GetTank_Variance_ReasonDataTable() {
			return Fill(Tank_Variance_Reason, "SELECT Variance_ID, Variance_Description FROM Tank_Variance_Reason ORDER BY Variance_ID", 0);
		}

		#endregion

		#region Private methods

		/// <summary>
		/// Replaces the rows of the table with the rows of the query
		/// </summary>
		private T Fill<T>(T table, string query, int periodID) where T : DataTable {
			table.Clear();
			using (SqliteConnection connection = new SqliteConnection(connectionString)) {
				connection.Open();
				SqliteCommand command = connection.CreateCommand();
				command.CommandText = query;
				command.Parameters.AddWithValue("@periodID", periodID);
				using (SqliteDataReader reader = command.ExecuteReader()) {
					table.Load(reader);
				}
			}
			return table;
		}

		#endregion
	}
}
