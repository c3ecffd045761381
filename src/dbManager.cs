/*
 * Loads the tbl_yadistatus rows for the current application id and ward that have apptype Desktop,
 * using the connection string and values held on Program. Each dbManager keeps one connection for
 * its lifetime.
 */
using System.Linq;
using System.Data;
using MySql.Data.MySqlClient;

namespace Updator
{
    public class dbManager
    {
        MySqlConnection mycon;

        public dbManager()
        {
            mycon = new MySqlConnection(Program.Mysqlserver);
        }
        
        public DataTable getAvailbleYadiStatus()
        {
            MySqlCommand smd = new MySqlCommand();
            smd.Connection = mycon;
            smd.CommandText="select * from tbl_yadistatus where appid=@appid AND ward=@ward AND apptype='Desktop'";
            smd.Parameters.AddWithValue("@appid", Program.appID.ToString());
            smd.Parameters.AddWithValue("@ward", Program.acno.ToString());
            MySqlDataAdapter st = new MySqlDataAdapter(smd);
            DataTable dt = new DataTable();
            try 
            {
                // Fill opens the closed connection and closes it again afterwards.
                st.Fill(dt);
                return dt;
            }
            finally
            {
                // The command and adapter are disposed even when Fill throws; the connection is
                // left open for reuse.
                smd.Dispose();
                smd = null;
                st.Dispose();
                st = null;
            }
        }

    }
}
