/*
 * Returns XML built by NonflowBase.GetNoNameXML from the DataSource value and up to two
 * field/value pairs from the query string, using the session value DBStr.
 */
using System;
using System.Web; 
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using renrato.Components.common;


namespace  renrato.alroto.common
{
	/// <summary>
	/// 生成无名XML文件.
	/// </summary>
	public class GetNoNameXML : System.Web.UI.Page
	{
		private void Page_Load(object sender, System.EventArgs e)
		{
			string DataSource=Request.QueryString["DataSource"];
			string field0=Request.QueryString["field0"];
			string field0value=Request.QueryString["field0value"];
			string field1=Request.QueryString["field1"];
			string field1value=Request.QueryString["field1value"];

			//输出内容
			Response.ContentType = "text/xml";
			// The XML declaration is written before the generated text, so the response begins
			// with it.
			Response.Write("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
			NonflowBase ob =new NonflowBase();
			ob.setDBStr = (String)Session["DBStr"];
			Response.Write(ob.GetNoNameXML(DataSource,field0,field0value,field1,field1value));
		}
		#region Web 窗体设计器生成的代码
		/// <summary>
		/// 设计器支持所需的方法 - 不要使用代码编辑器
		/// 修改此方法的内容。
		/// </summary>
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: 该调用是 ASP.NET Web 窗体设计器所必需的。
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		private void InitializeComponent()
		{    
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion
	}
}
