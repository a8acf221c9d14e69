/*
 * Keeps per-customer, per-product-type credit records in step with business documents, and checks
 * a document's amounts against the remaining credit. FlowEditjzcredit moves the used credit when a
 * document's approval state changes. SaveJzcredit rewrites the detail row that records a
 * document's credit figures. CheckJzcredit compares a posted document's totals with the latest
 * available balance. The first two run on the caller's SqlCommand and remove their own parameters
 * in finally; they return "" on success or "err" plus the inner exception. CheckJzcredit opens its
 * own command, rolls it back and answers with a short status word.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Xml;
using com.midarex.elvavan.DataAccessLayer;
namespace renrato.Components.common
{
	/// <summary>
	/// 处理其它通用函数.
	/// </summary>
	public class Commonjzcreate
	{
		public Commonjzcreate()
		{
		}
       
        /// <summary>
        /// 单据审核或反审后，同步客户账期额度数据
        /// </summary>                
        public static string FlowEditjzcredit(string reftype,byte doType,string dono,SqlCommand command)
        {           
            // The three flags come from the first row of asycomppara2; if there is no row they
            // stay false and nothing changes. Used credit moves only when odcreditcontrol and
            // odcreditmanage are both off and ifjizhongcredit is on.
            SqlDataReader erpReader = null;
            bool ifoduse=false;
            bool ifodmanage=false;
            bool ifjzcredit=false;
            SqlParameter donoParam=null;

     
            try{
                command.CommandText="select odcreditcontrol,odcreditmanage,ifjizhongcredit from asycomppara2";
                command.CommandType=CommandType.Text;
                erpReader =command.ExecuteReader();
                if(erpReader.Read()) 
                {
                   ifoduse=Convert.ToBoolean(erpReader[0]);
                   ifodmanage=Convert.ToBoolean(erpReader[1]);
                   ifjzcredit=Convert.ToBoolean(erpReader[2]);
                }
                // The reader is closed before the updates because the same command and connection
                // run them. A connection cannot execute another command while a reader on it is
                // open unless multiple active result sets are enabled.
                if(!erpReader.IsClosed) erpReader.Close();
                if(!ifoduse && !ifodmanage)
                {
                    if(ifjzcredit)
                    {
                            // The prefixed name lets this parameter sit beside ones the caller
                            // already added; finally removes it again.
                            donoParam=command.Parameters.AddWithValue("@jzcreditdono",dono ?? "");

                            // doType 1 applies one sign and any other value the opposite. A
                            // reftype not listed here changes nothing and still returns "".
                            switch(reftype) //审核的单据类型
                            {
                                case "otsend":
                                if(doType==1)
                                {
                                    // Sums line amounts per customer and product type, skipping
                                    // products whose prodtype is empty or null. Each sum is added
                                    // to every aodjzcreditFlow row with matching custno and jzno,
                                    // whatever its date. For example, lines of 100 and 50 with
                                    // prodtype A and 30 with no prodtype raise used credit for
                                    // jzno A by 150.
                                    command.CommandText="update aodjzcreditFlow set usedcredit=usedcredit+ot.psum from ( select a.custno,prodtype,psum=sum(b.psum) from aotsendh a inner join aotsendi b on a.otsendno=b.otsendno inner join abaproddocu c on b.partno=c.partno  where isnull(prodtype,'')<>'' and a.otsendno=@jzcreditdono group by a.custno,c.prodtype ) ot where aodjzcreditFlow.custno=ot.custno and ot.prodtype=aodjzcreditFlow.jzno";
                                    command.ExecuteNonQuery();

                                }
                                else
                                {
                                    command.CommandText="update aodjzcreditFlow set usedcredit=usedcredit-ot.psum from ( select a.custno,prodtype,psum=sum(b.psum) from aotsendh a inner join aotsendi b on a.otsendno=b.otsendno inner join abaproddocu c on b.partno=c.partno  where isnull(prodtype,'')<>'' and a.otsendno=@jzcreditdono group by a.custno,c.prodtype ) ot where aodjzcreditFlow.custno=ot.custno and ot.prodtype=aodjzcreditFlow.jzno";
                                    command.ExecuteNonQuery();

                                }
                                break;
                                case "otback":
                                if(doType==1)
                                {
                                    // For otback the signs are swapped relative to otsend: doType
                                    // 1 lowers used credit, and other values raise it.
                                    command.CommandText="update aodjzcreditFlow set usedcredit=usedcredit-ot.psum from ( select a.custno,prodtype,psum=sum(b.psum) from aotbackh a inner join aotbacki b on a.otbackno=b.otbackno inner join abaproddocu c on b.partno=c.partno  where isnull(prodtype,'')<>'' and a.otbackno=@jzcreditdono group by a.custno,c.prodtype ) ot where aodjzcreditFlow.custno=ot.custno and ot.prodtype=aodjzcreditFlow.jzno";
                                    command.ExecuteNonQuery();

                                }
                                else
                                {
                                    command.CommandText="update aodjzcreditFlow set usedcredit=usedcredit+ot.psum from ( select a.custno,prodtype,psum=sum(b.psum) from aotbackh a inner join aotbacki b on a.otbackno=b.otbackno inner join abaproddocu c on b.partno=c.partno  where isnull(prodtype,'')<>'' and a.otbackno=@jzcreditdono group by a.custno,c.prodtype ) ot where aodjzcreditFlow.custno=ot.custno and ot.prodtype=aodjzcreditFlow.jzno";
                                    command.ExecuteNonQuery();

                                }
                                break;
                                case "gpgetchko":
                                if(doType==1)
                                {
                                    // Two updates run in one batch. Received amounts on lines
                                    // referencing aotsend_sel rows are resolved to a prodtype
                                    // through aotsendi, and those referencing aotback_sel through
                                    // aotbacki. With doType 1, both lower used credit.
                                    command.CommandText="update aodjzcreditFlow set usedcredit=usedcredit-gp.psum from ( select a.custno,prodtype,psum=sum(b.ogetsum) from agpgetchkoh a inner join agpgetchkoi b on a.getchkono=b.getchkono inner join aotsendi d on b.oseqno=d.seqno inner join abaproddocu c on d.partno=c.partno  where isnull(prodtype,'')<>''and b.oreftype='aotsend_sel' and b.getchkono=@jzcreditdono group by a.custno,c.prodtype ) gp where aodjzcreditFlow.custno=gp.custno and gp.prodtype=aodjzcreditFlow.jzno;update aodjzcreditFlow set usedcredit=usedcredit-gp.psum from ( select a.custno,prodtype,psum=sum(b.ogetsum) from agpgetchkoh a inner join agpgetchkoi b on a.getchkono=b.getchkono inner join aotbacki d on b.oseqno=d.seqno inner join abaproddocu c on d.partno=c.partno  where isnull(prodtype,'')<>''and b.oreftype='aotback_sel' and b.getchkono=@jzcreditdono group by a.custno,c.prodtype ) gp where aodjzcreditFlow.custno=gp.custno and gp.prodtype=aodjzcreditFlow.jzno"; 
                                    command.ExecuteNonQuery();

                                }
                                else
                                {
                                    command.CommandText="update aodjzcreditFlow set usedcredit=usedcredit+gp.psum from ( select a.custno,prodtype,psum=sum(b.ogetsum) from agpgetchkoh a inner join agpgetchkoi b on a.getchkono=b.getchkono inner join aotsendi d on b.oseqno=d.seqno inner join abaproddocu c on d.partno=c.partno  where isnull(prodtype,'')<>''and b.oreftype='aotsend_sel' and b.getchkono=@jzcreditdono group by a.custno,c.prodtype ) gp where aodjzcreditFlow.custno=gp.custno and gp.prodtype=aodjzcreditFlow.jzno;update aodjzcreditFlow set usedcredit=usedcredit+gp.psum from ( select a.custno,prodtype,psum=sum(b.ogetsum) from agpgetchkoh a inner join agpgetchkoi b on a.getchkono=b.getchkono inner join aotbacki d on b.oseqno=d.seqno inner join abaproddocu c on d.partno=c.partno  where isnull(prodtype,'')<>''and b.oreftype='aotback_sel' and b.getchkono=@jzcreditdono group by a.custno,c.prodtype ) gp where aodjzcreditFlow.custno=gp.custno and gp.prodtype=aodjzcreditFlow.jzno"; 
                                    command.ExecuteNonQuery();

                                }
                                break;

                            }
                    }
                }
                return "";
            }
            catch(Exception ex)
            {
                   // When InnerException is null the result is just "err"; the outer exception's
                   // message is not included.
                   return "err"+ex.InnerException;
            }
            finally
            {
                   // Removing the parameter leaves the caller's command with only its own
                   // parameters for later statements.
                   if(donoParam!=null) command.Parameters.Remove(donoParam);
            }
          
        }
        /// <summary>
        /// 单据作废删除或新增保存后，同步客户账期额度数据
        /// </summary>
        public static string SaveJzcredit(string custno,string partno,string psum,byte editmodei,string reftype,
            string dono,string dodt,SqlCommand command)
        {
            // jzno becomes the product type of partno. A missing part or a null prodtype leaves it
            // "", and the later queries then match rows whose jzno is empty.
            string jzno="";
            double creditsum=0,loans=0,nodooksum=0;
            DateTime dd=new DateTime();
            SqlDataAdapter adapter=null; 
            SqlParameter custnoParam=null,partnoParam=null,jznoParam=null,reftypeParam=null,donoParam=null;

            try{
                custnoParam=command.Parameters.AddWithValue("@jzcreditcustno",custno ?? "");
                partnoParam=command.Parameters.AddWithValue("@jzcreditpartno",partno ?? "");
                reftypeParam=command.Parameters.AddWithValue("@jzcreditreftype",reftype ?? "");
                donoParam=command.Parameters.AddWithValue("@jzcreditdono",dono ?? "");
                command.CommandText="select prodtype from abaproddocu where partno=@jzcreditpartno";
                command.CommandType=CommandType.Text;
                Object lvprodtype=command.ExecuteScalar();
                if(lvprodtype!=null) jzno=Convert.ToString(lvprodtype);
                // dodt must parse as a date in the server's culture; if it does not, the method
                // returns "err" with nothing written.
                dd=Convert.ToDateTime(dodt);
                jznoParam=command.Parameters.AddWithValue("@jzcreditjzno",jzno);

              // Only odorder, otnote and otsend fill nodooksum: the total line amount on documents
              // of that type that still have dook 0, for the same customer and product type. Other
              // reftypes keep 0. The grouping yields at most one row, because the filter fixes
              // both grouping columns.
              switch(reftype) //审核的单据类型
              {
                  case "odorder":
                      command.CommandText=" select sum(b.psum) as nodookptot from aodorderh a inner join aodorderi b on a.odno=b.odno inner join abaproddocu c on b.partno=c.partno where a.dook=0 and a.custno=@jzcreditcustno and c.prodtype=@jzcreditjzno  group by a.custno,c.prodtype ";
                      command.CommandType=CommandType.Text;
                      // The adapter uses the shared command as its select command, so it runs with
                      // that command's connection, transaction and parameters.
                      adapter=new SqlDataAdapter(command);
                      DataSet odDom=new DataSet();
                      adapter.Fill(odDom);
                      if(odDom!=null&&odDom.Tables[0].Rows.Count>0)
                        nodooksum=Convert.ToDouble(odDom.Tables[0].Rows[0][0]);
                      odDom.Clear();
                      
                      break;
                  case "otnote":
                      command.CommandText=" select sum(b.psum) as nodookptot from aotnoteh a inner join aotnotei b on a.otnoteno=b.otnoteno inner join abaproddocu c on b.partno=c.partno where a.dook=0 and a.custno=@jzcreditcustno and c.prodtype=@jzcreditjzno  group by a.custno,c.prodtype ";
                      command.CommandType=CommandType.Text;
                      adapter=new SqlDataAdapter(command);
                      DataSet otnoteDom=new DataSet();
                      adapter.Fill(otnoteDom);
                      if(otnoteDom!=null&&otnoteDom.Tables[0].Rows.Count>0)
                        nodooksum=Convert.ToDouble(otnoteDom.Tables[0].Rows[0][0]);
                      otnoteDom.Clear();
                      break;
                  case "otsend":
                      command.CommandText=" select sum(b.psum) as nodookptot from aotsendh a inner join aotsendi b on a.otsendno=b.otsendno inner join abaproddocu c on b.partno=c.partno where a.dook=0 and a.custno=@jzcreditcustno and c.prodtype=@jzcreditjzno  group by a.custno,c.prodtype ";
                      command.CommandType=CommandType.Text;
                      adapter=new SqlDataAdapter(command);
                      DataSet otsendDom=new DataSet();
                      adapter.Fill(otsendDom);
                      if(otsendDom!=null&&otsendDom.Tables[0].Rows.Count>0)
                        nodooksum=Convert.ToDouble(otsendDom.Tables[0].Rows[0][0]);
                      otsendDom.Clear();
                      break;
              }
                // Takes the newest credit row dated on or before the document's day; datediff by
                // day ignores the time of day. The date is written into the SQL in the sortable
                // yyyy-MM-ddTHH:mm:ss form, so reading it does not depend on the server's
                // language. With no such row, creditsum and loans stay 0.
                command.CommandText="select top 1 creditsum,creditsum-usedcredit as loans from aodjzcreditFlow where custno=@jzcreditcustno and jzno=@jzcreditjzno and datediff(day,dodt,'"+dd.ToString("s")+"')>=0 order by dodt desc ";
                command.CommandType=CommandType.Text;
                adapter=new SqlDataAdapter(command);
                DataSet creditDom=new DataSet();
                adapter.Fill(creditDom);
                if(creditDom!=null&&creditDom.Tables[0].Rows.Count>0)
                {
                    creditsum=Convert.ToDouble(creditDom.Tables[0].Rows[0][0]);
                    loans=Convert.ToDouble(creditDom.Tables[0].Rows[0][1]);
                }
                creditDom.Clear();

                // The old detail row for this document is deleted first, so a resave replaces it
                // and editmodei 3 leaves none.
                command.CommandText="delete aodjzcreditdetail where billno=@jzcreditdono and billtype=@jzcreditreftype and jzno=@jzcreditjzno and custno=@jzcreditcustno";
                command.ExecuteNonQuery();

                      if(editmodei!=3){ //新增或者保存
                            // Column loans receives creditsum, and creditbalance receives
                            // creditsum minus used credit. For example, creditsum 1000 and
                            // usedcredit 300 store 1000, 700 and the open total. Numbers use the
                            // invariant culture, so the decimal separator in the SQL text is a
                            // period.
                            command.CommandText="insert into aodjzcreditdetail(billno,billtype,jzno,custno,loans,creditbalance,nodooksum)values(@jzcreditdono,@jzcreditreftype,@jzcreditjzno,@jzcreditcustno,"+creditsum.ToString(CultureInfo.InvariantCulture)+","+loans.ToString(CultureInfo.InvariantCulture)+","+nodooksum.ToString(CultureInfo.InvariantCulture)+")";
                            command.ExecuteNonQuery();

                      }

                return "";
            }
            catch(Exception ex)
            {
                   return "err"+ex.InnerException;
            }
            finally
            {
                   // Parameters not yet added when an exception occurred are still null and are
                   // skipped.
                   foreach(SqlParameter param in new SqlParameter[]{custnoParam,partnoParam,jznoParam,reftypeParam,donoParam})
                   {
                       if(param!=null) command.Parameters.Remove(param);
                   }
            }
        }
        /// <summary>
        /// 单据保存时检查额度是否足够
        /// </summary>
        public static string CheckJzcredit(XmlDocument lDom,string dbstr)
        {
                // Expects the document in the rs/z row layout. The first rs:data/z:row gives
                // custno and dodt, and its z:row children with non-empty partno and prodtype are
                // the lines.
                XmlNodeList nodeAll = null;
                XmlNodeList nodearrNodes = null;
                XmlElement nd = null;
                XmlElement nd1 = null;
                Object loans = null;
                SqlDataReader dr = null;
                SqlCommand command = null;

                string custno="";
                double psum=0;
                string jzno="";
                DateTime dd=new DateTime();
    
                try
                {
                    // The command comes with a transaction that finally rolls back, so nothing
                    // done here is kept; finally also closes the connection.
                    command = SqlHelper.GetTranCommand1(dbstr);
                    NameTable nt= new NameTable();
                    XmlNamespaceManager nsmgr=ConvertXml.getNamespaceManager_rsz(nt);

                    // nsmgr supplies the rs and z prefixes these XPath expressions use.
                    nodeAll = lDom.SelectNodes("//xml/rs:data/z:row/z:row[@partno!=''and @prodtype!='']",nsmgr);
                    nd=(XmlElement)lDom.SelectSingleNode("//rs:data/z:row",nsmgr);
                    custno=nd.GetAttribute("custno");
                    // A missing header row or an unparsable dodt throws, and the method returns
                    // "no".
                    dd=Convert.ToDateTime(nd.GetAttribute("dodt"));

                    // "noset" means no line has both a part and a product type.
                    if (nodeAll.Count == 0)
                    {
                        return "noset";   //审核记录至少含一条合同.
                    }
                    command.Parameters.AddWithValue("@jzcreditcustno",custno ?? "");
                    // One parameter object is reused, and only its value changes for each line.
                    SqlParameter jznoParam=command.Parameters.AddWithValue("@jzcreditjzno","");
                    for(int t=0;t<nodeAll.Count;t++)
                    {
                        nd = (XmlElement)nodeAll[t];
                        jzno=nd.GetAttribute("prodtype");
                        // All lines of the current product type are summed, so a type on several
                        // lines is checked again with the same total. A prodtype containing a
                        // single quote makes the expression invalid and yields "no". For example,
                        // lines A 300, A 200 and B 100 against an A balance of 400 give 400-500 <
                        // 0, so the result is "dis:A".
                        nodearrNodes=lDom.SelectNodes("//xml/rs:data/z:row/z:row[@partno!='' and @prodtype='"+jzno+"']",nsmgr); 
                        psum=0;
                        for(int j=0;j<nodearrNodes.Count;j++)
                        {
                                nd1 = (XmlElement)nodearrNodes[j];
                                // psum is parsed with the invariant culture, so line amounts must
                                // use a period as the decimal separator.
                                psum=psum+Convert.ToDouble(nd1.GetAttribute("psum"),CultureInfo.InvariantCulture);
                        }

                        jznoParam.Value=jzno ?? "";
                        command.CommandText="select top 1 creditsum-usedcredit as loans from aodjzcreditFlow where custno=@jzcreditcustno and jzno=@jzcreditjzno and datediff(day,dodt,'"+dd.ToString("s")+"')>=0 order by dodt desc ";
                        command.CommandType =CommandType.Text;
                        loans = null;
                        dr = command.ExecuteReader();
                        if (dr.Read()) loans = dr[0];
                        if(!dr.IsClosed)  dr.Close();

                        if(Convert.ToDouble(loans)-psum<0)
                        {
                            // Stops at the first product type whose total exceeds its balance, and
                            // the result names that type.
                            return "dis:"+jzno;
                        }
                    }
                    return "ok";
                }
                catch
                {
                    // Any exception, including database errors, is reported only as "no".
                    return "no";
                }
                finally
                {
                    if(command!=null)
                    {
                        command.Transaction.Rollback();
                        command.Connection.Close();
                    }
                }
                
        }

	}
}
