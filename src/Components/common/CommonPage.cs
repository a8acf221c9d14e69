/*
 * Page base that gathers language labels from alroto/language/<module>.xml into one table, which
 * every load adds to and GetString reads by name.
 */
using System;
using System.Collections;
using System.Xml;

namespace renrato.Components.common
{
	/// <summary>
	/// 页面基类: 读取语言标签 (alroto/language/模块.xml).
	/// </summary>
	public class CommonPage : System.Web.UI.Page
	{
		private Hashtable tags = new Hashtable();

		/// <summary>
		/// 读取通用语言标签
		/// </summary>
		public void LoadCommTags()
		{
			LoadTags("common");
		}

		protected void LoadTags(string module)
		{
			XmlDocument dom = new XmlDocument();
			dom.Load(Request.PhysicalApplicationPath + "alroto/language/" + module + ".xml");
			// Loading a name again overwrites its earlier text, so module labels loaded after the
			// common ones win; GetString gives null for a name never loaded.
			foreach (XmlElement tag in dom.SelectNodes("/tags/tag"))
				tags[tag.GetAttribute("name")] = tag.InnerText;
		}

		/// <summary>
		/// 已读取的标签的文字
		/// </summary>
		public string GetString(string name)
		{
			return (string)tags[name];
		}
	}
}
