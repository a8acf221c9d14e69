/*
 * Exercises the credit jobs end to end. The constructor gives each test a fresh customer key with
 * one product, two credit rows (one dated after the documents), an aotsendh/aotsendi document with
 * psum 150, and an agpgetchkoh/agpgetchkoi one for 50 on the same seqno. The tests then post
 * rowset XML to the credit-check page, or call Commonjzcreate directly inside transactions from
 * SqlHelper.GetTranCommand1, and read the results back through Site.Sql.
 */
using System;
using System.Data.SqlClient;
using System.Xml;
using com.midarex.elvavan.DataAccessLayer;
using renrato.Components.common;
using Xunit;

namespace renrato.Tests
{
	/// <summary>The credit jobs (3, 4, 9, 10) and rows as XML, each on a customer of its own.</summary>
	public class CreditTests
	{
		readonly string cust = Site.NewKey();
		string Part => cust + "P";
		string Type => cust + "T";
		string Send => cust + "S";

		public CreditTests()
		{
			// The seqno is a random non-negative int as text, so the aotsendi and agpgetchkoi rows
			// point at each other without clashing with rows left by other tests.
			string seqno = (Guid.NewGuid().GetHashCode() & 0x7fffffff).ToString();
			Site.Sql("insert into abaproddocu(partno,prodtype) values(@p0,@p1)", Part, Type);
			Site.Sql("insert into aodjzcreditFlow(custno,jzno,dodt,creditsum,usedcredit) values(@p0,@p1,@p2,@p3,@p4)", cust, Type, "2026-01-01", "1000", "200");
			// dated after the documents: not their credit
			Site.Sql("insert into aodjzcreditFlow(custno,jzno,dodt,creditsum,usedcredit) values(@p0,@p1,@p2,@p3,@p4)", cust, Type, "2027-06-01", "5000", "0");
			Site.Sql("insert into aotsendh(otsendno,custno,dook) values(@p0,@p1,0)", Send, cust);
			Site.Sql("insert into aotsendi(otsendno,seqno,partno,psum) values(@p0,@p1,@p2,150)", Send, seqno, Part);
			Site.Sql("insert into agpgetchkoh(getchkono,custno) values(@p0,@p1)", cust + "G", cust);
			Site.Sql("insert into agpgetchkoi(getchkono,oseqno,oreftype,ogetsum) values(@p0,@p1,'aotsend_sel',50)", cust + "G", seqno);
		}

		string Rows(string items) => "<xml xmlns:rs=\"urn:schemas-microsoft-com:rowset\" xmlns:z=\"#RowsetSchema\"><rs:data>"
			+ "<z:row custno=\"" + cust + "\" dodt=\"2026-12-01\">" + items + "</z:row></rs:data></xml>";

		string Check(string items) => Site.Post("common/pickjzcreditset.aspx", Rows(items));

		string Item(string prodtype, int psum) => "<z:row partno=\"" + Part + "\" prodtype=\"" + prodtype + "\" psum=\"" + psum + "\"/>";

		[Fact]
		public void CreditCheckAnswersOkOrTheProductTypeThatDoesNotFit()
		{
			// A total of 800 passes and 801 fails, which matches the 1000 less 200 used on the
			// 2026 row; if the 2027 row's 5000 counted, 801 would pass too.
			Assert.Equal("ok", Check(Item(Type, 500) + Item(Type, 300)));
			Assert.Equal("dis:" + Type, Check(Item(Type, 500) + Item(Type, 301)));
			Assert.Equal("noset", Check(Item("", 500)));
			Assert.Equal("no", Site.Post("common/pickjzcreditset.aspx", "<xml/>"));

			var rows = new XmlDocument();
			rows.LoadXml(Rows(Item(Type, 500)));
			// with a pool of one connection, the second check finds none free if the first kept its own
			string onePooled = Site.DBStr + "Max Pool Size=1;Connect Timeout=2;";
			Assert.Equal("ok", Commonjzcreate.CheckJzcredit(rows, onePooled));
			Assert.Equal("ok", Commonjzcreate.CheckJzcredit(rows, onePooled));
		}

