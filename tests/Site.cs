using System;
using System.Collections.Specialized;
using System.Data.SqlClient;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using Xunit;

// one database and one site for all: the tests run one after another
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace renrato.Tests
{
	/// <summary>The site as ./start serves it, and its database through the SQL Server stand-in.</summary>
	static class Site
	{
		public static readonly string Root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../"));
		public static readonly string DBStr = AppSetting("DBStr");
		const string Url = "http://127.0.0.1:8088/alroto/";

		public static string AppSetting(string key)
		{
			var config = new XmlDocument();
			config.Load(Root + "src/Web.config");
			return ((XmlElement)config.SelectSingleNode("//add[@key='" + key + "']")).GetAttribute("value");
		}

		public static string NewKey() => Guid.NewGuid().ToString("N").Substring(0, 10);

		public static string Get(string path)
		{
			using (var client = new WebClient { Encoding = Encoding.UTF8 }) return client.DownloadString(Url + path);
		}

		public static string Post(string path, string body)
		{
			using (var client = new WebClient { Encoding = Encoding.UTF8 }) return client.UploadString(Url + path, body);
		}

		/// <summary>The page's form posted back as its button sends it, with the note box's text.</summary>
		public static string Click(string path, string button, string note)
		{
			var form = new NameValueCollection { { button, "x" }, { "txtContext", note } };
			foreach (Match hidden in Regex.Matches(Get(path), "name=\"(__\\w+)\" id=\"\\w+\" value=\"([^\"]*)\""))
				form[hidden.Groups[1].Value] = hidden.Groups[2].Value;
			using (var client = new WebClient()) return Encoding.UTF8.GetString(client.UploadValues(Url + path, form));
		}

		/// <summary>Runs sql with values as the parameters @p0, @p1 ...</summary>
		public static object Sql(string sql, params string[] values)
		{
			using (var cn = new SqlConnection(DBStr))
			{
				var command = new SqlCommand(sql, cn);
				for (int i = 0; i < values.Length; i++) command.Parameters.AddWithValue("@p" + i, values[i]);
				cn.Open();
				return command.ExecuteScalar();
			}
		}
	}
}
