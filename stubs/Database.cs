// Stand-in for Enterprise Library's data block (Microsoft.Practices.EnterpriseLibrary.Data), which is not
// served here: only the members the page calls, handing on to MySqlConnector against the MariaDB database.
using System.Data;
using MySqlConnector;

namespace Microsoft.Practices.EnterpriseLibrary.Data
{
    public static class DatabaseFactory
    {
        public static Database CreateDatabase(string connectionString, bool isConnectionString)
        {
            return new Database(connectionString);
        }
    }

    public class Database
    {
        private readonly string connectionString;

        public Database(string connectionString)
        {
            this.connectionString = connectionString;
        }

        public DataSet ExecuteDataSet(string storedProcedureName, params object[] parameterValues)
        {
            using (MySqlConnection connection = new MySqlConnection(connectionString))
            using (MySqlCommand command = new MySqlCommand(string.Empty, connection))
            {
                // Values are bound by position as @p0, @p1 and so on without a count check;
                // Enterprise Library derives the procedure's parameters and throws when counts
                // differ.
                string[] names = new string[parameterValues.Length];
                for (int i = 0; i < names.Length; i++)
                {
                    names[i] = "@p" + i;
                    command.Parameters.AddWithValue(names[i], parameterValues[i]);
                }
                command.CommandText = "CALL `" + storedProcedureName + "`(" + string.Join(", ", names) + ")";
                DataSet dataSet = new DataSet();
                new MySqlDataAdapter(command).Fill(dataSet);
                return dataSet;
            }
        }
    }
}
