/*
 * Checks LoginSingle.Get against a one-shot local HttpListener that answers with a fixed JSON body
 * and hands back the eb_userid and eb_pwd headers it received, so both the returned body and the
 * sent headers are compared.
 */
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using HW_CPainting.login;
using Xunit;

public class LoginSingleGetTests
{
    [Fact]
    public void Get_SendsTheSsoHeadersAndReturnsTheBody()
    {
        string url = "http://127.0.0.1:" + SiteFixture.FreePort() + "/user/";
        HttpListener listener = new HttpListener();
        listener.Prefixes.Add(url);
        listener.Start();
        // GetContext blocks until Get's request arrives, so the server side must already run on
        // its own task before Get is called.
        Task<string> served = Task.Run(() =>
        {
            HttpListenerContext context = listener.GetContext();
            string headers = context.Request.Headers["eb_userid"] + " " + context.Request.Headers["eb_pwd"];
            byte[] body = Encoding.UTF8.GetBytes("{\"name\":\"张三\"}");
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
            return headers;
        });

        Assert.Equal("{\"name\":\"张三\"}", LoginSingle.Get(url + "?id=7"));
        Assert.Equal("sso YOUR_SSO_PASSWORD", served.Result);
        listener.Stop();
    }
}
