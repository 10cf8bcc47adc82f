/*
 * Reduces the pager HTML built by PageList and Special to one short line, so each case reads as
 * its expected row of page links, and checks both pages give the same result.
 */
using System;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;
using HW_CPainting;
using Xunit;

public class PagerTests
{
    // the pager as a line: <prev, [current], other pages, …, next>
    static string Pages(string html)
    {
        html = Regex.Replace(html, @"<a href='#' class='g-prev'  onclick='changeURLArg\((\d+)\)'>.*?</a>", "<$1 ");
        html = Regex.Replace(html, @"<a href='#' class='g-next'  onclick='changeURLArg\((\d+)\)'>.*?</a>", " $1>");
        // The \1 requires each link's text to equal the page number passed to changeURLArg; a link
        // whose label differs is left unreplaced and fails the comparison.
        html = Regex.Replace(html, @"<li><a class='pageon' href='#' onclick='changeURLArg\((\d+)\)'>\1</a></li>", "[$1] ");
        html = Regex.Replace(html, @"<li><a href='#' onclick='changeURLArg\((\d+)\)'>\1</a></li>", "$1 ");
        return Regex.Replace(html.Replace("<li>…</li>", "… ").Replace("<ul>", "").Replace("</ul>", ""), " +", " ").Trim();
    }

    /// <summary>
    /// No rows give no pager and one page only the current marker; otherwise page 1 and the last
    /// page stay, with a window around the current page and ellipses for gaps. At the edges the
    /// links clamp: page 1 of 5 gets a prev link to 1, page 10 of 10 a next link to 10.
    /// </summary>
    [Theory]
    [InlineData(0, 1, "")]
    [InlineData(1, 1, "[1]")]
    [InlineData(5, 1, "<1 [1] 2 3 4 5 2>")]
    [InlineData(10, 2, "<1 1 [2] 3 4 … 10 3>")]
    [InlineData(10, 5, "<4 1 … [5] 6 … 10 6>")]
    [InlineData(10, 8, "<7 1 … 7 [8] 9 10 9>")]
    [InlineData(10, 10, "<9 1 … 7 8 9 [10] 10>")]
    public void PageTemplate_ShowsPagesAroundTheCurrentOne(int num, int page, string expected)
    {
        // not constructed: under Mono a Page built outside a request turns the process's configuration into the web's
        Assert.Equal(expected, Pages(((PageList)FormatterServices.GetUninitializedObject(typeof(PageList))).page_Template(num, page)));
        Assert.Equal(expected, Pages(((Special)FormatterServices.GetUninitializedObject(typeof(Special))).page_Template(num, page)));
    }
}
