using System.Data;
using System.Data.SqlClient;

namespace SybeNix
{
    public class SqlHelper
    {
        #region Command

        private static SqlCommand PrepareCommand(SqlConnection connection, CommandType commandType, string commandText, SqlParameter[] commandParameters)
        {
            SqlCommand command = new SqlCommand(commandText, connection);
            command.CommandType = commandType;
            command.CommandTimeout = 0;
            if (commandParameters != null)
                command.Parameters.AddRange(commandParameters);
            return command;
        }

        #endregion

        #region Execute

        public static DataSet ExecuteDataset(string connectionString, CommandType commandType, string commandText, params SqlParameter[] commandParameters)
        {
            using (SqlConnection connection = new SqlConnection(connectionString))
            using (SqlCommand command = PrepareCommand(connection, commandType, commandText, commandParameters))
            {
                DataSet ds = new DataSet();
                new SqlDataAdapter(command).Fill(ds);
                command.Parameters.Clear();
                return ds;
            }
        }

        public static int ExecuteNonQuery(string connectionString, CommandType commandType, string commandText, params SqlParameter[] commandParameters)
        {
            using (SqlConnection connection = new SqlConnection(connectionString))
            using (SqlCommand command = PrepareCommand(connection, commandType, commandText, commandParameters))
            {
                connection.Open();
                int result = command.ExecuteNonQuery();
                command.Parameters.Clear();
                return result;
            }
        }

        public static object ExecuteScalar(string connectionString, CommandType commandType, string commandText, params SqlParameter[] commandParameters)
        {
            using (SqlConnection connection = new SqlConnection(connectionString))
            using (SqlCommand command = PrepareCommand(connection, commandType, commandText, commandParameters))
            {
                connection.Open();
                object result = command.ExecuteScalar();
                command.Parameters.Clear();
                return result;
            }
        }

        /// <summary>
        /// The reader closes its connection when it is closed.
        /// </summary>
        public static SqlDataReader ExecuteReader(string connectionString, CommandType commandType, string commandText, params SqlParameter[] commandParameters)
        {
            SqlConnection connection = new SqlConnection(connectionString);
            try
            {
                connection.Open();
                return PrepareCommand(connection, commandType, commandText, commandParameters).ExecuteReader(CommandBehavior.CloseConnection);
            }
            catch
            {
                connection.Close();
                throw;
            }
        }

        #endregion
    }
}
