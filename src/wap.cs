/*
 * Runs SQL text on one shared connection and builds lowercase MD5 hex digests.
 */
using System;
using System.Configuration;
using System.Data.SqlClient;
using System.Security.Cryptography;
using System.Text;

namespace Sixth
{
    public class wap
    {
        public SqlConnection conn = new SqlConnection(ConfigurationManager.ConnectionStrings["conn"].ToString());

        public SqlDataReader SqlSet(string sql)
        {
            // The connection stays open after this returns, so the caller must close conn before
            // the next SqlSet or SqlExe, because Open throws on an open connection.
            conn.Open();
            return new SqlCommand(sql, conn).ExecuteReader();
        }

        public bool SqlExe(string sql)
        {
            try
            {
                conn.Open();
                return new SqlCommand(sql, conn).ExecuteNonQuery() > 0;
            }
            catch (Exception)
            {
                // A thrown error and zero affected rows both give false.
                return false;
            }
            finally
            {
                conn.Close();
            }
        }

        public string md5(string text, int length)
        {
            byte[] hash = MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(text));
            // The digest is 32 hex characters, so length must be 0 to 32; a length of 16 keeps the
            // first 16.
            return BitConverter.ToString(hash).Replace("-", "").ToLower().Substring(0, length);
        }
    }
}
