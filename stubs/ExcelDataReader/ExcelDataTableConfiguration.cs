/*
 * Stand-in for ExcelDataReader.ExcelDataTableConfiguration of the ExcelDataReader.DataSet package,
 * which no registry here serves. ExcelDataSetConfiguration only names it as a return type, so it
 * is empty.
 */
namespace ExcelDataReader
{
    public class ExcelDataTableConfiguration
    {
    }
}
