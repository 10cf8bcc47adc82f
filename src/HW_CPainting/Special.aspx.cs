/*
 * Lists image categories eight per page and builds a numbered pager for them. Page_Load applies
 * the same registration redirect and reads the page request value. SpecialList then appends
 * category items to s_builder, and page_Show appends pager markup to page_builder. Both methods
 * treat a missing page as 1. page_Show counts all categories, turns that into a page total and
 * passes it with the current page to page_Template, which writes links that call changeURLArg with
 * the target page number.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Text;

namespace HW_CPainting
{
    public class Special : System.Web.UI.Page
    {
        //分页列表
        public StringBuilder s_builder = new StringBuilder();
        /// <summary>
        /// Holds the pager HTML produced by page_Show.
        /// </summary>
        public StringBuilder page_builder = new StringBuilder();
        protected void Page_Load(object sender, EventArgs e)
        {
            if (!this.IsPostBack)
            {
                if (Application["isReg"] == null || Application["isReg"].ToString() == "N")
                {
                    Response.Redirect("/RegSoft.aspx", true);
                    return;
                }
            }
            string page = "";
            if (Request["page"] != null)
            {
                page = Request["page"];
            }
            SpecialList(page);

            page_builder.Append(page_Show(page));
        }
        //分类
        public void SpecialList(string page)
        {
            SqlProvider sqlCon = new SqlProvider();
            // An empty page means the first; a non-numeric value makes int.Parse throw
            // FormatException.
            if (page == "")
            {
                page = "1";
            }
            // ROW_NUMBER numbers rows from 1 and BETWEEN is inclusive, so page 3 selects rows 17
            // through 24.
            int start = (int.Parse(page) - 1) * 8 + 1;
            int end = int.Parse(page) * 8;
            // The select list's num is the count of works in the category, not the row number
            // t.num used in the WHERE clause; CreateDate is the newest work's date in that
            // category, and rows are numbered in SakeyiID order.
            sqlCon.sqlString = "SELECT t.SakeyiID,t.CategoryLevelOne,t.CategoryLevelTwo,t.LevelOneNum,t.LevelTwoNum,(SELECT COUNT(*) FROM GH_ImgsBaseInfo WHERE GH_ImgsBaseInfo.LevelOneNum = t.LevelOneNum AND GH_ImgsBaseInfo.LevelTwoNum = t.LevelTwoNum) num,(SELECT TOP 1 CreateDate FROM GH_ImgsBaseInfo WHERE GH_ImgsBaseInfo.LevelOneNum = t.LevelOneNum AND GH_ImgsBaseInfo.LevelTwoNum = t.LevelTwoNum ORDER BY CreateDate DESC) CreateDate FROM (SELECT *,ROW_NUMBER() OVER(ORDER BY SakeyiID) AS num FROM GH_ImgsCategory) t WHERE t.num BETWEEN " + start + " AND " + end;
            System.Data.SqlClient.SqlDataReader sqlReader = sqlCon.ExecuteSimpleSql();
            while (sqlReader.Read())
            {
                DateTime dt;
                // A category with no works yields a NULL CreateDate, which ToString turns into an
                // empty string, so TryParse fails and the date cell stays empty.
                bool dtTrue = DateTime.TryParse(sqlReader["CreateDate"].ToString(), out dt);
                s_builder.Append("<li>");
                // Each item links to PageList.aspx with the second-level category number as cid
                // and shows a fixed placeholder image.
                s_builder.Append("<a href='/PageList.aspx?cid=" + sqlReader["LevelTwoNum"] + "'>");
                s_builder.Append("<div class='g-imgb'>");
                s_builder.Append("<div class='g-img'><img src='img/img5-1.png'/></div>");
                s_builder.Append("</div>");
                s_builder.Append("<div class='g-t'>" + sqlReader["CategoryLevelTwo"] + "</div>");
                s_builder.Append("<div class='g-txt'></div>");
                s_builder.Append("<div class='g-b'>");
                s_builder.Append("<div class='g-l'>共有" + sqlReader["num"] + "幅作品 </div>");
                s_builder.Append("<div class='g-r'>" + (dtTrue == true ? dt.ToString("yyyy-MM-dd") : "") + "</div>");
                s_builder.Append("</div>");
                s_builder.Append("</a>");
                s_builder.Append("</li>");
            }
            sqlCon.Close();
            sqlReader.Dispose();
            sqlReader.Close();
        }
        //分页显示
        public string page_Show(string page)
        {
            SqlProvider sql = new SqlProvider();
            if (page == "")
            {
                page = "1";
            }
            string sqlString = "SELECT COUNT(*) FROM GH_ImgsCategory";
            int num = sql.GetCount(sqlString);
            sql.Close();
            // Ceiling division by the page size of 8: 16 categories give 2 pages, 17 give 3, and 0
            // gives 0.
            if (num % 8 == 0)
            {
                num = num / 8;
            }
            else
            {
                num = num / 8 + 1;
            }
            return page_Template(num, int.Parse(page));
        }
        /// <summary>
        /// Builds pager HTML for num total pages with page as the current one; num of 0 returns an
        /// empty string. Page 1 is listed whenever num is above 0, the last page whenever num is
        /// above 1, and the current page gets the class pageon.
        /// </summary>
        public string page_Template(int num, int page)
        {
            string pageText = "";
            if (num > 0)
            {
                // The previous arrow appears only when there is more than one page, and it targets
                // page-1 but never goes below 1.
                if (num != 1)
                {
                    pageText += @"<a href='#' class='g-prev'  onclick='changeURLArg(" + (page - 1 < 1 ? 1 : page - 1) + @")'><i class='iconfont icon-right1'></i></a>";
                }

                pageText += @"<ul>";

                if (page == 1)
                {
                    pageText += @"<li><a class='pageon' href='#' onclick='changeURLArg(1)'>1</a></li>";
                }
                else
                {
                    pageText += @"<li><a href='#' onclick='changeURLArg(1)'>1</a></li>";
                }

                // With fewer than 7 pages, every page from 2 to num-1 is listed, so num=5 gives 1
                // 2 3 4 5.
                if (num < 7)
                {
                    for (int i = 2; i < num; i++)
                    {
                        if (page == i)
                        {
                            pageText += @"<li><a class='pageon' href='#' onclick='changeURLArg(" + i + @")'>" + i + @"</a></li>";
                        }
                        else
                        {
                            pageText += @"<li><a href='#' onclick='changeURLArg(" + i + @")'>" + i + @"</a></li>";
                        }
                    }
                }
                else
                {
                    // With 7 or more pages and current page 1 to 3, pages 2 to 4 are shown and
                    // then an ellipsis, so num=10 and page=2 gives 1 2 3 4 … 10.
                    if (page < 4)
                    {
                        for (int i = 2; i < 5; i++)
                        {
                            if (page == i)
                            {
                                pageText += @"<li><a class='pageon' href='#' onclick='changeURLArg(" + i + @")'>" + i + @"</a></li>";
                            }
                            else
                            {
                                pageText += @"<li><a href='#' onclick='changeURLArg(" + i + @")'>" + i + @"</a></li>";
                            }
                        }
                        pageText += @"<li>…</li>";
                    }
                    else if (page > num - 4)
                    {
                        // Near the end (page above num-4), an ellipsis comes first, then the three
                        // pages before the last, so num=10 and page=8 gives 1 … 7 8 9 10.
                        pageText += @"<li>…</li>";
                        for (int i = num - 3; i < num; i++)
                        {
                            if (page == i)
                            {
                                pageText += @"<li><a class='pageon' href='#' onclick='changeURLArg(" + i + @")'>" + i + @"</a></li>";
                            }
                            else
                            {
                                pageText += @"<li><a href='#' onclick='changeURLArg(" + i + @")'>" + i + @"</a></li>";
                            }
                        }
                    }
                    else
                    {
                        // In the middle, the current page and the next one sit between two
                        // ellipses, so num=10 and page=5 gives 1 … 5 6 … 10.
                        pageText += @"<li>…</li>";
                        for (int i = page; i < page + 2; i++)
                        {
                            if (page == i)
                            {
                                pageText += @"<li><a class='pageon' href='#' onclick='changeURLArg(" + i + @")'>" + i + @"</a></li>";
                            }
                            else
                            {
                                pageText += @"<li><a href='#' onclick='changeURLArg(" + i + @")'>" + i + @"</a></li>";
                            }
                        }
                        pageText += @"<li>…</li>";
                    }
                }

                // The last-page link and the next arrow appear only when there is more than one
                // page; the arrow targets page+1, capped at num.
                if (num != 1)
                {
                    if (page == num)
                    {
                        pageText += @"<li><a class='pageon' href='#' onclick='changeURLArg(" + num + @")'>" + num + @"</a></li>";
                    }
                    else
                    {
                        pageText += @"<li><a href='#' onclick='changeURLArg(" + num + @")'>" + num + @"</a></li>";
                    }

                    pageText += @"</ul>";

                    pageText += @"<a href='#' class='g-next'  onclick='changeURLArg(" + (page + 1 > num ? num : page + 1) + @")'><i class='iconfont icon-right'></i></a>";
                }
            }

            return pageText;
        }
    }
}
