/*
 * Builds the home page's HTML fragments. Page_Load first runs a registration check and an
 * IP-or-login gate, then five list methods each run one query through SqlProvider and append
 * markup to their own StringBuilder field. The category, author and dynasty lists put the
 * most-used values first and mark later items with g-hide. The recommended and latest blocks show
 * up to four images each; each thumbnail is decrypted into /cache under an MD5-derived name before
 * an img tag points at it. The gate must pass before the lists are built, because a redirect with
 * endResponse true stops the request.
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
using System.Drawing.Imaging;
using System.Text;
using System.Data.SqlClient;
using JALLATIX.App_Code;

namespace HW_CPainting
{
    public partial class Index : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            // Only the first GET checks the registration flag; postbacks skip straight to the IP
            // gate.
            if (!Page.IsPostBack)
            {
                // A missing Application value counts the same as "N", so the page keeps
                // redirecting until isReg holds some other value.
                if (Application["isReg"] == null || Application["isReg"].ToString() == "N")
                {
                    Response.Redirect("/RegSoft.aspx", true);
                    return;
                }
            }
            // ps is the client address as a long and is used only by the CheckIP test; when
            // Session holds ip the value is read but the gate below is skipped.
            long ps = 0;
            // A stored Session ip skips both the address lookup and the login redirect for the
            // rest of that session.
            if (Session["ip"] != null)
            {
                ps = Convert.ToInt64(Session["ip"]);
            }
            else
            {
                // Behind a proxy too: X-Forwarded-For is the client's own to write, so the address that reached the site decides.
                ps = SqlProvider.IpToLong(System.Net.IPAddress.Parse(Request.ServerVariables["REMOTE_ADDR"].ToString()));
                // When IpToLong yields 4294967296 for REMOTE_ADDR, the address is parsed again
                // from UserHostAddress, and that second result is used whatever it is.
                if (ps == 4294967296)
                {
                    ps = SqlProvider.IpToLong(System.Net.IPAddress.Parse(Request.UserHostAddress));
                }
                // Either a session username or an address that CheckIP accepts lets the page
                // render; with neither, the visitor is sent to the single login page.
                if (Session["username"] == null && !new RestsClass().CheckIP(ps))
                {
                    Response.Redirect("/login/LoginSingle.aspx", true);
                    return;
                }
            }
            // Each call opens its own SqlProvider and only appends to one builder, so calling one
            // twice in a request would duplicate its items.
            CategoryList();
            AuthorList();
            DynastyList();
            recommend_Show();
            latest_Show();
        }

        /// <summary>
        /// A page instance serves one request and Page_Load calls each list method once, so each
        /// builder starts empty and holds only this request's markup.
        /// </summary>
        public StringBuilder c_builder = new StringBuilder(); //分类
        public StringBuilder a_builder = new StringBuilder(); //作者
        public StringBuilder d_builder = new StringBuilder(); //朝代
        public StringBuilder recommend_builder = new StringBuilder(); //推荐
        public StringBuilder latest_builder = new StringBuilder(); //最新

        /// <summary>
        /// Ranks second-level categories by how many images match both their level-one and
        /// level-two numbers and keeps the top 20. Each item links to PageList with its LevelTwoNum
        /// as cid; with 20 rows, items 0-5 are visible and 6-19 get g-hide.
        /// </summary>
        public void CategoryList()
        {
            SqlProvider sp = new SqlProvider();
            sp.sqlString = @"SELECT TOP 20 c.LevelOneNum,c.LevelTwoNum,c.CategoryLevelOne,c.CategoryLevelTwo,
                          (SELECT COUNT(*) FROM GH_ImgsBaseInfo b WHERE b.LevelOneNum = c.LevelOneNum
                           AND b.LevelTwoNum = c.LevelTwoNum) num
                           FROM GH_ImgsCategory c 
                           ORDER BY num DESC";

            SqlDataReader reader = sp.ExecuteSimpleSql();
            // i counts rows read; it only decides which items get the g-hide class.
            int i = 0;
            while (reader.Read())
            {
                if (i < 6)
                {
                    c_builder.Append("<li><a href='/PageList.aspx?cid=" + reader["LevelTwoNum"] + "' title='" + reader["CategoryLevelTwo"] + "'>" + reader["CategoryLevelTwo"] + "</a></li>");
                }
                else
                {
                    c_builder.Append("<li class='g-hide'><a href='/PageList.aspx?cid=" + reader["LevelTwoNum"] + "' title='" + reader["CategoryLevelTwo"] + "'>" + reader["CategoryLevelTwo"] + "</a></li>");
                }

                i++;

            }
            sp.Close();
            reader.Dispose();
            reader.Close();
        }

        /// <summary>
        /// Lists up to 20 creators that own at least one image (the IN subquery), skipping the
        /// Creator value '未知', most images first. Each links to PageList with aid set to
        /// CreatorInfoID; the first six are visible and the rest are hidden.
        /// </summary>
        public void AuthorList()
        {
            SqlProvider sp = new SqlProvider();
            sp.sqlString = @"SELECT TOP 20 ab.CreatorInfoID,ab.Creator,(SELECT COUNT(*) FROM GH_ImgsBaseInfo cd WHERE 
                            ab.CreatorInfoID = cd.CreatorInfoID) num FROM
                            (SELECT * FROM HW_AllCreatorInfo a WHERE a.CreatorInfoID IN (SELECT b.CreatorInfoID FROM GH_ImgsBaseInfo b)) ab
                            WHERE ab.Creator <> '未知' 
                            ORDER BY num DESC";
            SqlDataReader reader = sp.ExecuteSimpleSql();
            int i = 0;
            string n = "";
            while (reader.Read())
            {
                // Names over 10 characters are cut to their first 10 plus "..", so a 12-character
                // name shows 10 characters and two dots; the title attribute keeps the full name.
                if (reader["Creator"].ToString().Length > 10)
                {
                    n = reader["Creator"].ToString().Remove(10) + "..";
                }
                else
                {
                    n = reader["Creator"].ToString();
                }
                if (i < 6)
                {
                    a_builder.Append("<li><a href='/PageList.aspx?aid=" + reader["CreatorInfoID"] + "' title='" + reader["Creator"] + "'>" + n + "</a></li>");
                }
                else
                {
                    a_builder.Append("<li class='g-hide'><a href='/PageList.aspx?aid=" + reader["CreatorInfoID"] + "' title='" + reader["Creator"] + "'>" + n + "</a></li>");
                }

                i++;

            }
            sp.Close();
            reader.Dispose();
            reader.Close();
        }

        /// <summary>
        /// Groups images by Dynasty, most images first; the &lt;&gt; '未知' test also drops NULL
        /// dynasties, because a comparison with NULL is never true. There is no TOP, so every group
        /// is read, but only the first 40 are written.
        /// </summary>
        public void DynastyList()
        {
            SqlProvider sp = new SqlProvider();
            sp.sqlString = @"SELECT DISTINCT Dynasty,COUNT(Dynasty) num FROM GH_ImgsBaseInfo WHERE Dynasty <> '未知' GROUP BY Dynasty ORDER BY num DESC";
            SqlDataReader reader = sp.ExecuteSimpleSql();
            int i = 0;
            string n = "";
            while (reader.Read())
            {
                // Labels longer than 5 characters become their first 5 plus ".."; the link and
                // title still use the whole value.
                if (reader["Dynasty"].ToString().Length > 5)
                {
                    n = reader["Dynasty"].ToString().Remove(5) + "..";
                }
                else
                {
                    n = reader["Dynasty"].ToString();
                }
                // Rows 0-11 are visible, rows 12-39 get g-hide, and nothing is appended from row
                // 40 on. For example, 50 dynasties give 12 shown, 28 hidden and 10 dropped.
                if (i < 12)
                {
                    d_builder.Append("<li><a href='/PageList.aspx?did=" + reader["Dynasty"] + "' title='" + reader["Dynasty"] + "'>" + n + "</a></li>");
                }
                else if (i < 40)
                {
                    d_builder.Append("<li class='g-hide'><a href='/PageList.aspx?did=" + reader["Dynasty"] + "' title='" + reader["Dynasty"] + "'>" + n + "</a></li>");
                }

                i++;

            }
            sp.Close();
            reader.Dispose();
            reader.Close();
        }

        /// <summary>
        /// Shows the four images with the highest OrderNum. The INNER JOIN drops images with no
        /// GH_ImgsData row, and an image with several data rows is listed once per row, so it can
        /// take more than one of the four slots.
        /// </summary>
        public void recommend_Show()
        {
            SqlProvider sp = new SqlProvider();
            sp.sqlString = @"SELECT TOP 4 b.RenteriaID,b.Title,b.Abstract,d.FilePath_S,d.FilePath FROM GH_ImgsBaseInfo b
                             INNER JOIN GH_ImgsData d ON b.RenteriaID = d.BaseInfoID ORDER BY OrderNum DESC";
            SqlDataReader reader = sp.ExecuteSimpleSql();
            // i starts at 1, so the first three items get g-li1, g-li2 and g-li3 and the fourth
            // gets a plain li.
            int i = 1;
            string n = "";
            while (reader.Read())
            {
                if (i == 1)
                {
                    recommend_builder.Append("<li class='g-li1'>");
                }
                else if (i == 2)
                {
                    recommend_builder.Append("<li class='g-li2'>");
                }
                else if (i == 3)
                {
                    recommend_builder.Append("<li class='g-li3'>");
                }
                else
                {
                    recommend_builder.Append("<li>");
                }
                recommend_builder.Append("<div class='g-imgb'>");
                recommend_builder.Append("<div class='g-img'>");

                // The cache name is the MD5 hex digest of RenteriaID followed by Title, plus
                // "S.jpg". The same expression builds the img src below, so the two must stay
                // identical or the tag points at a file that was never written.
                string secretFile = Server.MapPath("/cache/" + FormsAuthentication.HashPasswordForStoringInConfigFile(reader["RenteriaID"].ToString() + reader["Title"].ToString(), "MD5") + "S.jpg");

                // Decrypts the stored small image (FilePath_S, mapped to a server path) into that
                // cache file on every request, before the img tag that points at it is emitted.
                DEncrypt4ImageHelper.DecryptFile(Server.MapPath(reader["FilePath_S"].ToString()), secretFile, "YOUR_IMAGE_KEY");
                recommend_builder.Append("<img src='/cache/" + FormsAuthentication.HashPasswordForStoringInConfigFile(reader["RenteriaID"].ToString() + reader["Title"].ToString(), "MD5") + "S.jpg'/></div>");


                recommend_builder.Append("</div>");
                recommend_builder.Append("<div class='g-txt'>");
                // Titles over 13 characters show their first 13 plus "..."; the full title goes in
                // the h6 title attribute, and both, like the abstract, are HTML-encoded.
                if (reader["Title"].ToString().Length > 13)
                {
                    n = reader["Title"].ToString().Remove(13) + "...";
                }
                else
                {
                    n = reader["Title"].ToString();
                }   
                recommend_builder.Append("<h6 title='" + Server.HtmlEncode(reader["Title"].ToString()) + "'>" + Server.HtmlEncode(n) + "</h6>");
                recommend_builder.Append("<div class='g-c'>" + Server.HtmlEncode(reader["Abstract"].ToString()) + "</div>");
                // Here only the 【查看详情】 link leads to Details; unlike latest_Show, the heading is
                // not a link.
                recommend_builder.Append("<a href='/Details.aspx?id=" + reader["RenteriaID"] + "' class='g-more'>【查看详情】</a>");
                recommend_builder.Append("</div>");
                recommend_builder.Append("</li>");
                i++;
            }
            sp.Close();
            reader.Dispose();
            reader.Close();
        }

        /// <summary>
        /// Uses the same markup as recommend_Show but picks the four newest images by CreateDate
        /// and also wraps the heading in a Details link. It writes the same cache file name, so an
        /// image that appears in both blocks is decrypted twice into one file.
        /// </summary>
        public void latest_Show()
        {
            SqlProvider sp = new SqlProvider();
            sp.sqlString = @"SELECT TOP 4 b.RenteriaID,b.Title,b.Abstract,d.FilePath_S,d.FilePath FROM GH_ImgsBaseInfo b
                             INNER JOIN GH_ImgsData d ON b.RenteriaID = d.BaseInfoID ORDER BY CreateDate DESC";
            SqlDataReader reader = sp.ExecuteSimpleSql();
            int i = 1;
            string n = "";
            while (reader.Read())
            {
                if (i == 1)
                {
                    latest_builder.Append("<li class='g-li1'>");
                }
                else if (i == 2)
                {
                    latest_builder.Append("<li class='g-li2'>");
                }
                else if (i == 3)
                {
                    latest_builder.Append("<li class='g-li3'>");
                }
                else
                {
                    latest_builder.Append("<li>");
                }
                latest_builder.Append("<div class='g-imgb'>");
                latest_builder.Append("<div class='g-img'>");
                // Must match the img src built on the following lines; the name is formed exactly
                // as in recommend_Show.
                string secretFile = Server.MapPath("/cache/" + FormsAuthentication.HashPasswordForStoringInConfigFile(reader["RenteriaID"].ToString() + reader["Title"].ToString(), "MD5") + "S.jpg");

                DEncrypt4ImageHelper.DecryptFile(Server.MapPath(reader["FilePath_S"].ToString()), secretFile, "YOUR_IMAGE_KEY");
                latest_builder.Append("<img src='/cache/" + FormsAuthentication.HashPasswordForStoringInConfigFile(reader["RenteriaID"].ToString() + reader["Title"].ToString(), "MD5") + "S.jpg'/></div>");

                latest_builder.Append("</div>");
                latest_builder.Append("<div class='g-txt'>");
                if (reader["Title"].ToString().Length > 13)
                {
                    n = reader["Title"].ToString().Remove(13) + "...";
                }
                else
                {
                    n = reader["Title"].ToString();
                }    
                latest_builder.Append("<a href='/Details.aspx?id=" + reader["RenteriaID"] + "'><h6 title='" + Server.HtmlEncode(reader["Title"].ToString()) + "'>" + Server.HtmlEncode(n) + "</h6></a>");
                latest_builder.Append("<div class='g-c'>" + Server.HtmlEncode(reader["Abstract"].ToString()) + "</div>");
                latest_builder.Append("<a href='/Details.aspx?id=" + reader["RenteriaID"] + "' class='g-more'>【查看详情】</a>");
                latest_builder.Append("</div>");
                latest_builder.Append("</li>");
                i++;
            }
            sp.Close();
            reader.Dispose();
            reader.Close();
        }

    }
}
