/*
 * Merges a layout edited in the browser into each stored XSL stylesheet that shares its base name
 * and font suffix, then writes each stylesheet back to disk. SaveStyleValue first copies the
 * posted for-each attributes and the row-level xsl:attribute nodes. It then carries the checkbox
 * and disabled state of the stored cells into the posted cells. Last, it rebuilds the stored data
 * row, header row and COL list by cell name and resizes controls from the column widths. Cells,
 * header cells and COL elements are paired by position, so in both documents the n-th of each must
 * describe the same column.
 */
using System;
using System.IO;
using System.Xml;
using com.midarex.elvavan.DataAccessLayer;

namespace renrato.Components.SY
{
	/// <summary>
	/// Vasyresetstyles 的摘要说明。
	/// </summary>
	public class Vasyresetstyles
	{
		public Vasyresetstyles()
		{
		}

		public static string[] GetCustStyles(String DBStr, String curpath,String ctype)
		{
			return null;
		}
		/// <summary>
		/// 保存客户XSL文件
		/// </summary>
		/// <param name="filename">正在编辑的文件名</param>
		public static string SaveStyleValue(String DBStr, String curpath, String dirname,System.Xml.XmlDocument aspxDom,String filename,String fontstr)
		{
			XmlElement xslForEach,xslForEach1,xslForEach2;
			XmlNodeList tdAll,tdAll1;
			// aspxiDom is loaded afresh from each matched file in turn. Each namespace manager
			// maps the prefix xsl to the WD-xsl namespace, so only for-each and attribute elements
			// in that namespace are matched.
			XmlDocument aspxiDom=new XmlDocument();
			XmlNamespaceManager xslmgr=new XmlNamespaceManager(aspxiDom.NameTable);
			xslmgr.AddNamespace("xsl","http://www.w3.org/TR/WD-xsl");
			XmlNamespaceManager xslmgr1=new XmlNamespaceManager(aspxDom.NameTable);
			xslmgr1.AddNamespace("xsl","http://www.w3.org/TR/WD-xsl");

			string[] fileArr = null;
			// The result stays "ok:" unless some stored file lacks COL or header cells; once it is
			// set to the failure text, later files do not reset it.
			string result="ok:";
			// Drops the last five characters, so "odorder.aspx" becomes "odorder" and the pattern
			// becomes "odorder*_" plus fontstr plus ".xsl". A name shorter than five characters or
			// a missing folder throws here, before the try, so the exception reaches the caller
			// instead of coming back as text.
			string fname=filename.Substring(0,filename.Length -5);
			fileArr =Directory.GetFiles(curpath+"alroto/"+dirname+"/xsl",fname+"*_"+fontstr+".xsl");
			try
			{
				foreach(String fi in fileArr)
				{
					aspxiDom.Load(fi);

					xslForEach=(XmlElement)aspxDom.SelectSingleNode("//xsl:for-each",xslmgr1);
					xslForEach1=(XmlElement)aspxiDom.SelectSingleNode("//xsl:for-each",xslmgr);
					// The stored for-each attributes are cleared before copying, so a stored
					// attribute survives only if the posted for-each also has it.
					xslForEach1.RemoveAllAttributes();
					for(int i=0;i<xslForEach.Attributes.Count;i++)
					{
						xslForEach1.SetAttribute(xslForEach.Attributes[i].Name,xslForEach.Attributes[i].Value);
					}
					tdAll = aspxDom.SelectNodes("//xsl:for-each/tr/xsl:attribute",xslmgr1);
					tdAll1= aspxiDom.SelectNodes("//xsl:for-each/tr/xsl:attribute",xslmgr);
					xslForEach = (XmlElement)aspxiDom.SelectSingleNode("//xsl:for-each/tr",xslmgr);
					for (int j=0;j< tdAll1.Count;j++) 
					{
						// Every stored xsl:attribute under the row is removed before the posted
						// ones are imported.
						xslForEach.RemoveChild(tdAll1[j]);
					}
					for (int j = 0; j<tdAll.Count;j++) 
					{
						// Each imported node goes in front of the row's current first child, so
						// the posted order is reversed: posted A, B ends up as B, A, ahead of the
						// cells.
						xslForEach.InsertBefore(aspxiDom.ImportNode(tdAll[j],true),xslForEach.FirstChild);
					}

					tdAll = aspxDom.SelectNodes("//xsl:for-each/tr/td",xslmgr1);
					tdAll1= aspxiDom.SelectNodes("//xsl:for-each/tr/td",xslmgr);
					// The loop below pushes state from stored cells into posted cells. When a
					// stored cell's first child element has name s1 or disabled true, the posted
					// cell with the same name attribute gets the same on its first child element,
					// so the later copy of posted content keeps it. A stored cell without a name
					// attribute throws, and the message is returned.
					XmlNode tdNode=null;
					XmlNode tdNode1=null;
					XmlNode firstNode=null;
					//处理checkobox的选中状态
					foreach (XmlNode td in tdAll1)
					{
						firstNode = td.FirstChild;
						if(firstNode!=null )
						{					
							if(firstNode.NodeType == XmlNodeType.Element)
							{
								XmlElement tmpxml=(XmlElement)firstNode;
								String tmpname=td.Attributes["name"].InnerText;
								if(tmpxml.GetAttribute("name")=="s1")
								{
									tdNode =aspxDom.SelectSingleNode("//xsl:for-each/tr/td[@name='"+tmpname+"']",xslmgr1);
									if(tdNode!=null)
									{
										tdNode1 = tdNode.FirstChild;
										if(tdNode1 !=null && tdNode1.NodeType == XmlNodeType.Element)
										{
											((XmlElement)tdNode1).SetAttribute("name","s1");					
										}
									}
								}
								//处理控制是否可编辑
								if(tmpxml.GetAttribute("disabled")=="true")
								{
									tdNode =aspxDom.SelectSingleNode("//xsl:for-each/tr/td[@name='"+tmpname+"']",xslmgr1);
									if(tdNode!=null)
									{
										tdNode1 = tdNode.FirstChild;
										if(tdNode1 !=null && tdNode1.NodeType == XmlNodeType.Element)
										{
											((XmlElement)tdNode1).SetAttribute("disabled","true");					
										}
									}
								}
							}
						}
					}
				
					//COL WIDTH赋值
					XmlNodeList cl_iNodes = aspxDom.SelectNodes("//COL");
					XmlNodeList cl_NNodes = aspxiDom.SelectNodes("//COL");
					XmlNodeList hdtdc = aspxDom.SelectNodes("//table[@id='tbhead']/tr/td");
					XmlNodeList hdtdn = aspxiDom.SelectNodes("//table[@id='tbhead']/tr/td");
					// A stored file with no COL or no header cells is left unsaved, and the loop
					// moves on to the next file.
					if(cl_NNodes.Count==0 || hdtdn.Count == 0) result="failed!Bad format.";
					else
					{
						xslForEach = (XmlElement)aspxiDom.SelectSingleNode("//xsl:for-each/tr",xslmgr);
						XmlNode ctable= aspxiDom.SelectSingleNode("//table[@id='tbsub']",xslmgr);
						XmlNode htable= aspxiDom.SelectSingleNode("//table[@id='tbhead']/tr",xslmgr);
						// For each stored cell: when no posted cell shares its name, the cell is
						// removed along with the COL and the header cell at the same index;
						// otherwise the cell is emptied and its header cell takes the posted
						// header's attributes.
						for (int i=0;i<tdAll1.Count;i++)
						{
							xslForEach1 = (XmlElement)tdAll1[i];
							xslForEach2 =(XmlElement)aspxDom.SelectSingleNode("//xsl:for-each/tr/td[@name='"+xslForEach1.GetAttribute("name")+"']",xslmgr1);
																				 
							if(xslForEach2 == null)
							{
								xslForEach.RemoveChild(xslForEach1);
								// COL elements must be direct children of the tbsub table, and
								// header cells of its row, or RemoveChild throws and the message
								// is returned.
								ctable.RemoveChild(cl_NNodes[i]);
								htable.RemoveChild(hdtdn[i]);
							} 
							else 
							{ 
								while(tdAll1[i].FirstChild!=null ) tdAll1[i].RemoveChild(tdAll1[i].FirstChild);
								for (int j=0;j<tdAll.Count;j++)
								{
									if (((XmlElement)(tdAll[j])).GetAttribute("name")==xslForEach1.GetAttribute("name"))
									{
										// Stored header attributes other than class, width and
										// style are blanked, then overwritten from the posted
										// header cell at the posted cell's index j, so the stored
										// class, width and style are kept.
										for(int k=0;k< hdtdn[i].Attributes.Count;k++)
									{						
										if(hdtdn[i].Attributes[k].Name.ToLower()!="class" && hdtdn[i].Attributes[k].Name.ToLower()!="width" && hdtdn[i].Attributes[k].Name.ToLower()!="style")
											hdtdn[i].Attributes[k].Value="";
									}
										for(int l=0;l<hdtdc[j].Attributes.Count;l++)
									{
										if(hdtdc[j].Attributes[l].Name.ToLower()!="class" && hdtdc[j].Attributes[l].Name.ToLower()!="width" && hdtdc[j].Attributes[l].Name.ToLower()!="style")
											((XmlElement)hdtdn[i]).SetAttribute(hdtdc[j].Attributes[l].Name,hdtdc[j].Attributes[l].Value);
									}					
										break;
									}
									
								}
									
							}
							
						}
						// For each posted cell: if no stored cell has the same name, copies of the
						// cell, its header cell and its COL at the same index are appended to the
						// ends of their rows; otherwise the posted cell's children are copied into
						// the stored cell emptied above.
						for (int i=0;i< tdAll.Count;i++)
						{
							xslForEach1 = (XmlElement)tdAll[i];
							xslForEach2 =(XmlElement)aspxiDom.SelectSingleNode("//xsl:for-each/tr/td[@name='"+xslForEach1.GetAttribute("name")+"']",xslmgr);
							if(xslForEach2 == null)  
							{
								xslForEach2=(XmlElement)aspxiDom.SelectSingleNode("//xsl:for-each/tr",xslmgr);
								xslForEach2.AppendChild(aspxiDom.ImportNode(xslForEach1,true));
								htable.AppendChild(aspxiDom.ImportNode(hdtdc[i],true));
								ctable.AppendChild(aspxiDom.ImportNode(cl_iNodes[i],true));
							}
							else
							{
								for(int j=0;j<xslForEach1.ChildNodes.Count;j++)  xslForEach2.AppendChild(aspxiDom.ImportNode(xslForEach1.ChildNodes[j],true));
							}
						}
						// Both lists are reselected after the additions and removals, so cell i
						// and COL i line up with the rebuilt layout.
						tdAll = aspxiDom.SelectNodes("//xsl:for-each/tr/td",xslmgr);
						cl_NNodes = aspxiDom.SelectNodes("//COL",xslmgr);
						for(int i=0;i<tdAll.Count;i++)
						{
							if(tdAll[i].FirstChild!=null)
							{
								xslForEach1 = (XmlElement)tdAll[i].FirstChild;
								// Only a first child whose style has a width: entry is resized.
								if(xslForEach1.GetAttribute("style")!=""&& xslForEach1.GetAttribute("style").IndexOf("width:")!=-1)
								{		
									string tmpstr=((XmlElement)cl_NNodes[i]).GetAttribute("width");
									string csstr=xslForEach1.GetAttribute("style");
									// Appending ";" lets the width value be cut at the next
									// semicolon even when width is the last entry.
									if(csstr.Substring(csstr.Length-1,1)!=";") csstr=csstr+";";
									string tmpcss=csstr.Substring(csstr.IndexOf("width:")+6,csstr.IndexOf(";",csstr.IndexOf("width:"))-csstr.IndexOf("width:")-6);
									// The width comes from COL i and must be a whole number in
									// Int16 range, or the conversion throws. For example, COL
									// width 100 with a button as second child gives 100-20-2=78.
									// The first cell without a button gives 100+1-2=99, so
									// "width:80px;height:20px" becomes "width:99;height:20px;".
									if(tdAll[i].ChildNodes[1]!=null && ((XmlElement)tdAll[i].ChildNodes[1]).GetAttribute("type")=="button")tmpstr=Convert.ToString(Convert.ToInt16(tmpstr)-20);
                                    if (i==0)tmpstr=Convert.ToString(Convert.ToInt16(tmpstr)+1);
									xslForEach1.SetAttribute("style",csstr.Replace("width:"+tmpcss+";","width:"+(Convert.ToInt16(tmpstr)-2).ToString()+";"));
								}
							}
						}
						// Overwrites the stored file in place; files saved earlier in the loop
						// stay changed even if a later file fails.
						aspxiDom.Save(fi);
					}
				}
				return result;
			}
			catch (Exception ex) 
			{
				// Any failure inside the try comes back as the exception message instead of "ok:",
				// so callers must read the text to tell success from error.
				return ex.Message;
			}
		}	

	}
}
