/*
 * Defines a typed DataSet over the Enabler database tables that the reports read, with a table
 * class and a row class for each of five tables. The set's constructor adds only Periods, Pumps
 * and Tank_Variance_Reason, and its properties find them again by table name; DailyTankReport and
 * Tank_Delivery tables stand alone and are made with new whenever a caller needs one. Each table
 * class defines its columns in its constructor and overrides the two row hooks, so rows made by
 * NewRow or Load come out as its own row class. The row classes read columns by name and cast the
 * value.
 */
using System;
using System.Data;

namespace MELMELIN.Enabler.DataEntity {
	/// <summary>
	/// Typed data set of the Enabler database, with the tables the reports use
	/// </summary>
	public class enablerdbDataSet : DataSet {

		#region Constructors

		/// <summary>
		/// Construtor
		/// </summary>
		public enablerdbDataSet() {
			DataSetName = "enablerdbDataSet";
			// The properties below look these tables up by the TableName each constructor sets, so
			// renaming a table there breaks its property.
			Tables.Add(new PeriodsDataTable());
			Tables.Add(new PumpsDataTable());
			Tables.Add(new Tank_Variance_ReasonDataTable());
		}

		#endregion

		#region Properties

		/// <summary>
		/// Periods
		/// </summary>
		public PeriodsDataTable Periods {
			// The indexer finds the table by name; the cast fails if a table of another class
			// holds that name.
			get { return (PeriodsDataTable)Tables["Periods"]; }
		}

		/// <summary>
		/// Pumps
		/// </summary>
		public PumpsDataTable Pumps {
			get { return (PumpsDataTable)Tables["Pumps"]; }
		}

		/// <summary>
		/// Tank variance reasons
		/// </summary>
		public Tank_Variance_ReasonDataTable Tank_Variance_Reason {
			get { return (Tank_Variance_ReasonDataTable)Tables["Tank_Variance_Reason"]; }
		}

		#endregion

		#region Tables

		/// <summary>
		/// A tank's figures in a period, one row per tank
		/// </summary>
		public class DailyTankReportDataTable : TypedTableBase<DailyTankReportRow> {

			/// <summary>
			/// DataTable.Load puts each reader column into the column of the same name, so these
			/// names have to match the query's column names or aliases.
			/// </summary>
			public DailyTankReportDataTable() {
				TableName = "DailyTankReport";
				Columns.Add("Period_ID", typeof(int));
				Columns.Add("Period_Create_TS", typeof(DateTime));
				Columns.Add("Period_Close_DT", typeof(DateTime));
				Columns.Add("Tank_ID", typeof(int));
				Columns.Add("Tank_Number", typeof(int));
				Columns.Add("Grade_Name", typeof(string));
				// Capacity and the volume and tolerance columns are decimal, so the values load as
				// exact decimals.
				Columns.Add("Capacity", typeof(decimal));
				Columns.Add("Open_DipStock", typeof(decimal));
				Columns.Add("Delivery", typeof(decimal));
				Columns.Add("Transfer_In", typeof(decimal));
				Columns.Add("Transfer_Out", typeof(decimal));
				Columns.Add("PumpUse_By_Deliveries", typeof(decimal));
				Columns.Add("Close_DipStock", typeof(decimal));
				Columns.Add("Gain_Tolerance_Vol", typeof(decimal));
				Columns.Add("Loss_Tolerance_Vol", typeof(decimal));
				Columns.Add("Gain_Tolerance", typeof(decimal));
				Columns.Add("Loss_Tolerance", typeof(decimal));
				// This table has no primary key, so Load adds every row of the query.
				Columns.Add("StrappedTankID", typeof(int));
			}

			/// <summary>
			/// GetRowType and NewRowFromBuilder must name the same row class, or rows made by the
			/// table will not be of the type it reports.
			/// </summary>
			protected override Type GetRowType() {
				return typeof(DailyTankReportRow);
			}

			protected override DataRow NewRowFromBuilder(DataRowBuilder builder) {
				return new DailyTankReportRow(builder);
			}
		}

		/// <summary>
		/// Periods
		/// </summary>
		public class PeriodsDataTable : TypedTableBase<PeriodsRow> {

			public PeriodsDataTable() {
				TableName = "Periods";
				Columns.Add("Period_ID", typeof(int));
				Columns.Add("Period_Type", typeof(int));
				Columns.Add("Period_Create_TS", typeof(DateTime));
				Columns.Add("Period_Close_DT", typeof(DateTime));
				// The key keeps Period_ID unique in the table and is what Rows.Find searches.
				PrimaryKey = new DataColumn[] { Columns["Period_ID"] };
			}

