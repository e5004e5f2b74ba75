/*
 * Options for turning a workbook into a DataSet: whether column types are inferred from the data,
 * which sheets are kept, and how each sheet's table is configured.
 */
using System;
namespace ExcelDataReader
{
    /// <summary>
    /// Represents the configuration of <see cref="IExcelDataReader.AsDataSet">AsDataSet method</see>.
    /// </summary>
    public class ExcelDataSetConfiguration
	{
		/// <summary>
		/// Gets or sets a value indicating whether, in the resulting DataTable for every sheet,
		/// the column's data type will be set from the first row of data, otherwise it will be
		/// of string data type. Default value is true.
		/// </summary>
		public bool UseColumnDataType
		{
			get => _useColumnDataType;
			set => _useColumnDataType = value;
		}

		/// <summary>
		/// Gets or sets the callback for filtering the sheets to be included in the result.
		/// Default value is null, which includes all sheets.
		/// </summary>
		public Func<IExcelDataReader, int, bool> FilterSheet { get; set; }

		/// <summary>
		/// Gets or sets the callback for configuration per data table.
		/// Default value is null, which does not set custom configurations.
		/// </summary>
		public Func<IExcelDataReader, ExcelDataTableConfiguration> ConfigureDataTable { get; set; }

		/// <summary>
		/// Starts as true, so column types are taken from the first data row unless a caller turns
		/// this off.
		/// </summary>
		private bool _useColumnDataType = true;
    }
}
