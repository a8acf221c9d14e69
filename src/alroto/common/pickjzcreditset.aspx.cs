/*
 * Receives a document as XML in the request body and runs Commonjzcreate.CheckJzcredit against the
 * session's DBStr. It writes back the short status text: ok, noset, dis: plus a product type, or
 * no.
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
using System.Xml;
using System.Web.Hosting;

namespace renrato.alroto.common
{
    /// <summary>
    /// pickjzcreditset 的摘要说明。
    /// </summary>
    public class pickjzcreditset : System.Web.UI.Page
    {
        void Page_Load(Object sender, EventArgs e)
        {     
            //输前端数据
            Response.ContentType = "text/xml";
            XmlDocument Dom = new XmlDocument();
            // A body that is not well-formed XML throws here, outside CheckJzcredit's error
            // handling.
            Dom.Load(Request.InputStream);

            Response.Write(Commonjzcreate.CheckJzcredit(Dom, (String)Session["DBStr"]));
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