			public PeriodsRow FindByPeriod_ID(int Period_ID) {
				// Rows.Find returns null when no row has the key, so asking for an ID that is not
				// loaded, for example 999, gives null.
				return (PeriodsRow)Rows.Find(Period_ID);
			}

			protected override Type GetRowType() {
				return typeof(PeriodsRow);
			}

			protected override DataRow NewRowFromBuilder(DataRowBuilder builder) {
				return new PeriodsRow(builder);
			}
		}

		/// <summary>
		/// Pumps
		/// </summary>
		public class PumpsDataTable : TypedTableBase<PumpsRow> {

			public PumpsDataTable() {
				TableName = "Pumps";
				Columns.Add("Pump_ID", typeof(int));
				// Volume_Decimals is read through PumpsRow.Volume_Decimals.
				Columns.Add("Volume_Decimals", typeof(int));
			}

			protected override Type GetRowType() {
				return typeof(PumpsRow);
			}

			protected override DataRow NewRowFromBuilder(DataRowBuilder builder) {
				return new PumpsRow(builder);
			}
		}

		/// <summary>
		/// Fuel delivered into a tank
		/// </summary>
		public class Tank_DeliveryDataTable : TypedTableBase<Tank_DeliveryRow> {

			/// <summary>
			/// Like DailyTankReport, this table has no key, so each loaded delivery is a row of its
			/// own.
			/// </summary>
			public Tank_DeliveryDataTable() {
				TableName = "Tank_Delivery";
				Columns.Add("Tank_Delivery_ID", typeof(int));
				Columns.Add("Period_ID", typeof(int));
				Columns.Add("Tank_ID", typeof(int));
				Columns.Add("Note_Number", typeof(int));
				Columns.Add("Drop_Volume", typeof(decimal));
			}

			protected override Type GetRowType() {
				return typeof(Tank_DeliveryRow);
			}

			protected override DataRow NewRowFromBuilder(DataRowBuilder builder) {
				return new Tank_DeliveryRow(builder);
			}
		}

		/// <summary>
		/// The reasons an approver may give for a variance
		/// </summary>
		public class Tank_Variance_ReasonDataTable : TypedTableBase<Tank_Variance_ReasonRow> {

			/// <summary>
			/// With no key, loading the reasons again into a cleared table does not duplicate them,
			/// but loading into a table that still has rows does.
			/// </summary>
			public Tank_Variance_ReasonDataTable() {
				TableName = "Tank_Variance_Reason";
				Columns.Add("Variance_ID", typeof(int));
				Columns.Add("Variance_Description", typeof(string));
			}

			protected override Type GetRowType() {
				return typeof(Tank_Variance_ReasonRow);
			}

			protected override DataRow NewRowFromBuilder(DataRowBuilder builder) {
				return new Tank_Variance_ReasonRow(builder);
			}
		}

		#endregion

		#region Rows

		/// <summary>
		/// A tank's figures in a period
		/// </summary>
		public class DailyTankReportRow : DataRow {
			internal DailyTankReportRow(DataRowBuilder rb) : base(rb) {
			}
		}

		/// <summary>
		/// A period
		/// </summary>
		public class PeriodsRow : DataRow {
			internal PeriodsRow(DataRowBuilder rb) : base(rb) {
			}

			public int Period_ID {
				// The cast throws InvalidCastException when the column holds DBNull, so these
				// properties need non-null values.
				get { return (int)this["Period_ID"]; }
			}

			public DateTime Period_Create_TS {
				get { return (DateTime)this["Period_Create_TS"]; }
			}

			public DateTime Period_Close_DT {
				get { return (DateTime)this["Period_Close_DT"]; }
			}
		}

		/// <summary>
		/// A pump
		/// </summary>
		public class PumpsRow : DataRow {
			internal PumpsRow(DataRowBuilder rb) : base(rb) {
			}

			public int Volume_Decimals {
				// A DBNull in Volume_Decimals makes this cast throw as well.
				get { return (int)this["Volume_Decimals"]; }
			}
		}

		/// <summary>
		/// A delivery into a tank
		/// </summary>
		public class Tank_DeliveryRow : DataRow {
			internal Tank_DeliveryRow(DataRowBuilder rb) : base(rb) {
			}
		}

		/// <summary>
		/// A variance reason
		/// </summary>
		public class Tank_Variance_ReasonRow : DataRow {
			internal Tank_Variance_ReasonRow(DataRowBuilder rb) : base(rb) {
			}
		}

		#endregion
	}
}
