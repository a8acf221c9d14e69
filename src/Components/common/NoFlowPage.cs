using System;

namespace renrato.Components.common
{
	/// <summary>
	/// 非流程页面基类.
	/// </summary>
	public class NoFlowPage : CommonPage
	{
		protected string funcno = "";

		public void Page_Load()
		{
			Page_Load("");
		}

		/// <summary>
		/// 记下页面的功能编号
		/// </summary>
		public void Page_Load(string funcno)
		{
			this.funcno = funcno;
		}

		/// <summary>
		/// 读取通用标签及模块的语言标签
		/// </summary>
		public void LoadLanguageTags(string module)
		{
			LoadCommTags();
			LoadTags(module);
		}
	}
}
