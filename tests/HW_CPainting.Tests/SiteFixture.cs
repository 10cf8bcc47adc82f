/*
 * Builds one running copy of the HW_CPainting site for the "site" collection: it finds the
 * repository by walking up to start.sh, copies src/HW_CPainting into a temporary folder, points
 * its Web.config at the tests' database, adds helper pages, writes DES-encrypted images, starts
 * the site through start.sh on free ports, waits until it answers, then inserts the rows the tests
 * read. Tests reach it through Client and Get, and Dispose stops the host and deletes the copy.
 */
using System;
using System.Configuration;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Xunit;

// A copy of the site started with start.sh on free ports, its database (the stand-in on the port
// of the tests' App.config) holding the rows below, its paintings' images encrypted as DecryptFile reads them.
public class SiteFixture : IDisposable
{
    /// <summary>
    /// Plain bytes of the two images; tests compare the files the site decrypts into /cache against
    /// them.
    /// </summary>
    public static readonly byte[] Big = Encoding.ASCII.GetBytes("large painting image");
    public static readonly byte[] Small = Encoding.ASCII.GetBytes("thumbnail");
    /// <summary>
    /// Each fixture gets its own GUID-named folder, which Dispose deletes with everything the site
    /// wrote into it.
    /// </summary>
    public readonly string Site = Path.Combine(Path.GetTempPath(), "hw_site_" + Guid.NewGuid().ToString("N"));
    public readonly string Url;
    readonly Process host;

    public SiteFixture()
    {
        string repo = AppDomain.CurrentDomain.BaseDirectory;
        while (!File.Exists(Path.Combine(repo, "start.sh")))
        {
            // TrimEnd drops a trailing slash so each GetDirectoryName step removes a whole
            // directory name rather than only the slash.
            repo = Path.GetDirectoryName(repo.TrimEnd('/'));
        }
        string root = Path.Combine(repo, "src/HW_CPainting");
        foreach (string file in Directory.GetFiles(root, "*", SearchOption.AllDirectories))
        {
            // Substring keeps the leading separator of the relative path, so appending it to Site
            // gives the matching path in the copy.
            string copy = Site + file.Substring(root.Length);
            Directory.CreateDirectory(Path.GetDirectoryName(copy));
            File.Copy(file, copy);
        }
        // DataSource has the form "host,port"; it replaces the hard-coded address in the copied
        // Web.config, and its part after the comma becomes DB_PORT below, so it must contain a
        // comma.
        string dataSource = new SqlConnectionStringBuilder(ConfigurationManager.ConnectionStrings["ConnectionString"].ConnectionString).DataSource;
        File.WriteAllText(Path.Combine(Site, "Web.config"), File.ReadAllText(Path.Combine(root, "Web.config")).Replace("127.0.0.1,14330", dataSource));
        // Reg.aspx sets Application["isReg"] from v; the startup poll calls it with Y, which also
        // marks the site registered, and a test sets N to check the RegSoft redirect.
        File.WriteAllText(Path.Combine(Site, "Reg.aspx"), "<%@ Page Language=\"C#\" %><% Application[\"isReg\"] = Request[\"v\"]; %>");
        // Exposes LoginSingle.Login through a plain GET so tests can call it with a chosen userid
        // and username.
        File.WriteAllText(Path.Combine(Site, "SsoLogin.aspx"), "<%@ Page Language=\"C#\" Inherits=\"HW_CPainting.login.LoginSingle\" %><% Login(Request[\"userid\"], Request[\"username\"]); %>");
        // Calls MessageBox.Show, or ShowAndRedirect when a "to" target is given, for
        // MessageBoxTests.
        File.WriteAllText(Path.Combine(Site, "Message.aspx"), "<%@ Page Language=\"C#\" %><script runat=\"server\">void Page_Load(object s, EventArgs e) { if (Request[\"to\"] == null) JALLATIX.App_Code.MessageBox.Show(this, Request[\"m\"]); else JALLATIX.App_Code.MessageBox.ShowAndRedirect(this, Request[\"m\"], Request[\"to\"]); }</script><form runat=\"server\"></form>");
        Directory.CreateDirectory(Path.Combine(Site, "upload"));
        // Every GH_ImgsData row inserted below points at these two files, so all paintings share
        // one big and one small image.
        File.WriteAllBytes(Path.Combine(Site, "upload/b.jpg"), Encrypt(Big));
        File.WriteAllBytes(Path.Combine(Site, "upload/s.jpg"), Encrypt(Small));

        int http = FreePort();
        Url = "http://127.0.0.1:" + http;
        ProcessStartInfo start = new ProcessStartInfo("bash", Path.Combine(repo, "start.sh")) { UseShellExecute = false };
        start.EnvironmentVariables["NO_BUILD"] = "1";
        start.EnvironmentVariables["SITE_DIR"] = Site;
        start.EnvironmentVariables["HTTP_PORT"] = http.ToString();
        start.EnvironmentVariables["FCGI_PORT"] = FreePort().ToString();
        start.EnvironmentVariables["DB_PORT"] = dataSource.Split(',')[1];
        host = Process.Start(start);
        // Get turns a refused connection into 503, so the loop keeps polling once a second until
        // the site answers 200, failing after 120 tries.
        for (int i = 0; Get("/Reg.aspx?v=Y").StatusCode != HttpStatusCode.OK; i++)
        {
            Assert.True(i < 120, "the site did not start");
            Thread.Sleep(1000);
        }

        // Two second-level categories under one first-level one: 11 receives P01–P11 and 12 only
        // P12.
        Exec("INSERT INTO GH_ImgsCategory(LevelOneNum,LevelTwoNum,CategoryLevelOne,CategoryLevelTwo) VALUES('1','11','山水','青绿山水'),('1','12','山水','水墨山水')");
        Exec("INSERT INTO HW_AllCreatorInfo(CreatorInfoID,Creator,CreatorInfo) VALUES('A1','王希孟','北宋画家'),('A2','未知',''),('A3','一位名字有十二个字的元代画家','元代画家')");
        for (int i = 1; i <= 12; i++)
        {
            string id = "P" + i.ToString("00");
            // P01–P10 are 宋 by A1 in category 11, P11 is 宋 by A2 in 11, P12 is 元 by A3 in 12 with
            // angle brackets in its title to exercise HTML encoding. OrderNum is i % 12, so P11
            // gets the highest (11) and P12 gets 0; CreateDate rises with i and P12 is the newest.
            Exec("INSERT INTO GH_ImgsBaseInfo(RenteriaID,Title,Subject,Abstract,Dynasty,CreatorInfoID,LevelOneNum,LevelTwoNum,OrderNum,CreateDate) VALUES('" + id + "','"
                + (i < 12 ? "千里江山图" + i : "鹊华秋色<图>") + "','山水','<b>摘要" + id + "</b>','" + (i < 11 ? "宋','A1','1','11'," : i < 12 ? "宋','A2','1','11'," : "元','A3','1','12',")
                + (i % 12) + ",'2024-" + (i < 12 ? "01-" + i.ToString("00") : "02-01") + " 10:00:00')");
            Exec("INSERT INTO GH_ImgsData(BaseInfoID,FilePath,FilePath_S,Direction) VALUES('" + id + "','/upload/b.jpg','/upload/s.jpg','H')");
        }
        // The range spans all of 127.x.x.x, so the loopback test client passes the site's IP check
        // unless a test narrows it.
        Exec("INSERT INTO GH_IPRange(StartIP,EndIP) VALUES('" + EncodeIP("127.0.0.0") + "','" + EncodeIP("127.255.255.255") + "')");
        Exec("INSERT INTO GH_User(usercode,UserPWD) VALUES('u1','pw1')");
    }

