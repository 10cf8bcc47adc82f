namespace HW_CPainting.login
{
    public partial class LoginSingle
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
    }
}
