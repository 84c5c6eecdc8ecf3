using System;
using System.Data.SqlClient;
using System.Text;

namespace SybeNix
{
    public partial class ImportPacketClass
    {
        #region SQL Statement
        /// <summary>
        /// Runs a SQL_STATEMENT received in a packet and queues its result (a SQL_RESULT row) for the next packet back.
        /// </summary>
        public static void GetDataUsingSqlStatement(string tableName, string fieldNameValues, int VesselId, string pkFiledNname, string pkFiledValue)
        {
            StringBuilder Result = new StringBuilder();
            try
            {
                using (SqlDataReader reader = DataHelper.ExecuteDataReader(fieldNameValues.Replace("''", "'")))
                {
                    do
                    {
                        for (int i = 0; i < reader.FieldCount; i++)
                            Result.Append(reader.GetName(i) + (i < reader.FieldCount - 1 ? " | " : Environment.NewLine));
                        while (reader.Read())
                        {
                            for (int i = 0; i < reader.FieldCount; i++)
                                Result.Append(Convert.ToString(reader[i]) + (i < reader.FieldCount - 1 ? " | " : Environment.NewLine));
                        }
                    } while (reader.NextResult());
                }
            }
            catch (Exception ex)
            {
                Result.Append("Error: " + ex.Message);
                Utility.WriteLogFile("Sql Statement failed - " + ex.Message, SynchImport.LogFilePath);
            }
            DataHelper.InsertSqlStatementResult(Result.ToString(), VesselId.ToString(), pkFiledNname, pkFiledValue);
        }
        #endregion
    }
}
