using System;
using System.Xml;

namespace com.midarex.elvavan.DataAccessLayer
{
	/// <summary>
	/// XML 转换.
	/// </summary>
	public class ConvertXml
	{
		/// <summary>
		/// rowset XML 的命名空间: rs 与 z
		/// </summary>
		public static XmlNamespaceManager getNamespaceManager_rsz(NameTable nt)
		{
			XmlNamespaceManager nsmgr = new XmlNamespaceManager(nt);
			nsmgr.AddNamespace("rs", "urn:schemas-microsoft-com:rowset");
			nsmgr.AddNamespace("z", "#RowsetSchema");
			return nsmgr;
		}
	}
}
