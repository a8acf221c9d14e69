/*
 * Reads table, key field, extra SQL, customer and source-document values from the query string on
 * every request, including postbacks. It sets the ltFromWhich literal to a text that GetString
 * looks up for the source type. LoadCommTags runs only on the first load.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Data.SqlClient;
using renrato.Components.common;
using com.midarex.elvavan.DataAccessLayer;


namespace renrato.alroto.common
{
    /// <summary>
    /// pickjzcreditdetail 的摘要说明。
    /// </summary>
    public class pickjzcreditdetail : CommonPage
    {
        /// <summary>
        /// These stay null when their query parameter is absent; only fromwhich gets a "" default.
        /// </summary>
        protected string Tablename = "";
        protected string keyField = "";
        protected string othersql = "";
        protected string custno = "";
        protected string fromwhich = "";

        protected  System.Web.UI.WebControls.Literal ltFromWhich;//类型
        void Page_Load(Object sender, EventArgs e)
        {
            Tablename = Request.QueryString["tablename"];
            keyField = Request.QueryString["keyfield"];
            othersql = Request.QueryString["othersql"];
            custno = Request.QueryString["custno"];
            // The default lets the ToLower calls below run when the parameter is missing.
            fromwhich =Request.QueryString["fromwhich"] ?? ""; 

            if (!IsPostBack)
            {
                LoadCommTags();
            }

            // The comparison is trimmed and case-insensitive; values other than odorder, otnote
            // and otsend leave the literal's text unchanged.
            if (fromwhich.ToLower().Trim() == "odorder")
                ltFromWhich.Text = this.GetString("nocrecodordersum");
            if (fromwhich.ToLower().Trim() == "otnote")
                ltFromWhich.Text = this.GetString("nocrecotnotesum");
            if (fromwhich.ToLower().Trim() == "otsend")
                ltFromWhich.Text = this.GetString("nocrecotsendsum");

        }
        #region Web 窗体设计器生成的代码
        protected override void OnInit(EventArgs e)
        {
            //
            // CODEGEN: 该调用是 ASP.NET Web 窗体设计器所必需的。
            //
            InitializeComponent();
            base.OnInit(e);
        }

        /// <summary>
        /// 设计器支持所需的方法 - 不要使用代码编辑器
        /// 修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            this.Load += new System.EventHandler(this.Page_Load);
        }
        #endregion
    }
}
