/*
 * Reads a shortcut list from an XML file into an ArrayList of ShortcutItem objects, mapping each
 * child element by name onto the matching property. The constructor creates the logger, and the
 * loader uses it for entry, exception and exit traces. A failure during loading is caught and
 * traced, and the method reports the outcome through its bool return.
 */
using System;
using System.Xml;
using System.Collections;
using System.IO;   // Needed to check if the file is present or not 
using TSLogAdapter;

namespace ProfileManagement
{
	/// <summary>
	/// Summary description for ShortcutItemList.
	/// </summary>
	public class ShortcutItemList
	{
		TSLogNet m_objLogger;
		public ShortcutItemList()
		{
			try
			{
				// If creating the logger throws, the exception is swallowed and the field stays
				// null.
				m_objLogger = new TSLogNet("ProfileManagement");
			}
			catch 
			{
				
			}

		}

		/// <summary>
		/// Load ShortcutItem list from disk.
		/// </summary>
		public bool LoadShortcutItemListFromXml(String strXmlPath, out ArrayList objlstShortcutItems_out)
		{
			bool bRet = false;
			// The output stays null unless the root element is found; after that it is a list,
			// which may be empty.
			objlstShortcutItems_out = null;
			
			try
			{
				m_objLogger.Trace("Entering ShortcutItemList::LoadShortcutItemListFromXml()");
				if (File.Exists(strXmlPath)) 
				{
					XmlDocument objDoc = new XmlDocument();
					// With XmlResolver set to null, external resources such as a DTD are not
					// fetched while the file loads.
					objDoc.XmlResolver = null;
					objDoc.Load(strXmlPath);
				
					XmlNode objNode = null;
					// Only a document whose root is named ArrayOfShortcutItem is read; any other
					// root leaves the output null and returns false.
					objNode = objDoc.SelectSingleNode("ArrayOfShortcutItem");
					if(objNode != null) 
					{
						ShortcutItem objItem = null;
						objlstShortcutItems_out = new ArrayList();
						foreach (XmlNode node in objNode.ChildNodes) 
						{
							// Comments, text and elements with other names are ignored at this
							// level.
							if(node.NodeType == XmlNodeType.Element && node.Name == "ShortcutItem") 
							{
								objItem = new ShortcutItem();
								foreach (XmlNode node1 in node.ChildNodes) 
								{
									if(node1.NodeType == XmlNodeType.Element) 
									{
										// Unknown child elements are skipped, and a repeated
										// element overwrites the earlier value. Ratio goes through
										// Int32.Parse, so non-numeric text throws and ends the
										// load.
										if (node1.Name == "LoginUri")
											objItem.LoginUri = node1.InnerText;
										else if (node1.Name == "Uri")
											objItem.Uri = node1.InnerText;
										else if (node1.Name == "RegionLocked")
											objItem.RegionLocked = node1.InnerText;
										else if (node1.Name == "Kind")
											objItem.Kind = node1.InnerText;
										else if (node1.Name == "Title")
											objItem.Title = node1.InnerText;
										else if (node1.Name == "ThumbnailFileName")
											objItem.ThumbnailFileName = node1.InnerText;
										else if (node1.Name == "UniqueID")
											objItem.UniqueID = node1.InnerText;
										else if (node1.Name == "Ratio")
											objItem.Ratio = (uint)Int32.Parse(node1.InnerText);
									}
								}
								objlstShortcutItems_out.Add(objItem);
								// bRet turns true at the first item added and stays true. If a
								// later item throws, the method still returns true with the items
								// added so far, and the failing item is not added.
								bRet = true;
							}
						}
					}
				}
			}
			catch (Exception e) 
			{
				m_objLogger.Trace("Exception Occured in ShortcutItemList::LoadShortcutItemListFromXml():", e.Message);
			}
			
			finally
			{
				m_objLogger.Trace("Exiting ShortcutItemList::LoadShortcutItemListFromXml() With bRet =", bRet.ToString());
			}
			// False means a missing file, a wrong root, no ShortcutItem elements, or an exception
			// before any item was added.
			return bRet;
		}
	}
}
