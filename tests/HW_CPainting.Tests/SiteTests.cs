/*
 * Drives the running site copy over HTTP and checks its HTML against the fixture's rows: home
 * page, filtered and paged lists, details, special page, IP-based login redirect, SSO login and
 * the unregistered redirect. Between cuts a page into sections by marker text, Ids lists the
 * paintings linked there, and AssertImages checks that /cache files equal the fixture's plain
 * bytes. Tests that change the IP range or the registration flag restore it in finally, so the
 * tests sharing the fixture see the default state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using Xunit;

[Collection("site")]
public class SiteTests
{
    readonly SiteFixture site;

    public SiteTests(SiteFixture site)
    {
        this.site = site;
    }

    string Page(string path)
    {
        // Any status but 200, such as a redirect to login, fails the test here.
        HttpResponseMessage response = site.Get(path);
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        return response.Content.ReadAsStringAsync().Result;
    }

    // the paintings linked from a part of a page, in order
    static string Ids(string html)
    {
        // Distinct keeps first occurrences, so a painting linked twice counts once and page order
        // is kept.
        return string.Join(" ", Regex.Matches(html, @"/Details\.aspx\?id=(\w+)").Cast<Match>().Select(m => m.Groups[1].Value).Distinct());
    }

    static string Between(string html, string from, string to)
    {
        int start = html.IndexOf(from);
        // Cuts from the first from up to the next to after it; if either marker is missing,
        // IndexOf gives -1 and Substring throws.
        return html.Substring(start, html.IndexOf(to, start) - start);
    }

    // each image that a part of a page shows from /cache is there, decrypted
    void AssertImages(string html, string suffix, byte[] image)
    {
        // Matches cached file names ending in the suffix (S for thumbnails, B for the big image);
        // each named file must exist in the copy's cache folder holding exactly the plain bytes.
        MatchCollection images = Regex.Matches(html, @"src='/cache/(\w+" + suffix + @"\.jpg)'");
        Assert.NotEmpty(images);
        foreach (Match m in images)
        {
            Assert.Equal(image, File.ReadAllBytes(Path.Combine(site.Site, "cache", m.Groups[1].Value)));
        }
    }

    [Fact]
    public void Home_ShowsCategoriesAuthorsDynastiesAndPaintings()
    {
        string html = Page("/Index.aspx");
        Assert.Contains("<li><a href='/PageList.aspx?cid=11' title='青绿山水'>青绿山水</a></li>", html);
        Assert.Contains("<li><a href='/PageList.aspx?aid=A1' title='王希孟'>王希孟</a></li>", html);
        // The link text cuts a name longer than ten characters to ten plus "..", while the title
        // keeps the full name.
        Assert.Contains("<li><a href='/PageList.aspx?aid=A3' title='一位名字有十二个字的元代画家'>一位名字有十二个字的..</a></li>", html);
        Assert.DoesNotContain("aid=A2", html);
        Assert.Contains("<li><a href='/PageList.aspx?did=宋' title='宋'>宋</a></li>", html);
        Assert.Contains("did=元", html);
        // The recommended block runs by OrderNum descending (P11 has 11, P10 has 10, and so on),
        // so P12 with 0 is absent; the latest block runs by CreateDate, so P12, the newest, leads.
        Assert.Equal("P11 P10 P09 P08", Ids(Between(html, "g-recommend", "g-latest")));
        Assert.Equal("P12 P11 P10 P09", Ids(Between(html, "g-latest", "</body>")));
        // Abstract and title are HTML-encoded, so the stored tags show as text.
        Assert.Contains("<div class='g-c'>&lt;b&gt;摘要P11&lt;/b&gt;</div>", Between(html, "g-recommend", "g-latest"));
        Assert.Contains("<h6 title='鹊华秋色&lt;图&gt;'>鹊华秋色&lt;图&gt;</h6>", Between(html, "g-latest", "</body>"));
        AssertImages(html, "S", SiteFixture.Small);
    }

    [Fact]
    public void List_FiltersOrdersAndPages()
    {
        string html = Page("/PageList.aspx?cid=12");
        Assert.Equal("P12", Ids(Between(html, "g-list", "g-page")));
        Assert.Contains("<h6 title='鹊华秋色&lt;图&gt;'>鹊华秋色&lt;图&gt;</h6></a><div class='g-c'>&lt;b&gt;摘要P12&lt;/b&gt;</div>", html);
        Assert.Contains("<li id=\"li_c\" class=\"active\">", html);
        AssertImages(html, "S", SiteFixture.Small);
        Assert.Equal("P11", Ids(Between(Page("/PageList.aspx?aid=A2"), "g-list", "g-page")));
        Assert.Equal("P12", Ids(Between(Page("/PageList.aspx?did=元"), "g-list", "g-page")));
        html = Page("/PageList.aspx?search=秋色");
        Assert.Equal("P12", Ids(Between(html, "g-list", "g-page")));
        Assert.Contains("<li id=\"li_s\" class=\"active g-last\">", html);

        // With ten rows a page ordered by OrderNum descending, page 1 holds P11–P02 and page 2
        // holds P01 and P12; order=d brings P12, the newest, onto the first page.
        Assert.DoesNotContain("P12", Ids(Between(Page("/PageList.aspx"), "g-list", "g-page")));
        html = Page("/PageList.aspx?order=d");
        Assert.Contains("P12", Ids(Between(html, "g-list", "g-page")));
        Assert.Contains("<li id=\"li_d\" class=\"active\">", html);

        html = Page("/PageList.aspx?page=2");
        Assert.Equal("P01 P12", Ids(Between(html, "g-list", "g-page")));
        Assert.Contains("<li><a class='pageon' href='#' onclick='changeURLArg(2)'>2</a></li>", html);
    }

    [Fact]
    public void Details_ShowsThePaintingAndOtherWorksOfItsAuthor()
    {
        string html = Page("/Details.aspx?id=P01");
        Assert.Contains("<span id=\"lb_title\">千里江山图1</span>", html);
        Assert.Contains("<span id=\"lb_CategoryLevelTwo\">青绿山水</span>", html);
        Assert.Contains("<span id=\"lb_Creator\">王希孟</span>", html);
        Assert.Contains("<span id=\"lb_Dynasty\">宋</span>", html);
        Assert.Contains("<span id=\"lb_Abstract\">&lt;b&gt;摘要P01&lt;/b&gt;</span>", html);
        Assert.Contains("<span id=\"lb_CreatorInfo\">北宋画家</span>", html);
        Match image = Regex.Match(html, "<img src=\"/cache/(\\w+B\\.jpg)\" id=\"img_m\"");
        // The big image, served from /cache with a B suffix, must equal the fixture's Big bytes.
        Assert.Equal(SiteFixture.Big, File.ReadAllBytes(Path.Combine(site.Site, "cache", image.Groups[1].Value)));
        // The related section lists two other works by A1; P01 itself and P11, whose author is A2,
        // must not appear.
        string others = Ids(Between(html, "g-correlation", "</body>"));
        Assert.Equal(2, others.Split(' ').Length);
        Assert.DoesNotContain("P01", others);
        Assert.DoesNotContain("P11", others);
        Assert.Matches("<div class='g-c'>&lt;b&gt;摘要P\\d+&lt;/b&gt;</div>", Between(html, "g-correlation", "</body>"));
        AssertImages(html, "S", SiteFixture.Small);
    }

    [Fact]
    public void Special_ShowsCategoriesWithTheirWorks()
    {
        string html = Page("/Special.aspx");
        // Category 11 counts its eleven works, category 12 its one, each shown with the newest
        // CreateDate among its works.
        Assert.Matches("<a href='/PageList.aspx\\?cid=11'>.*青绿山水.*共有11幅作品 </div><div class='g-r'>2024-01-11</div>", html);
        Assert.Matches("<a href='/PageList.aspx\\?cid=12'>.*水墨山水.*共有1幅作品 </div><div class='g-r'>2024-02-01</div>", html);
        Assert.Contains("<li><a class='pageon' href='#' onclick='changeURLArg(1)'>1</a></li>", html);
    }

    // while a test runs, the allowed range begins just past 127.0.0.1, the address its visitors come from
    static void FromOutside(Action test)
    {
        SiteFixture.Exec("UPDATE GH_IPRange SET StartIP = '" + SiteFixture.EncodeIP("127.0.0.2") + "'");
        try
        {
            test();
        }
        finally
        {
            SiteFixture.Exec("UPDATE GH_IPRange SET StartIP = '" + SiteFixture.EncodeIP("127.0.0.0") + "'");
        }
    }

    static string Location(HttpResponseMessage response)
    {
        // Gives "status location", e.g. "302 /login/LoginSingle.aspx", or "200 " when there is no
        // Location header.
        return (int)response.StatusCode + " " + response.Headers.Location;
    }

    static HttpResponseMessage Login(HttpClient client, string usercode, string password)
    {
        return client.PostAsync("/login/LoginSingle.aspx", new FormUrlEncodedContent(new Dictionary<string, string> { { "usercode", usercode }, { "password", password } })).Result;
    }

    [Fact]
    public void Login_LetsAVisitorFromOutsideTheAllowedRangesIn()
    {
        FromOutside(() =>
        {
            HttpClient client = site.Client();
            Assert.Equal("302 /login/LoginSingle.aspx", Location(client.GetAsync("/Index.aspx").Result));
            Assert.Contains("<form", client.GetStringAsync("/login/LoginSingle.aspx").Result);
            // A wrong password or an unknown user gets 200 with no session, so Index still
            // redirects; the right password answers 302 to Index, and the same client's cookie
            // then lets Index through.
            Assert.Equal("200 ", Location(Login(client, "u1", "pw2")));
            Assert.Equal("200 ", Location(Login(client, "nobody", "")));
            Assert.Equal("302 /login/LoginSingle.aspx", Location(client.GetAsync("/Index.aspx").Result));
            Assert.Equal("302 /Index.aspx", Location(Login(client, "u1", "pw1")));
            Assert.Equal(HttpStatusCode.OK, client.GetAsync("/Index.aspx").Result.StatusCode);
        });
    }

    [Fact]
    public void Home_TakesTheAddressThatReachedItForTheAllowedRanges()
    {
        FromOutside(() =>
        {
            // Neither an X-Forwarded-For inside the range nor a Via header without one gets the
            // client in: the site judges the address of the connection itself.
            foreach (string forwarded in new[] { "127.0.0.9", null })
            {
                HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, "/Index.aspx");
                request.Headers.Add("Via", "1.1 proxy");
                if (forwarded != null)
                {
                    request.Headers.Add("X-Forwarded-For", forwarded);
                }
                Assert.Equal("302 /login/LoginSingle.aspx", Location(site.Client().SendAsync(request).Result));
            }
            // A postback with an empty __VIEWSTATE is redirected too, so the check also applies to
            // posts.
            HttpResponseMessage postback = site.Client().PostAsync("/Index.aspx", new FormUrlEncodedContent(new Dictionary<string, string> { { "__VIEWSTATE", "" } })).Result;
            Assert.Equal("302 /login/LoginSingle.aspx", Location(postback));
        });
    }

    [Fact]
    public void LoginSingleLogin_AddsTheUserOnceAndSetsTheSession()
    {
        FromOutside(() =>
        {
            HttpClient client = site.Client();
            // Two SSO logins with the same userid each redirect to Index.
            for (int i = 0; i < 2; i++)
            {
                Assert.Equal("/Index.aspx", client.GetAsync("/SsoLogin.aspx?userid=sso1&username=张三").Result.Headers.Location.OriginalString);
            }
            SqlProvider sp = new SqlProvider();
            // After both logins only one row has PTitles sso1, and its UserName is the name passed
            // in.
            Assert.Equal("1", sp.GetValueCount("UserName", "Web_User", "PTitles", "sso1"));
            Assert.Equal("张三", sp.GetFieldValueByField("UserName", "Web_User", "usercode", "sso1"));
            sp.Close();
            Assert.Equal(HttpStatusCode.OK, client.GetAsync("/Index.aspx").Result.StatusCode);
        });
    }

    [Fact]
    public void UnregisteredSite_SendsEveryPageToRegSoft()
    {
        // With isReg set to N each page redirects to /RegSoft.aspx; finally sets Y again so later
        // tests see a registered site.
        Assert.Equal(HttpStatusCode.OK, site.Get("/Reg.aspx?v=N").StatusCode);
        try
        {
            foreach (string page in new[] { "/Index.aspx", "/PageList.aspx", "/Details.aspx?id=P01", "/Special.aspx" })
            {
                Assert.Equal("/RegSoft.aspx", site.Get(page).Headers.Location.OriginalString);
            }
        }
        finally
        {
            site.Get("/Reg.aspx?v=Y");
        }
    }
}
