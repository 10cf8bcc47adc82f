/*
 * Renders the image listing page. Page_Load checks the registration flag, fills three sidebar
 * lists, takes one filter from the request (cid, then aid, then did, then search) and highlights
 * the matching tab. PaintingList then returns ten images for the requested page, and page_Show
 * returns the pager for the same filter. Both build the same WHERE fragment from the same
 * arguments, so the list and the page count agree only while those two copies stay alike. Pager
 * links call the client function changeURLArg with a page number.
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
using System.Data.SqlClient;

namespace HW_CPainting
{
    public partial class PageList : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            // As on the home page, only the first GET checks isReg; this page has no IP or login
            // gate.
            if (!Page.IsPostBack)
            {
                if (Application["isReg"] == null || Application["isReg"].ToString() == "N")
                {
                    Response.Redirect("/RegSoft.aspx", true);
                    return;
                }
            }

            // The sidebar lists are filled before the filter is read and do not depend on it.
            CategoryList();
            AuthorList();
            DynastyList();

            string cid = "";
            string aid = "";
            string did = "";
            string page = "";
            string search = "";
            // Only the first key present is used: with both cid and aid given, aid stays empty and
            // the list filters by category alone. A key that is present but empty still wins the
            // chain and leaves its variable empty, so no filter is applied.
            if (Request["cid"] != null)
            {
                cid = Request["cid"];

                li_c.Attributes.Add("class", "active");
            }
            else if (Request["aid"] != null)
            {
                aid = Request["aid"];
                li_a.Attributes.Add("class", "active");
            }
            else if (Request["did"] != null)
            {
                did = Request["did"];
                li_d.Attributes.Add("class", "active");
            }
            else if (Request["search"] != null)
            {
                search = Request["search"];
                li_s.Attributes.Add("class", "active g-last");
            }
            else if (Request["order"] != null)
            {
                if (Request["order"] == "c")
                {
                    li_c.Attributes.Add("class", "active");
                }
                else if (Request["order"] == "a")
                {
                    li_a.Attributes.Add("class", "active");
                }
                else if (Request["order"] == "d")
                {
                    li_d.Attributes.Add("class", "active");
                }
            }
            else
            {
                // With no filter and no order, the search tab is active; both branches that mark
                // li_s also give it g-last.
                li_s.Attributes.Add("class", "active g-last");
            }
            // page stays empty when absent, and both methods below treat empty as page 1.
            if (Request["page"] != null)
            {
                page = Request["page"];
            }
            // Both calls receive the same five values, so the list and the pager describe the same
            // filtered set.
            list_builder.Append(PaintingList(cid, aid, did, search, page));
            page_builder.Append(page_Show(cid, aid, did, search, page));
        }

        /// <summary>
        /// These hold the sidebar, list and pager markup for this request; list_builder and
        /// page_builder each get one append from Page_Load.
        /// </summary>
        public StringBuilder c_builder = new StringBuilder(); //分类
        public StringBuilder a_builder = new StringBuilder(); //作者
        public StringBuilder d_builder = new StringBuilder(); //朝代
        public StringBuilder list_builder = new StringBuilder(); //pictures
        public StringBuilder page_builder = new StringBuilder(); //pages

        /// <summary>
        /// Unlike the home page, this lists every category (no TOP), most images first, with no
        /// hidden items and no title attribute.
        /// </summary>
        public void CategoryList()
        {
            SqlProvider sp = new SqlProvider();
            sp.sqlString = @"SELECT c.LevelOneNum,c.LevelTwoNum,c.CategoryLevelOne,c.CategoryLevelTwo,
                          (SELECT COUNT(*) FROM GH_ImgsBaseInfo b WHERE b.LevelOneNum = c.LevelOneNum
                           AND b.LevelTwoNum = c.LevelTwoNum) num
                           FROM GH_ImgsCategory c 
                           ORDER BY num DESC";
            SqlDataReader reader = sp.ExecuteSimpleSql();
            while (reader.Read())
            {
                c_builder.Append("<li><a href='/PageList.aspx?cid=" + reader["LevelTwoNum"] + "'>" + reader["CategoryLevelTwo"] + "</a></li>");
            }
            sp.Close();
            reader.Dispose();
            reader.Close();
        }

        /// <summary>
        /// Runs the same top-20 creator query as the home page, but names are not shortened and
        /// none are hidden.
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
            while (reader.Read())
            {
                a_builder.Append("<li><a href='/PageList.aspx?aid=" + reader["CreatorInfoID"] + "'>" + reader["Creator"] + "</a></li>");
            }
            sp.Close();
            reader.Dispose();
            reader.Close();
        }

        /// <summary>
        /// Uses the same dynasty grouping as the home page; rows after the first 40 are read and
        /// skipped, and labels are not shortened.
        /// </summary>
        public void DynastyList()
        {
            SqlProvider sp = new SqlProvider();
            sp.sqlString = @"SELECT DISTINCT Dynasty,COUNT(Dynasty) num FROM GH_ImgsBaseInfo WHERE Dynasty <> '未知' GROUP BY Dynasty ORDER BY num DESC";
            SqlDataReader reader = sp.ExecuteSimpleSql();
            int i = 0;
            while (reader.Read())
            {
                if (i < 40)
                {
                    d_builder.Append("<li><a href='/PageList.aspx?did=" + reader["Dynasty"] + "'>" + reader["Dynasty"] + "</a></li>");
                }
                i++;

            }
            sp.Close();
            reader.Dispose();
            reader.Close();
        }

        /// <summary>
        /// Returns the HTML for one page of ten images. The inner query numbers the filtered rows
        /// with ROW_NUMBER in the chosen order, and the outer query keeps numbers min to max, then
        /// sorts that slice by OrderNum. So the order setting decides which ten rows appear, not
        /// their order on screen.
        /// </summary>
        public string PaintingList(string cid, string aid, string did, string search, string page)
        {
            SqlProvider sp = new SqlProvider();
            string where = "";
            if (page == "")
            {
                page = "1";
            }
            // Page p covers row numbers (p-1)*10+1 to p*10, so page 3 covers 21 to 30. A page of 0
            // or less gives a range with no rows, and a non-numeric page makes int.Parse throw.
            int min = (int.Parse(page) - 1) * 10 + 1;
            int max = int.Parse(page) * 10;

            string html = "";
            // The default ranking is OrderNum descending; any order value other than c, a or d
            // keeps it.
            string order = "ORDER BY OrderNum DESC";
            if (Request["order"] != null)
            {
                if (Request["order"] == "c")
                {
                    order = "ORDER BY LevelTwoNum";
                }
                else if (Request["order"] == "a")
                {
                    order = "ORDER BY CreatorInfoID";
                }
                else if (Request["order"] == "d")
                {
                    order = "ORDER BY Dynasty";
                }
            }
            // Exactly one condition is used, in the same precedence as Page_Load, and each single
            // quote in the value is doubled as T-SQL string literals require. search matches
            // anywhere in Title through LIKE with % on both sides.
            if (cid != "")
            {
                where = " AND LevelTwoNum = '" + cid.Replace("'", "''") + "'";
            }
            else if (aid != "")
            {
                where = " AND CreatorInfoID = '" + aid.Replace("'", "''") + "'";
            }
            else if (did != "")
            {
                where = " AND Dynasty = '" + did.Replace("'", "''") + "'";
            }
            else if (search != "")
            {
                where = " AND Title LIKE '%" + search.Replace("'", "''") + "%'";
            }
            else
            {
                where = "";
            }
            // The FilePath column is the small image path (FilePath_S), looked up per row by
            // RenteriaID; WHERE 1=1 lets the filter fragment start with AND.
            sp.sqlString = "SELECT t.RenteriaID,t.Title,t.Abstract,(SELECT d.FilePath_S FROM GH_ImgsData d WHERE d.BaseInfoID = t.RenteriaID) FilePath " +
                           "FROM (SELECT *,ROW_NUMBER() OVER(" + order + ") AS num FROM " +
                           "GH_ImgsBaseInfo WHERE 1=1 " + where + ") t WHERE t.num BETWEEN " + min + " AND " + max + " ORDER BY t.OrderNum DESC";
            SqlDataReader reader = sp.ExecuteSimpleSql();
            // i counts rows from 1: an odd i opens a ul.g-publi and an even i closes it, so images
            // are laid out two per ul.
            int i = 1;
            string n = "";
            while (reader.Read())
            {
                if (i % 2 == 1)
                {
                    html += "<ul class='g-publi'>";
                }
                html += "<li class='g-li1'>";
                html += "<div class='g-imgb'>";

                // Uses the same cache naming as the home page: the MD5 hex of RenteriaID plus
                // Title, then S.jpg. The img src on the following lines must build the identical
                // name.
                string secretFile = Server.MapPath("/cache/" + FormsAuthentication.HashPasswordForStoringInConfigFile(reader["RenteriaID"].ToString() + reader["Title"].ToString(), "MD5") + "S.jpg");

                // Decrypts the small image into the cache file before its img tag is added.
                DEncrypt4ImageHelper.DecryptFile(Server.MapPath(reader["FilePath"].ToString()), secretFile, "YOUR_IMAGE_KEY");
                html += "<div class='g-img'><img src='/cache/" + FormsAuthentication.HashPasswordForStoringInConfigFile(reader["RenteriaID"].ToString() + reader["Title"].ToString(), "MD5") + "S.jpg'/></div>";
                html += "</div>";
                html += "<div class='g-txt'>";
                // Titles over 13 characters show their first 13 plus "..."; the h6 title attribute
                // keeps the full title, HTML-encoded.
                if (reader["Title"].ToString().Length > 13)
                {
                    n = reader["Title"].ToString().Remove(13) + "...";
                }
                else
                {
                    n = reader["Title"].ToString();
                }    
                html += "<a href='/Details.aspx?id=" + reader["RenteriaID"] + "'><h6 title='" + Server.HtmlEncode(reader["Title"].ToString()) + "'>" + Server.HtmlEncode(n) + "</h6></a>";
                html += "<div class='g-c'>" + Server.HtmlEncode(reader["Abstract"].ToString()) + "</div>";
                html += "<a href='/Details.aspx?id=" + reader["RenteriaID"] + "' class='g-more'>【查看详情】</a>";
                html += "</div>";
                html += "</li>";
                if (i % 2 == 0)
                {
                    html += "</ul>";
                }
                i++;
            }
            sp.Close();
            reader.Dispose();
            reader.Close();
            return html;
        }

        /// <summary>
        /// Counts the rows that match the same filter as PaintingList, turns the count into a page
        /// total at ten per page, and renders the pager for the current page.
        /// </summary>
        public string page_Show(string cid,string aid,string did, string search, string page)
        {
            SqlProvider sp = new SqlProvider();
            string where = "";
            if (page == "")
            {
                page = "1";
            }
            if (cid != "")
            {
                where = " AND LevelTwoNum = '" + cid.Replace("'", "''") + "'";
            }
            else if (aid != "")
            {
                where = " AND CreatorInfoID = '" + aid.Replace("'", "''") + "'";
            }
            else if (did != "")
            {
                where = " AND Dynasty = '" + did.Replace("'", "''") + "'";
            }
            else if (search != "")
            {
                where = " AND Title LIKE '%" + search.Replace("'", "''") + "%'";
            }
            else
            {
                where = "";
            }
            // Must build the same WHERE as PaintingList; if the two differ, the pager offers pages
            // the list cannot fill.
            string sqlStr_count = "SELECT COUNT(*) FROM GH_ImgsBaseInfo WHERE 1 = 1 " + where;
            int pageCount = sp.GetCount(sqlStr_count);
            sp.Close();
            // Rounds up: 25 rows give 3 pages, 20 rows give exactly 2, and 0 rows give 0, in which
            // case page_Template returns an empty string.
            if (pageCount % 10 == 0)
            {
                pageCount = pageCount / 10;
            }
            else
            {
                pageCount = pageCount / 10 + 1;
            }


            // A non-numeric page makes int.Parse throw here too.
            return page_Template(pageCount, int.Parse(page));
        }

        /// <summary>
        /// num is the page total and page is the current page. Page 1 and page num are always
        /// shown. Fewer than 7 pages are listed in full; otherwise a short window sits between
        /// ellipses. For num 10: page 2 gives 1 2 3 4 … 10, page 5 gives 1 … 5 6 … 10, and page 8
        /// gives 1 … 7 8 9 10.
        /// </summary>
        public string page_Template(int num, int page)
        {
            string html = "";
            // With zero pages nothing is rendered, not even an empty list.
            if (num > 0)
            {
                if (num != 1)
                {
                    // The previous arrow targets page-1 but never goes below 1, so on page 1 it
                    // points at page 1 again.
                    html += "<a href='#' class='g-prev'  onclick='changeURLArg(" + (page - 1 < 1 ? 1 : page - 1) + ")'><i class='iconfont icon-right1'></i></a>";
                }
                html += "<ul>";
                if (page == 1)
                {
                    html += "<li><a class='pageon' href='#' onclick='changeURLArg(1)'>1</a></li>";
                }
                else
                {
                    html += "<li><a href='#' onclick='changeURLArg(1)'>1</a></li>";
                }

                if (num < 7)
                {
                    // Lists pages 2 to num-1; for num 1 or 2 the loop does not run, leaving only
                    // the first link and, for 2, the last.
                    for (int i = 2; i < num; i++)
                    {
                        if (page == i)
                        {
                            html += "<li><a class='pageon' href='#' onclick='changeURLArg(" + i + ")'>" + i + "</a></li>";
                        }
                        else
                        {
                            html += "<li><a href='#' onclick='changeURLArg(" + i + ")'>" + i + "</a></li>";
                        }
                    }
                }
                else
                {
                    // Near the start (pages 1-3) the window is fixed at 2-4, so the current page
                    // is always inside it.
                    if (page < 4)
                    {
                        for (int i = 2; i < 5; i++)
                        {
                            if (page == i)
                            {
                                html += "<li><a class='pageon' href='#' onclick='changeURLArg(" + i + ")'>" + i + "</a></li>";
                            }
                            else
                            {
                                html += "<li><a href='#' onclick='changeURLArg(" + i + ")'>" + i + "</a></li>";
                            }
                        }
                        html += "<li>…</li>";
                    }
                    else if (page > num - 4)
                    {
                       
                        // Near the end, meaning page above num-4, the three pages before the last
                        // are shown; for num 10 that is 7 8 9, followed by the last-page link.
                        html += "<li>…</li>";
                        for (int i = num - 3; i < num; i++)
                        {
                            if (page == i)
                            {
                                html += "<li><a class='pageon' href='#' onclick='changeURLArg(" + i + ")'>" + i + "</a></li>";
                            }
                            else
                            {
                                html += "<li><a href='#' onclick='changeURLArg(" + i + ")'>" + i + "</a></li>";
                            }
                        }
                    }
                    else
                    {
                        
                        // In the middle, only the current page and the next are listed between two
                        // ellipses; the page before is reached through the previous arrow.
                        html += "<li>…</li>";
                        for (int i = page; i < page + 2; i++)
                        {
                            if (page == i)
                            {
                                html += "<li><a class='pageon' href='#' onclick='changeURLArg(" + i + ")'>" + i + "</a></li>";
                            }
                            else
                            {
                                html += "<li><a href='#' onclick='changeURLArg(" + i + ")'>" + i + "</a></li>";
                            }
                        }
                        html += "<li>…</li>";
                    }
                }

                // The last-page link and the next arrow appear only with more than one page; the
                // next arrow targets page+1 but never goes past num.
                if (num != 1)
                {
                    if (page == num)
                    {
                        html += "<li><a class='pageon' href='#' onclick='changeURLArg(" + num + ")'>" + num + "</a></li>";
                    }
                    else
                    {
                        html += "<li><a href='#' onclick='changeURLArg(" + num + ")'>" + num + "</a></li>";
                    }
                    html += "</ul>";
                    html += "<a href='#' class='g-next'  onclick='changeURLArg(" + (page + 1 > num ? num : page + 1) + ")'><i class='iconfont icon-right'></i></a>";
                }
            }
            return html;
        }
    }
}
