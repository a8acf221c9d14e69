/*
 * Reads the records whose field0, and optionally field1, equals the given values from a table or
 * view the caller names. It returns them as rowset XML with one z:row per record and one attribute
 * per non-null column. The connection string must be set through setDBStr first, since it starts
 * empty.
 */
using System;
using System.Data.SqlClient;
using System.Text.RegularExpressions;
using System.Xml;

namespace renrato.Components.common
{
	/// <summary>
	/// 非流程数据读取.
	/// </summary>
	public class NonflowBase
	{
		private string DBStr = "";

		public string setDBStr
		{
			set { DBStr = value; }
		}

		/// <summary>
		/// 数据源中 field0 (及 field1) 等于给定值的记录, 生成无名 XML (rowset)
		/// </summary>
		public string GetNoNameXML(string DataSource, string field0, string field0value, string field1, string field1value)
		{
			bool withField1 = field1 != null && field1 != "";
			// Names can't be passed as parameters, so they are spliced into the SQL only when they
			// consist of word characters and dots. For example, 'x;drop' fails, and the error text
			// is returned in place of XML.
			if (!IsSqlName(DataSource) || !IsSqlName(field0) || (withField1 && !IsSqlName(field1)))
				return "Invalid table or field name";
			string strSql = "select * from " + DataSource + " where " + field0 + "=@field0value";
			if (withField1) strSql += " and " + field1 + "=@field1value";

			XmlDocument dom = new XmlDocument();
			dom.LoadXml("<xml xmlns:rs=\"urn:schemas-microsoft-com:rowset\" xmlns:z=\"#RowsetSchema\"><rs:data/></xml>");
			using (SqlConnection cn = new SqlConnection(DBStr))
			{
				SqlCommand command = new SqlCommand(strSql, cn);
				command.Parameters.AddWithValue("@field0value", field0value ?? "");
				if (withField1) command.Parameters.AddWithValue("@field1value", field1value ?? "");
				cn.Open();
				SqlDataReader dr = command.ExecuteReader();
				while (dr.Read())
				{
					XmlElement row = dom.CreateElement("z", "row", "#RowsetSchema");
					for (int i = 0; i < dr.FieldCount; i++)
						if (!dr.IsDBNull(i)) row.SetAttribute(dr.GetName(i), Convert.ToString(dr[i]));
					dom.DocumentElement.FirstChild.AppendChild(row);
				}
			}
			return dom.OuterXml;
		}

		private static bool IsSqlName(string name)
		{
			return name != null && Regex.IsMatch(name, @"^[\w\.]+$");
		}
	}
}
