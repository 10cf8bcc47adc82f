/*
 * Signs a user into the session from request values. Page_Load compares the request's password
 * with the UserPWD stored for that usercode in GH_User; on a match it stores the code in the
 * session and redirects to the home page. Login adds a Web_User row for an id not yet present and
 * sets the same session keys. Get performs an HTTP GET with two fixed headers and returns the
 * response body as UTF-8 text.
 */
using System;
using System.IO;
using System.Net;
using System.Text;

namespace HW_CPainting.login
{
    public partial class LoginSingle : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            if (Request["usercode"] != null && Request["password"] != null)
            {
                string usercode = Request["usercode"];
                string password = Request["password"];

                SqlProvider sp = new SqlProvider();

                string pwd = sp.GetFieldValueByField("UserPWD", "GH_User", "usercode", usercode);

                sp.Close();

                // An empty stored value never matches, so a user with no stored password cannot
                // sign in; the comparison is exact and case-sensitive. With no match, the page
                // just renders with no message.
                if (pwd != "" && pwd == password)
                {
                    Session["usercode"] = usercode;

                    Session["UserName"] = usercode;
                    Response.Redirect("/Index.aspx");
                }
            }

        }

        public void Login(string userid, string username)
        {
            SqlProvider sp = new SqlProvider();
            // A Web_User row is added only when no existing row has this userid in PTitles; the id
            // goes into both PTitles and usercode, with a fixed default head image.
            bool isRepeat = sp.GetRepeatByValue("PTitles", "Web_User", "PTitles", userid);
            sp.Close();
            if (!isRepeat)
            {
                string safeUserName = (username ?? "").Replace("'", "''");
                string safeUserId = (userid ?? "").Replace("'", "''");
                SqlProvider sp1 = new SqlProvider();
                sp1.sqlString = "INSERT Web_User(UserName,PTitles,usercode,HeadImg) VALUES('" + safeUserName + "','" + safeUserId + "','" + safeUserId + "','/chinese/head/01.gif')";
                sp1.ExecuteCommand();
                sp1.Close();
            }

            Session["usercode"] = userid;
            Session["UserName"] = username;

            Response.Redirect("/Index.aspx");

        }

        public static string Get(string Url)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(Url);
            // Proxy null skips the default proxy, and KeepAlive false closes the connection after
            // this one response.
            request.Proxy = null;
            request.KeepAlive = false;
            request.Method = "GET";
            request.Headers.Add("eb_userid", "sso");
            request.Headers.Add("eb_pwd", "YOUR_SSO_PASSWORD");
            request.ContentType = "application/json; charset=UTF-8";
            request.AutomaticDecompression = DecompressionMethods.GZip;

            HttpWebResponse response = (HttpWebResponse)request.GetResponse();
            Stream myResponseStream = response.GetResponseStream();
            StreamReader myStreamReader = new StreamReader(myResponseStream, Encoding.UTF8);

            string retString = myStreamReader.ReadToEnd();

            myStreamReader.Close();
            myResponseStream.Close();
            if (response != null)
            {
                response.Close();
            }
            if (request != null)
            {
                request.Abort();
            }

            return retString;
        }
    }
}
