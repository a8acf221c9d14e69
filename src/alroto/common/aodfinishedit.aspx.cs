/*
 * Records a finish or unfinish note from a popup window. Page_Load copies query string values and
 * the session user into fields on every request, postbacks included, so they are set before the OK
 * handler runs. OKButton_Click passes them with the typed note to Doflow, which inserts one row
 * into the history table named in the query string and returns "OK" or an error text. The result
 * goes back to the opener through window.returnValue as the window closes; Cancel only closes it.
 */
namespace renrato.alroto.common{
	using System;
	using System.Data;
	using System.Web;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
    using System.Data.SqlClient;
    using System.Text.RegularExpressions;
    using System.Resources;
    using com.midarex.elvavan.DataAccessLayer;
    using renrato.Components.common;

	public class aodfinishedit : renrato.Components.common.CommonPage
	{
        protected string titlestr="";
        protected System.Web.UI.WebControls.Button OKButton;
        protected System.Web.UI.WebControls.Button CancelButton;
        protected System.Web.UI.WebControls.TextBox txtContext;
    

		private void Page_Load(object sender, System.EventArgs e)
		{
          histname=Request.QueryString["histname"];
            fldname=Request.QueryString["fldname"];
            fldvalue=Request.QueryString["fldvalue"];
            dotype=Request.QueryString["dotype"];
            funcno=Request.QueryString["funcno"];
            sortno=Request.QueryString["sortno"];
            userno=(string)Session["USERNO"];  
            LoadCommTags();
            OKButton.Text=GetString("cok");
            CancelButton.Text=GetString("ccancel");
            // Only "fo" and "fc" set a title; any other dotype leaves titlestr empty.
            switch (dotype)
            {
                case "fo":
                     titlestr=GetString("dofinishnote");
                     break;
                case "fc":
                     titlestr=GetString("unfinishnote");
                     break;
                default:
                     
                     break;
            }
        
		}
        string histname="";
        string fldname="";
        string fldvalue="";
        string dotype="";
        string funcno="";
        string userno="";
        string sortno="";
		#region Web Form 设计器生成的代码
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: 该调用是 ASP.NET Web 窗体设计器所必需的。
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		/// 设计器支持所需的方法 - 不要使用代码编辑器修改
		/// 此方法的内容。
		/// </summary>
		private void InitializeComponent()
		{    
			this.OKButton.Click += new System.EventHandler(this.OKButton_Click);
            this.CancelButton.Click += new System.EventHandler(this.CancelButton_Click);
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion
		private void CancelButton_Click(object sender, System.EventArgs e)
		{
			Response.Write("<Script Language=JavaScript> window.close(); </Script>");
		}
        private void OKButton_Click(object sender, System.EventArgs e)
		{
            string strMsg="";
         
            strMsg=Doflow(histname,fldname,fldvalue,dotype,userno,funcno,txtContext.Text,sortno);
            // Single quotes are dropped and the text is HTML-encoded before it is placed inside
            // the single-quoted JavaScript string below.
            if(strMsg!=null)
            strMsg=Server.HtmlEncode(strMsg.Replace("'",""));
            string strScript = "<Script Language=JavaScript>window.close(); var myArray= new Array(); myArray.result='" + strMsg + "'; window.returnValue=myArray;</Script>";
            this.RegisterClientScriptBlock("script1",strScript);
		}

        public string Doflow(string HistName, string FldName, string FldValue, string doType,string Userno, string Funcno,string notes,string sortno)
        {
            string strSql = "";
            try
            {
                // Table and column names cannot be SQL parameters, so they are spliced into the
                // statement only after passing IsSqlName.
                if (!IsSqlName(HistName) || !IsSqlName(FldName))
                    return "Invalid table or field name";
                if (sortno == "" || sortno == null)
                {
                    strSql = "insert into " + HistName + "(" + FldName + ",userno,dotype,remark)values(@fldvalue,@userno,@dotype,@remark) ";
                }
                else {
                    // With sortno "3" and note "done", the stored remark is "[NO.3]done".
                    strSql = "insert into " + HistName + "(" + FldName + ",userno,dotype,remark)values(@fldvalue,@userno,@dotype,N'[NO.'+@sortno+N']'+@remark) ";
                }
                // Null values become empty strings; @sortno is supplied in both cases, though only
                // the numbered statement uses it.
                SqlParameter[] parms = new SqlParameter[] {
                    new SqlParameter("@fldvalue", FldValue ?? ""),
                    new SqlParameter("@userno", Userno ?? ""),
                    new SqlParameter("@dotype", doType ?? ""),
                    new SqlParameter("@remark", notes ?? ""),
                    new SqlParameter("@sortno", sortno ?? "")
                };

                // The connection string comes from the session key DBStr.
                SqlHelper.ExecuteNonQuery((string)Session["DBStr"], CommandType.Text, strSql, parms);
                return "OK";
            }
            catch (System.Exception er)
            {
                // Failures are returned as message text rather than thrown, so OKButton_Click
                // hands them to the opener as the result.
                return er.Message;
            }
        }

        private static bool IsSqlName(string name)
        {
            // Allows only letters, digits, underscores and dots, e.g. "dbo.hist"; null or empty
            // names fail because the pattern needs at least one character.
            return name != null && Regex.IsMatch(name, @"^[\w\.]+$");
        }
	}
}
