/*
 * Shows the detail view of one painting chosen by the id request value, plus up to two other works
 * by the same creator. Page_Load first checks an application-wide registration flag, then runs
 * Details_Show to fill the labels and the large image, then correlation_List to build list-item
 * HTML into correlation_builder. Both methods query through SqlProvider and decrypt the stored
 * image file into a /cache/ file named from the MD5 hash of RenteriaID plus Title. They then point
 * the browser at that cached copy.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml.Linq;
using System.Text;


namespace HW_CPainting
{
    public class Details : System.Web.UI.Page
    {
        /// <summary>
        /// Server controls filled by Details_Show; img_m and img_b both receive the same cached
        /// large-image URL.
        /// </summary>
        protected Label lb_title;
        protected Label lb_CategoryLevelTwo;
        protected Label lb_Creator;
        protected Label lb_Dynasty;
        protected HtmlImage img_m;
        protected Label lb_CreatorTo1;
        protected Label lb_Abstract;
        protected Label lb_CreatorTo;
        protected Label lb_CreatorInfo;
        protected HtmlGenericControl myModal;
        protected HtmlImage img_b;

        protected void Page_Load(object sender, EventArgs e)
        {
            if (!this.IsPostBack)
            {
                // The registration check runs only on non-postback requests; when the flag is
                // absent or "N", Redirect with true ends the response, so nothing below runs.
                if (Application["isReg"] == null || Application["isReg"].ToString() == "N")
                {
                    Response.Redirect("/RegSoft.aspx", true);
                    return;
                }
            }
            // The Request indexer searches query string, form, cookies and server variables; with
            // no id the empty string is passed to both queries.
            string id = "";
            if (Request["id"] != null)
            {
                id = Request["id"];
            }
            Details_Show(id);
            correlation_List(id);
        }
        public void Details_Show(string id) 
        {
            SqlProvider sqlCon = new SqlProvider();
            // Doubling single quotes keeps the id inside the quoted SQL literal, e.g. O'Ke becomes
            // O''Ke; a null id becomes the empty string.
            string safeId = (id ?? "").Replace("'", "''");
            sqlCon.sqlString = "SELECT b.RenteriaID,c.CategoryLevelTwo,b.Title,b.Subject,a.Creator,a.CreatorInfo,b.Dynasty,b.Abstract,d.FilePath,d.FilePath_S,d.Direction FROM GH_ImgsBaseInfo b INNER JOIN GH_ImgsCategory c ON b.LevelTwoNum = c.LevelTwoNum INNER JOIN HW_AllCreatorInfo a ON a.CreatorInfoID = b.CreatorInfoID INNER JOIN GH_ImgsData d ON b.RenteriaID = d.BaseInfoID WHERE b.RenteriaID = '" + safeId + "'";
            System.Data.SqlClient.SqlDataReader sqlReader = sqlCon.ExecuteSimpleSql();
            // The join with GH_ImgsData can return one row per image record, so with several rows
            // each pass overwrites the controls and the last row's values are what show.
            while (sqlReader.Read())
            {
                lb_title.Text = Server.HtmlEncode(sqlReader["Title"].ToString());
                lb_CategoryLevelTwo.Text = sqlReader["CategoryLevelTwo"].ToString();
                lb_Creator.Text = sqlReader["Creator"].ToString();
                lb_Dynasty.Text = sqlReader["Dynasty"].ToString();
                // The cache file name is the MD5 of RenteriaID concatenated with Title, as 32
                // uppercase hex characters, followed by "B.jpg"; the same expression is rebuilt
                // for both image sources below, so all three must stay identical.
                string path = Server.MapPath("/cache/" + FormsAuthentication.HashPasswordForStoringInConfigFile(sqlReader["RenteriaID"].ToString() + sqlReader["Title"].ToString(), "MD5") + "B.jpg");
                // Decrypts the stored file at FilePath into that cache file with a fixed key on
                // every load of the page.
                DEncrypt4ImageHelper.DecryptFile(Server.MapPath(sqlReader["FilePath"].ToString()), path, "YOUR_IMAGE_KEY");
                img_m.Src = "/cache/" + FormsAuthentication.HashPasswordForStoringInConfigFile(sqlReader["RenteriaID"].ToString() + sqlReader["Title"].ToString(), "MD5") + "B.jpg";
                img_b.Src = "/cache/" + FormsAuthentication.HashPasswordForStoringInConfigFile(sqlReader["RenteriaID"].ToString() + sqlReader["Title"].ToString(), "MD5") + "B.jpg";
                lb_CreatorTo.Text = sqlReader["Creator"].ToString();
                lb_CreatorInfo.Text = sqlReader["CreatorInfo"].ToString();
                lb_Abstract.Text = Server.HtmlEncode(sqlReader["Abstract"].ToString());
            }
            sqlCon.Close();
            sqlReader.Dispose();
            sqlReader.Close();
        }
        /// <summary>
        /// Collects one li element per related work from correlation_List; a new builder comes with
        /// each page instance, so it holds only this request's items.
        /// </summary>
        public StringBuilder correlation_builder = new StringBuilder();
        public void correlation_List(string id) 
        {
            SqlProvider sqlCon = new SqlProvider();
            string safeId = (id ?? "").Replace("'", "''");
            // The subquery finds the current work's creator and the <> clause excludes the current
            // work; TOP 2 without ORDER BY returns any two of that creator's other works.
            sqlCon.sqlString = "SELECT TOP 2 b.RenteriaID,b.Title,b.Abstract,d.FilePath_S,d.FilePath FROM GH_ImgsBaseInfo b INNER JOIN GH_ImgsData d ON b.RenteriaID = d.BaseInfoID WHERE b.CreatorInfoID = (SELECT CreatorInfoID FROM GH_ImgsBaseInfo WHERE RenteriaID = '" + safeId + "') AND b.RenteriaID <> '" + safeId + "'";
            System.Data.SqlClient.SqlDataReader sqlReader = sqlCon.ExecuteSimpleSql();
            string s_title = "";
            while (sqlReader.Read())
            {
                correlation_builder.Append("<li>");
                correlation_builder.Append("<div class='g-imgb'>");
                correlation_builder.Append("<div class='g-img'>");
                // Same naming scheme as Details_Show but with an "S.jpg" suffix, decrypted from
                // the small-image path FilePath_S.
                string path = Server.MapPath("/cache/" + FormsAuthentication.HashPasswordForStoringInConfigFile(sqlReader["RenteriaID"].ToString() + sqlReader["Title"].ToString(), "MD5") + "S.jpg");
                DEncrypt4ImageHelper.DecryptFile(Server.MapPath(sqlReader["FilePath_S"].ToString()), path, "YOUR_IMAGE_KEY");
                correlation_builder.Append("<img src='/cache/" + FormsAuthentication.HashPasswordForStoringInConfigFile(sqlReader["RenteriaID"].ToString() + sqlReader["Title"].ToString(), "MD5") + "S.jpg'/></div>");
                correlation_builder.Append("</div>");
                correlation_builder.Append("<div class='g-txt'>");
                // Titles over 13 characters are cut: a 20-character title shows its first 13
                // characters followed by "...", while the h6 title attribute keeps the full
                // encoded text.
                if (sqlReader["Title"].ToString().Length > 13)
                {
                    s_title = sqlReader["Title"].ToString().Remove(13) + "...";
                }
                else
                {
                    s_title = sqlReader["Title"].ToString();
                }
                correlation_builder.Append("<h6 title='" + Server.HtmlEncode(sqlReader["Title"].ToString()) + "'>" + Server.HtmlEncode(s_title) + "</h6>");
                correlation_builder.Append("<div class='g-c'>" + Server.HtmlEncode(sqlReader["Abstract"].ToString()) + "</div>");
                // The link reloads this page for the related work.
                correlation_builder.Append("<a href='/Details.aspx?id=" + sqlReader["RenteriaID"] + "' class='g-more'>【查看详情】</a>");
                correlation_builder.Append("</div>");
                correlation_builder.Append("</li>");
            }
            sqlCon.Close();
            sqlReader.Dispose();
            sqlReader.Close();
        }

    }
}
