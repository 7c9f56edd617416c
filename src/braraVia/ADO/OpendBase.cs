/*
 * Runs SQL against the dBASE tables in one directory through ODBC and returns the rows as
 * DataRecords, or null on any failure. QueryTable builds a SELECT over a single .dbf file and
 * hands it to Query, which opens a new connection for each call and closes it before returning.
 */
using System;
using System.Data;
using System.Data.Odbc;
using braraVia.Common;
using braraVia.StadtCAD;

namespace braraVia.ADO
{
    public static class dBase
    {
        public static DataRecords QueryTable(string strDir, string strTab)
        {
            // Only letters, digits and underscores pass. For example, "ORTE" becomes "SELECT *
            // FROM ORTE.dbf", while "A;B" or an empty name returns null and never reaches the
            // driver.
            if (!IsPlainTableName(strTab))
                return null;
            return Query(strDir, "SELECT * FROM " + strTab + ".dbf");
        }

        private static bool IsPlainTableName(string strTab)
        {
            if (String.IsNullOrEmpty(strTab)) return false;
            foreach (char c in strTab)
                if (!(Char.IsLetterOrDigit(c) || c == '_'))
                    return false;
            return true;
        }

        public static DataRecords Query(string strDir, string strSQL)
        {
            OdbcConnection oCon = new OdbcConnection();
            // The driver is chosen by process bitness: the older dBASE driver with DriverID 21 for
            // a 32-bit process, the Access dBASE driver otherwise. In both cases Dbq is the folder
            // that holds the .dbf files.
            if (OS.Is32BitApp)
                oCon.ConnectionString = "Driver=" + "{Microsoft dBASE Driver (*.dbf)}" + ";DriverID=21" + ";Dbq=" + strDir + ";";
            else
                oCon.ConnectionString = "DRIVER={Microsoft Access dBASE Driver (*.dbf, *.ndx, *.mdx)};Dbq=" + strDir + ";"; 
            OdbcDataReader oRdr = null;
            DataRecords recRes = null; ;
            Boolean bFailed = false;
            try
            {
                oCon.Open();
                using (var command = oCon.CreateCommand())
                {
                    command.Connection = oCon;
                    command.CommandText = strSQL;
                    oRdr = command.ExecuteReader();
                    recRes = new DataRecords(oRdr);
                    command.Dispose();
                }
            }
            catch (Exception ex)
            {
                String errMsg = ex.Message;
                bFailed = true;
            }
            finally
            {
                if (oRdr != null)
                {
                    if (!oRdr.IsClosed) oRdr.Close();
                    oRdr.Dispose();
                }
                if (oCon.State == ConnectionState.Open) oCon.Close();
                oCon.Dispose();
            }
            // Every exception is swallowed and turned into null, so a caller cannot tell a failed
            // open from a failed statement.
            return (bFailed) ? null : recRes;
        }
    }
}
