/*
 * Drives the running site over HTTP. Pages are fetched with Site.Get, and postbacks go through
 * Site.Click, which resends the page's __ fields with a chosen button and note text. Assertions
 * look for titles, labels and script fragments in the returned HTML, and for the rows the pages
 * wrote, read back through Site.Sql.
 */
using System;
using System.IO;
using Xunit;

namespace renrato.Tests
{
	/// <summary>The pages as the host serves them (jobs 1, 2, 5, 6, 7, 8).</summary>
	public class PageTests
	{
		/// <summary>
		/// The key value comes last, so each test appends its own odno followed by dotype and any
		/// further parameters.
		/// </summary>
		const string FinishNote = "common/aodfinishedit.aspx?histname=aodorderhist&fldname=odno&funcno=1&fldvalue=";

		[Fact]
		public void FinishNoteShowsTheTitleOfItsDotypeAndCancelCloses()
		{
			string page = Site.Get(FinishNote + "OD1&dotype=fo");
			Assert.Contains("<title>结案说明</title>", page);
			Assert.Contains("value=\"确定\"", page);
			Assert.Contains("<title>取消结案说明</title>", Site.Get(FinishNote + "OD1&dotype=fc"));
			Assert.Contains("window.close(); </Script>", Site.Click(FinishNote + "OD1&dotype=fc", "CancelButton", ""));
		}

		[Fact]
		public void FinishNoteOkWritesTheNoteWithAndWithoutSortno()
		{
			// A fresh key keeps these history rows apart from rows left by earlier runs, because
			// the database is kept between tests.
			string odno = Site.NewKey();
			Assert.Contains("myArray.result='OK'", Site.Click(FinishNote + odno + "&dotype=fo", "OKButton", "已结案"));
			Assert.Contains("myArray.result='OK'", Site.Click(FinishNote + odno + "&dotype=fc&sortno=2", "OKButton", "重开"));
			Assert.Equal("已结案", Site.Sql("select remark from aodorderhist where odno=@p0 and dotype=@p1", odno, "fo"));
			// With sortno=2 the stored remark gets the prefix [NO.2]; without sortno it is stored
			// exactly as typed.
			Assert.Equal("[NO.2]重开", Site.Sql("select remark from aodorderhist where odno=@p0 and dotype=@p1", odno, "fc"));
		}

		[Fact]
		public void FinishNoteRefusesABadTableName()
		{
			// The histname ends in ';drop', so the answer must carry the name-check error in
			// myArray.result instead of OK.
			string answer = Site.Click("common/aodfinishedit.aspx?histname=aodorderhist;drop&fldname=odno&fldvalue=X&dotype=fo&funcno=1", "OKButton", "x");
			Assert.Contains("myArray.result='Invalid table or field name'", answer);
		}

		[Fact]
		public void OdNoteOpensWithTheOdTags()
		{
			string page = Site.Get("OD/aodfinishedit.aspx");
			Assert.Contains("<title>订单结案说明</title>", page);
			Assert.Contains(">确定</button>", page);
		}

		[Fact]
		public void CreditDetailPickerShowsTheLabelOfItsDocumentAndListsTheCustomersRows()
		{
			const string picker = "common/pickjzcreditdetail.aspx?tablename=aodjzcreditdetail&keyfield=billno&othersql=&custno=C1&fromwhich=";
			string page = Site.Get(picker + "odorder");
			Assert.Contains("未审核订单金额", page);
			Assert.Contains("pickList('GetNoNameXML.aspx?DataSource=aodjzcreditdetail&field0=custno&field0value=C1')", page);
			Assert.Contains("未审核出货通知金额", Site.Get(picker + "otnote"));
			Assert.Contains("未审核出货金额", Site.Get(picker + "otsend"));
			// opened with no document type: the list still shows, with no label
			Assert.Contains("pickList(", Site.Get(picker.Substring(0, picker.IndexOf("&fromwhich"))));
		}

		[Fact]
		public void LeavePickerListsThePersonsRows()
		{
			string page = Site.Get("common/pickqinjia.aspx?pers_no=P01&othersql=&funcno=5");
			Assert.Contains("pickList('GetNoNameXML.aspx?DataSource=ahrqinjia&field0=pers_no&field0value=P01')", page);
			Assert.Contains(">取消</button>", page);
		}

		[Fact]
		public void FlowBarOpens()
		{
			Assert.Contains("id=\"flowbar\"", Site.Get("includefile/flowbar1.aspx"));
		}

		[Fact]
		public void SavingAnEditedGridRewritesThePagesTemplates()
		{
			// The name is 't' plus a fresh key, so it can't collide with a real template. It
			// follows the <page>_<FONTTYPE>.xsl pattern that xslfile=<page>.aspx is expected to
			// map to.
			string page = "t" + Site.NewKey();
			string xsl = Site.Root + "src/alroto/editxsl/xsl/";
			string copy = xsl + page + "_" + Site.AppSetting("FONTTYPE") + ".xsl";
			File.Copy(xsl + "aodorder_GB.xsl", copy);
			try
			{
				string edited = File.ReadAllText(copy).Replace("<td name=\"qty\">", "<td name=\"qtyx\">");
				// Posts the whole edited stylesheet; the page must answer ok: and rewrite the copy
				// in place, which the next lines check.
				Assert.Equal("ok:", Site.Post("SY/asyresetstyles.aspx?styleno=1&xslfile=" + page + ".aspx", edited));
				string saved = File.ReadAllText(copy);
				Assert.Contains("<td name=\"qtyx\">", saved);
				Assert.DoesNotContain("<td name=\"qty\">", saved);
			}
			finally
			{
				// Runs even when an assertion fails, so no test copy is left among the templates.
				File.Delete(copy);
			}
		}
	}
}
