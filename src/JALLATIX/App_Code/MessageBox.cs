/*
 * Builds browser-side alert, confirm and redirect scripts for Web Forms pages. The Show methods
 * register a script on the page so it runs when the page loads. The Alert methods only return
 * script text for the caller to write out. ShowConfirm attaches a confirm prompt to a control's
 * click. Each message passes through HttpUtility.JavaScriptStringEncode before it is placed inside
 * a JavaScript string literal.
 */
using System.Text;
using System.Web;
using System.Web.UI;
namespace JALLATIX.App_Code
{
    /// <summary>
    /// MessageBox 的摘要说明
    /// </summary>
    public class MessageBox
    {
        #region Show(2个)
        /// <summary>
        /// 使用Demo：MessageBox.Show(this,"请输入验证码");
        /// </summary>
        /// <param name="ClientPage">页面对象，this</param>
        /// <param name="StringMessage">提示信息</param>
        public static void Show(Page ClientPage, string StringMessage)
        {
            // The script is registered under the page's type with the key "message". A second
            // registration with the same type and key in one request is ignored, so only the first
            // Show or ShowAndRedirect call on a page takes effect. JavaScriptStringEncode escapes
            // quotes and line breaks so the message cannot end the string literal early.
            ClientPage.ClientScript.RegisterStartupScript(ClientPage.GetType(), "message", "<script type='text/javascript'>window.alert('" + HttpUtility.JavaScriptStringEncode(StringMessage) + "');</script>");
        }

        /// <summary>
        /// 使用Demo：MessageBox.ShowAndRedirect(this,"查询成功","manage/EquipList.aspx");
        /// </summary>
        /// <param name="ClientPage">页面对象，this</param>
        /// <param name="StringMessage">提示信息</param>
        /// <param name="RedirectUrl">跳转页面</param>
        public static void ShowAndRedirect(Page ClientPage, string StringMessage, string RedirectUrl)
        {
            // The alert comes before the location change, so the browser navigates only after the
            // user dismisses the alert.
            StringBuilder Builder = new StringBuilder();
            Builder.Append("<script type='text/javascript'>");
            Builder.AppendFormat("window.alert('{0}');", HttpUtility.JavaScriptStringEncode(StringMessage));
            Builder.AppendFormat("location.href='{0}';", RedirectUrl);
            Builder.Append("</script>");
            // Uses the same "message" key as Show, so whichever of the two is called first on a
            // page is the one that runs.
            ClientPage.ClientScript.RegisterStartupScript(ClientPage.GetType(), "message", Builder.ToString());
        }
        #endregion

        #region 返回对话框脚本(5个)
        /// <summary>
        /// 返回警告对话框脚本
        /// </summary>
        /// <param name="stringMessage">提示信息</param>
        /// <returns></returns>
        public static string Alert(string stringMessage)
        {
            // Returns the script text without registering it, so the caller must write it into the
            // response. The message sits in double quotes here, and JavaScriptStringEncode escapes
            // those as well.
            return "<script type='text/javascript'>window.alert(\"" + HttpUtility.JavaScriptStringEncode(stringMessage) + "\");</script>";
        }
        /// <summary>
        /// 警告对话框后跳到指定页面的脚本
        /// </summary>
        /// <param name="StringMessage">提示信息</param>
        /// <param name="RedirectUrl">跳转页面</param>
        /// <returns></returns>
        public static string AlertAndRedirect(string StringMessage, string RedirectUrl)
        {
            // Shows the alert, then navigates to RedirectUrl once the alert is closed.
            return "<script type='text/javascript'>window.alert(\"" + HttpUtility.JavaScriptStringEncode(StringMessage) + "\");location.href='" + RedirectUrl + "';</script>";
        }
        /// <summary>
        /// 警告对话框后返回上一页面的脚本
        /// </summary>
        /// <param name="StringMessage">提示信息</param>
        /// <returns></returns>
        public static string AlertAndBack(string StringMessage)
        {
            // After the alert, history.back() returns to the previous entry in the browser
            // history.
            return "<script type='text/javascript'>window.alert(\"" + HttpUtility.JavaScriptStringEncode(StringMessage) + "\");history.back();</script>";
        }
        /// <summary>
        /// 返回询问对话框脚本[用法：ShowConfirm(this.btOK,"该对象后已经被使用，您确定要将它禁用吗！")]
        /// </summary>
        /// <param name="Control">控件</param>
        /// <param name="StringMessage">提示信息</param>
        public static void ShowConfirm(System.Web.UI.WebControls.WebControl Control, string StringMessage)
        {
            // Returning the confirm result from onclick means Cancel yields false and stops the
            // click's default action, such as a button's postback. OK lets the click proceed.
            Control.Attributes.Add("onclick", "javascript:return confirm('" + HttpUtility.JavaScriptStringEncode(StringMessage) + "');");
        }
        /// <summary>
        /// 返回询问对话框脚本
        /// </summary>
        /// <param name="StringMessage">提示信息</param>
        /// <param name="RightToRedirectUrl">正确跳转页面</param>
        /// <param name="WrongToRedirectUrl">错误跳转页面</param>
        /// <returns></returns>
        public static string AlertConfirmAndRedirect(string StringMessage, string RightToRedirectUrl, string WrongToRedirectUrl)
        {
            // The conditional expression sends the browser to RightToRedirectUrl when the user
            // clicks OK and to WrongToRedirectUrl on Cancel.
            return "<script type='text/javascript'>window.confirm(\"" + HttpUtility.JavaScriptStringEncode(StringMessage) + "\")?location.href='" + RightToRedirectUrl + "':location.href='" + WrongToRedirectUrl + "';</script>";
        }
        #endregion
    }
}