		[Fact]
		public void RowsAsXmlMatchOneOrTwoFields()
		{
			XmlNamespaceManager nsmgr = ConvertXml.getNamespaceManager_rsz(new NameTable());
			var dom = new XmlDocument();
			dom.LoadXml(Site.Get("common/GetNoNameXML.aspx?DataSource=aodjzcreditFlow&field0=custno&field0value=" + cust));
			// The result holds both credit rows of this customer, because no date is given.
			Assert.Equal(2, dom.SelectNodes("/xml/rs:data/z:row", nsmgr).Count);
			dom.LoadXml(Site.Get("common/GetNoNameXML.aspx?DataSource=aodjzcreditFlow&field0=custno&field0value=" + cust + "&field1=dodt&field1value=2026-01-01"));
			Assert.Equal("1000", ((XmlElement)dom.SelectSingleNode("/xml/rs:data/z:row", nsmgr)).GetAttribute("creditsum"));
			// The answer ends with the same text GetNoNameXML returns for a name that fails its
			// check.
			Assert.EndsWith("Invalid table or field name", Site.Get("common/GetNoNameXML.aspx?DataSource=x;drop&field0=custno&field0value=1"));
		}

		double UsedCredit() => Convert.ToDouble(Site.Sql("select usedcredit from aodjzcreditFlow where custno=@p0 and dodt=@p1", cust, "2026-01-01"));

		/// <summary>
		/// Runs FlowEditjzcredit in a transaction of its own, then commits and closes the
		/// connection as GetTranCommand1 leaves to the caller. It expects an empty string back and
		/// returns the usedcredit of the 2026 row.
		/// </summary>
		double Approve(string reftype, byte doType, string dono)
		{
			SqlCommand command = SqlHelper.GetTranCommand1(Site.DBStr);
			Assert.Equal("", Commonjzcreate.FlowEditjzcredit(reftype, doType, dono, command));
			command.Transaction.Commit();
			command.Connection.Close();
			return UsedCredit();
		}

		[Fact]
		public void ApprovingMovesUsedCreditOnlyWhenTheFlagsAllow()
		{
			// Approving the document adds its 150 to the 200 already used, giving 350. Undoing
			// with doType 0 takes it back to 200, and approving the collection takes its 50 off,
			// giving 150.
			Assert.Equal(350, Approve("otsend", 1, Send));
			Assert.Equal(200, Approve("otsend", 0, Send));
			Assert.Equal(150, Approve("gpgetchko", 1, cust + "G"));
			// Either flag change alone must leave used credit at 150. The finally block restores
			// all three flags, so later tests on the shared database start from the same settings.
			foreach (string off in new[] { "odcreditcontrol=1", "ifjizhongcredit=0" })
			{
				Site.Sql("update asycomppara2 set " + off);
				try
				{
					Assert.Equal(150, Approve("otsend", 1, Send));
				}
				finally
				{
					Site.Sql("update asycomppara2 set odcreditcontrol=0,odcreditmanage=0,ifjizhongcredit=1");
				}
			}
		}

		void Save(byte editmodei)
		{
			SqlCommand command = SqlHelper.GetTranCommand1(Site.DBStr);
			Assert.Equal("", Commonjzcreate.SaveJzcredit(cust, Part, "150", editmodei, "otsend", Send, "2026-12-01", command));
			command.Transaction.Commit();
			command.Connection.Close();
		}

		/// <summary>
		/// Gives null when no detail row exists, because ExecuteScalar returns null for an empty
		/// result; the last assertion relies on this.
		/// </summary>
		object Detail(string column) => Site.Sql("select " + column + " from aodjzcreditdetail where billno=@p0 and billtype='otsend'", Send);

		[Fact]
		public void SavingRewritesTheCreditDetailAndDeletingRemovesIt()
		{
			// Saving with mode 1 and then mode 2 must leave one detail row, not two, and mode 3
			// removes it.
			Save(1);
			Save(2);
			Assert.Equal(1, Convert.ToInt32(Site.Sql("select count(*) from aodjzcreditdetail where billno=@p0", Send)));
			// Loans of 1000 and a balance of 800 match the 2026 row's creditsum and its creditsum
			// less usedcredit, and 150 is the document's psum.
			Assert.Equal(1000, Convert.ToDouble(Detail("loans")));
			Assert.Equal(800, Convert.ToDouble(Detail("creditbalance")));
			Assert.Equal(150, Convert.ToDouble(Detail("nodooksum")));
			Save(3);
			Assert.Null(Detail("custno"));
		}
	}
}
