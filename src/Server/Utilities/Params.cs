using System;

namespace MELMELIN.Enabler.Utilities {
	/// <summary>
	/// Settings of the Enabler web site
	/// </summary>
	public static class Params {

		#region Fields

		/// <summary>
		/// Directory of the Enabler web site; its reports/ folder holds the reports.
		/// By default the directory the library runs from, where reports/ is shipped.
		/// </summary>
		public static string EnablerWebDirectory = AppContext.BaseDirectory;

		#endregion
	}
}
