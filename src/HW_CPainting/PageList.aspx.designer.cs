namespace HW_CPainting
{
    public partial class PageList
    {
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl li_c;

        protected global::System.Web.UI.HtmlControls.HtmlGenericControl li_a;

        protected global::System.Web.UI.HtmlControls.HtmlGenericControl li_d;

        protected global::System.Web.UI.HtmlControls.HtmlGenericControl li_s;
    }
}
