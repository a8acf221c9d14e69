/*
 * Calls Vasyresetstyles.SaveStyleValue directly on a temporary copy of the aodorder_GB template
 * and checks what it writes back: which body columns remain, the COL widths, the input widths and
 * the header attributes.
 */
using System.IO;
using System.Linq;
using System.Xml;
using renrato.Components.SY;
using Xunit;

namespace renrato.Tests
{
	/// <summary>The rules that saving an edited grid rests on (Vasyresetstyles.SaveStyleValue), on a copy of the template.</summary>
	public class StyleTests
	{
		// the grid as edited: qty dropped, memo (with a button) added, a header attribute set
		const string Edited = "<xsl:stylesheet xmlns:xsl=\"http://www.w3.org/TR/WD-xsl\"><xsl:template match=\"/\">"
			+ "<table id=\"tbhead\"><tr><td width=\"120\" title=\"料号\">料号</td><td width=\"70\">金额</td><td width=\"60\">备注</td></tr></table>"
			+ "<table id=\"tbsub\"><COL width=\"120\"/><COL width=\"70\"/><COL width=\"60\"/><xsl:for-each select=\"xml/rs:data/z:row\"><tr>"
			+ "<td name=\"partno\"><input style=\"width:10;\"/></td><td name=\"psum\"><input style=\"width:10;\"/></td>"
			+ "<td name=\"memo\"><input style=\"width:10;\"/><input type=\"button\"/></td></tr></xsl:for-each></table></xsl:template></xsl:stylesheet>";

		[Fact]
		public void ColumnsDroppedAndAddedAndWidthsTakenFromTheCols()
		{
			// A temporary folder laid out as alroto/editxsl/xsl stands in for the site root, so
			// the real template is never touched.
			string root = Path.Combine(Path.GetTempPath(), Site.NewKey()) + "/";
			Directory.CreateDirectory(root + "alroto/editxsl/xsl");
			File.Copy(Site.Root + "src/alroto/editxsl/xsl/aodorder_GB.xsl", root + "alroto/editxsl/xsl/aodorder_GB.xsl");
			var edited = new XmlDocument();
			edited.LoadXml(Edited);

			Assert.Equal("ok:", Vasyresetstyles.SaveStyleValue(null, root, "editxsl", edited, "aodorder.aspx", "GB"));

			var saved = new XmlDocument();
			saved.Load(root + "alroto/editxsl/xsl/aodorder_GB.xsl");
			var nsmgr = new XmlNamespaceManager(saved.NameTable);
			nsmgr.AddNamespace("xsl", "http://www.w3.org/TR/WD-xsl");
			string Values(string xpath) => string.Join(",", saved.SelectNodes(xpath, nsmgr).Cast<XmlNode>().Select(n => n.Value));
			Assert.Equal("partno,psum,memo", Values("//xsl:for-each/tr/td/@name"));
			// The saved widths differ from the 120, 70 and 60 of the edited header. The memo
			// input, which has a button beside it, is expected at 38 while its column stays at 60.
			Assert.Equal("100,90,60", Values("//COL/@width"));
			Assert.Equal("width:99;,width:88;,width:38;", Values("//xsl:for-each/tr/td/input[1]/@style"));
			Assert.Equal("料号", Values("//table[@id='tbhead']/tr/td/@title"));
			// The header keeps exactly three cells, matching the three body columns left after qty
			// was dropped and memo added.
			Assert.Equal(3, saved.SelectNodes("//table[@id='tbhead']/tr/td").Count);
			Directory.Delete(root, true);
		}
	}
}
