/*
 * Pins the exact script text MessageBox builds, both as returned strings and as written into a
 * page served through the fixture's Message.aspx, including how quotes, apostrophes and newlines
 * are escaped.
 */
using System.Web.UI.WebControls;
using JALLATIX.App_Code;
using Xunit;

[Collection("site")]
public class MessageBoxTests
{
    readonly SiteFixture site;

    public MessageBoxTests(SiteFixture site)
    {
        this.site = site;
    }

    [Fact]
    public void Scripts_AlertConfirmAndRedirect()
    {
        // The message sits inside a double-quoted JavaScript string, so each double quote in it
        // comes out as \".
        Assert.Equal("<script type='text/javascript'>window.alert(\"已\\\"保存\\\"\");</script>", MessageBox.Alert("已\"保存\""));
        Assert.Equal("<script type='text/javascript'>window.alert(\"已保存\");location.href='/Index.aspx';</script>", MessageBox.AlertAndRedirect("已保存", "/Index.aspx"));
        Assert.Equal("<script type='text/javascript'>window.alert(\"出错\");history.back();</script>", MessageBox.AlertAndBack("出错"));
        Assert.Equal("<script type='text/javascript'>window.confirm(\"删除？\")?location.href='/a.aspx':location.href='/b.aspx';</script>", MessageBox.AlertConfirmAndRedirect("删除？", "/a.aspx", "/b.aspx"));
        Button button = new Button();
        MessageBox.ShowConfirm(button, "确定'删除吗");
        Assert.Equal("javascript:return confirm('确定\\u0027删除吗');", button.Attributes["onclick"]);
    }

    [Fact]
    public void Show_PutsTheAlertOnThePage()
    {
        Assert.Contains("<script type='text/javascript'>window.alert('它\\u0027s\\n你好');</script>", site.Get("/Message.aspx?m=它's%0A你好").Content.ReadAsStringAsync().Result);
        Assert.Contains("<script type='text/javascript'>window.alert('你好');location.href='/Index.aspx';</script>", site.Get("/Message.aspx?m=你好&to=/Index.aspx").Content.ReadAsStringAsync().Result);
    }
}
