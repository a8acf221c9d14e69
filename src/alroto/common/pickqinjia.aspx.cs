/*
 * Picker page built on NoFlowPage. It keeps pers_no and othersql from the query string. On the
 * first load only, it calls the Page_Load overload with funcno, or the one without, and then
 * LoadCommTags.
 */
using System;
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
	/// pickqinjia 的摘要说明。
	/// </summary>
    public class pickqinjia : NoFlowPage
    {
        protected string pers_no = "";
        protected string othersql = "";
        void Page_Load(Object sender, EventArgs e)
        {
            // These are read on every request, including postbacks, and are null when absent.
            pers_no = Request.QueryString["pers_no"];
            othersql = Request.QueryString["othersql"];

            if (!IsPostBack)
            {
                string funcno = Request.QueryString["funcno"];
                // Both a null and an empty funcno select the parameterless overload.
                if (funcno != null && funcno != "")
                    Page_Load(funcno);
                else
                    Page_Load();
                
                LoadCommTags();
            }
        }

        #region Web 窗体设计器生成的代码
        override protected void OnInit(EventArgs e)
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
