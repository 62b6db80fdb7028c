using System.Configuration;
using MySqlConnector;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace palette.tests
{
    /// <summary>reads and writes the test database directly</summary>
    public static class Db
    {
        public static object Scalar(string sql, params object[] args)
        {
            using (MySqlConnection conn = new MySqlConnection(ConfigurationManager.ConnectionStrings["site"].ConnectionString))
            using (MySqlCommand cmd = conn.CreateCommand())
            {
                conn.Open();
                cmd.CommandText = sql;
                for (int i = 0; i < args.Length; i++) cmd.Parameters.AddWithValue("@" + i, args[i]);
                return cmd.ExecuteScalar();
            }
        }
    }
}