    public static void Exec(string sql)
    {
        using (SqlConnection conn = new SqlConnection(ConfigurationManager.ConnectionStrings["ConnectionString"].ConnectionString))
        {
            conn.Open();
            new SqlCommand(sql, conn).ExecuteNonQuery();
        }
    }

    // an IP range bound as GH_IPRange stores it: the number's digits, each 14 below its character
    public static string EncodeIP(string ip)
    {
        // The site's CheckIP reads these columns back through GetIPNumber and compares them with
        // an IpToLong value, so the encoding must start from IpToLong too.
        return new string(SqlProvider.IpToLong(IPAddress.Parse(ip)).ToString().Select(c => (char)(c - 14)).ToArray());
    }

    static byte[] Encrypt(byte[] plain)
    {
        // Mirrors DecryptFile: the first 8 UTF-8 bytes of the key serve as both DES key and IV,
        // and the provider's default CBC and PKCS7 match the decryptor; TransformFinalBlock
        // encrypts the whole array with padding.
        byte[] key = Encoding.UTF8.GetBytes("YOUR_IMAGE_KEY").Take(8).ToArray();
        return new DESCryptoServiceProvider().CreateEncryptor(key, key).TransformFinalBlock(plain, 0, plain.Length);
    }

    public static int FreePort()
    {
        // Port 0 lets the OS pick a free loopback port; the listener is stopped at once so the
        // site or a test listener can bind it.
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    public HttpClient Client()
    {
        // Redirects are not followed so tests can read the 302 and its Location; each client has
        // its own cookie container, so a session lasts across calls on one client but not across
        // clients.
        return new HttpClient(new HttpClientHandler { AllowAutoRedirect = false, CookieContainer = new CookieContainer() }) { BaseAddress = new Uri(Url) };
    }

    public HttpResponseMessage Get(string path)
    {
        try
        {
            // Blocking on .Result wraps connection failures in AggregateException, which becomes a
            // 503 response so callers such as the startup poll see a status instead of an
            // exception.
            return Client().GetAsync(path).Result;
        }
        catch (AggregateException)
        {
            return new HttpResponseMessage(HttpStatusCode.ServiceUnavailable);
        }
    }

    public void Dispose()
    {
        // Kills the process started through start.sh by its id, waits up to 20 seconds for it to
        // exit, then removes the site copy with its cache.
        Process.Start("kill", host.Id.ToString()).WaitForExit();
        host.WaitForExit(20000);
        Directory.Delete(Site, true);
    }
}

/// <summary>
/// xUnit creates one SiteFixture for all classes marked [Collection("site")] and does not run them
/// in parallel, which the tests that change shared rows and flags depend on.
/// </summary>
[CollectionDefinition("site")]
public class SiteCollection : ICollectionFixture<SiteFixture>
{
}
