/*
 * Copies the DBStr and FONTTYPE appSettings of Web.config into the state of every new session.
 */
using System;
using System.Configuration;

namespace renrato
{
	/// <summary>
	/// 会话开始时取得数据库连接串与字体类型 (Web.config).
	/// </summary>
	public class Global : System.Web.HttpApplication
	{
		protected void Session_Start(Object sender, EventArgs e)
		{
			Session["DBStr"] = ConfigurationManager.AppSettings["DBStr"];
			Session["FONTTYPE"] = ConfigurationManager.AppSettings["FONTTYPE"];
		}
	}
}
