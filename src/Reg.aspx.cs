/*
 * Handles a form post that registers a user, or resets a stored value, keyed by phone number,
 * answering each outcome with a bare number written to the response. It checks the posted smskey
 * against the SMS_KEY connection string, validates phone and message, and derives name and grsb
 * from the message and the phone's digits. A lookup in users by phone then picks one path: update
 * pass, report an existing row, or insert a new row. Each failed check calls Response.End, which
 * stops the rest of Page_Load.
 */
using System;
using System.Configuration;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Sixth;

namespace _zentevia_com
{
    public class Reg : System.Web.UI.Page
    {
        string Key;
        string Phone;
        string Message;
        string SMS_KEY;
        bool SetPass;
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                SMS_KEY = ConfigurationManager.ConnectionStrings["SMS_KEY"].ToString();
            }
            catch (Exception)
            {
                Response.Write(2);
                Response.End();
            }
            if (Request.Form["phone"] != null)
            {
                Phone = Request.Form["phone"].Trim();
            }
            if (Request.Form["message"] != null)
            {
                Message = Request.Form["message"].Trim();
            }
            if (Request.Form["smskey"] != null)
            {
                // The key has its quotes doubled before the comparison below, so a posted key
                // containing a quote matches only a configured value with doubled quotes.
                Key = Request.Form["smskey"].Replace("'", "''").Trim();
            }
            if (Key == null || Key != SMS_KEY)
            {
                Response.Write(2);
                Response.End();
            }
            // At least six characters are required because both branches below take
            // Substring(Length - 6, 4) and the last four digits.
            if (Phone == null || Phone.Length < 6)
            {
                Response.Write(0);
                Response.End();
            }
            if (Message == null)
            {
                Response.Write(10);
                Response.End();
            }
            string name;
            string grsb;
            // IndexOf > 0 skips a '#' at position 0, so "#x" becomes part of the name instead.
            // Example: phone "13800001234" and message "tom#abc" give grsb "abc", name "tom0012"
            // and SetPass true.
            if (Message.IndexOf("#") > 0)
            {
                string[] Messages = Message.Split('#');
                // Split can return more than two parts; only the first two are used.
                if (Messages[1].Length > 0)
                {
                    grsb = Messages[1];
                    SetPass = true;
                }
                else
                {
                    grsb = Phone.Substring(Phone.Length - 4, 4);
                }
                name = Messages[0] + Phone.Substring(Phone.Length - 6, 4);
            }
            else
            {
                grsb = Phone.Substring(Phone.Length - 4, 4);
                name = Message + Phone.Substring(Phone.Length - 6, 4);
                SetPass = false;
            }
            if (grsb == "")
            {
                Response.Write(4);
                Response.End();
            }
            if (name == "")
            {
                Response.Write(5);
                Response.End();
            }
            wap wap = new wap();
            System.Data.SqlClient.SqlDataReader reader = wap.SqlSet("SELECT * FROM users WHERE sjhm='" + SqlText(Phone) + "'");
            // Read positions the reader on the first row, which the sjhm comparison below relies
            // on.
            reader.Read();
            if (reader.HasRows)
            {
                if (SetPass)
                {
                    // Closes the lookup's connection before the update runs.
                    wap.conn.Close();
                    if (wap.SqlExe("UPDATE [users] set [pass]='" + SqlText(grsb) + "' where [sjhm]='" + SqlText(Phone) + "'"))
                    {
                        Response.Write(11);
                    }
                    else
                    {
                        Response.Write(12);
                    }
                }
                else
                {
                    if (reader["sjhm"].ToString() == Phone)
                    {
                        Response.Write(8);
                    }
                    else
                    {
                        Response.Write(13);
                    }
                    wap.conn.Close();
                    return;
                }
            }
            else
            {
                wap.conn.Close();
                // The last column stores wap.md5 of grsb followed by name, using the same grsb and
                // name as the other columns.
                string strSql = "insert into [users](sjhm,name,pass,grsb)values('" + SqlText(Phone) + "','" + SqlText(name) + "','" + SqlText(grsb) + "','" + SqlText(wap.md5(grsb + name, 32)) + "')";
                // A failed insert writes nothing to the response.
                if (wap.SqlExe(strSql))
                {
                    Response.Write(1);
                }
            }
        }

        /// <summary>
        /// Doubles single quotes for use inside quoted SQL literals, and turns null into an empty
        /// string.
        /// </summary>
        private static string SqlText(string value)
        {
            return value == null ? "" : value.Replace("'", "''");
        }
    }
}
