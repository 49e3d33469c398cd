using System;
using System.IO;
using System.Xml;
using System.Xml.Xsl;
using System.Xml.XPath;
using System.Data;

namespace com.norvano.dw.Application.BusinessObjects.Util
{
	/// <summary>
	/// Summary description for DwXMLUtilBO.
	/// </summary>
	public abstract class DwXMLUtilBO
	{
        #region DOCUMENT
        /// <summary>
        /// This method returns the input document with the input XML loaded into it for manipulations
        /// </summary>
        /// <param name="a_strInputXML">String containing the input XML</param>
        /// <returns>XmlDataDocument containing the input XML</returns>
        public static XmlDataDocument getInputDocument(String a_strInputXML)
        {
            try
            {
                XmlDataDocument l_xmlInput = new XmlDataDocument();
                // With no resolver, external DTDs and entities named in the input are not fetched
                // while loading.
                l_xmlInput.XmlResolver = null;
                // Throws XmlException when the text is not well-formed. A null or empty string
                // fails too, so callers get either a loaded document or an exception.
                l_xmlInput.LoadXml(a_strInputXML);                
                return l_xmlInput;
            }
            catch (Exception e)
            {
                throw e;
            }            
        }

        /// <summary>
        /// This method returns an empty input document for loading XML and manipulation
        /// </summary>
        /// <returns>XmlDataDocument with an empty DOM tree</returns>
        public static XmlDataDocument getInputDocument()
        {
            try
            {
                // This document has no root. DocumentElement stays null until something is loaded
                // or appended, so the getRow and getNode helpers cannot be used on it yet.
                XmlDataDocument l_xmlInput = new XmlDataDocument();            
                return l_xmlInput;
            }
            catch (Exception e)
            {
                throw e;
            }            
        }

        /// <summary>
        /// Returns the whole document as text. A document with no nodes gives an empty string.
        /// </summary>
        public static string getXML(XmlDataDocument a_docOutput)
        {
            try
            {
                return a_docOutput.OuterXml;
            }
            catch (Exception e)
            {
                throw e;
            }
        }
        #endregion

        #region TRANSFORM
        /// <summary>
        /// This method transforms the input document into the XML String
        /// </summary>
        /// <param name="a_docInputXML">XmlDataDocument containing the input XML for transformation</param>
        /// <param name="a_strXSL">String representation of the XSL for the transformation</param>
        /// <returns>String representation of the XML after transforming</returns>
        public static String transformXML(XmlDataDocument a_docInputXML, String a_strXSL)
        {
            try
            {
                XmlDataDocument l_docOutput;
                String l_strXML;

                // Serialised first so the string overload can parse it into an XPathDocument for
                // the transform.
                l_strXML = getXML(a_docInputXML);                
                l_docOutput = transformXML(l_strXML, a_strXSL);
                return getXML(l_docOutput);
            }
            catch (Exception e)
            {
                throw e;
            }            
        }

        /// <summary>
        /// This method transforms the input XML using the input XSL 
        /// </summary>
        /// <param name="a_strXML">String containing the input XML to be transformed</param>
        /// <param name="a_strXSL">String representation of the input XSL for transforming</param>
        /// <returns>XmlDataDocument of the transformed XML</returns>
        public static XmlDataDocument transformXML(String a_strXML, String a_strXSL)
        {
            try
            {
                // Load our XSL Stylesheet for transforming data.
			    XslTransform l_xslTransform = new XslTransform();                
			    XmlDataDocument l_docOutput = new XmlDataDocument();

			    StringWriter l_stwWriter = new StringWriter();
			    StringReader l_steReaderXSL = new StringReader(a_strXSL);
            
                XPathDocument l_xpdDocXSL = new XPathDocument(l_steReaderXSL);

                StringReader l_steReaderXML = new StringReader(a_strXML);
			    XPathDocument l_xpdDocXML = new XPathDocument(l_steReaderXML);

                // A null resolver keeps xsl:import and xsl:include from loading external
                // stylesheets.
                l_xslTransform.Load(l_xpdDocXSL, null, null);
			    // A null resolver here keeps document() from loading external files. Output goes
			    // to a string so it can be parsed afterwards.
			    l_xslTransform.Transform(l_xpdDocXML, null, l_stwWriter, null);     

			    // The stylesheet output must be a well-formed document with a single root element,
			    // or LoadXml throws. Text output such as CSV needs transformXMLtoCSV instead.
			    l_docOutput.LoadXml(l_stwWriter.ToString());
			    return l_docOutput;
            }

            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// This method prepares an XPathDocument for the XML for allowing it t be transformed using XPath
        /// </summary>
        /// <param name="a_strXML">String containing the XML to prepare</param>
        /// <returns>XPathDocument representation of the XML</returns>
        public static XPathDocument getXPathDocument(String a_strXML)
        {
            try
            {
                StringReader l_steReaderXML = new StringReader(a_strXML);
                XPathDocument l_xpdDocXML = new XPathDocument(l_steReaderXML);
                return l_xpdDocXML;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// This method transforms the input XML using the input XSL 
        /// </summary>
        /// <param name="a_xpdXML">XML as a XPath Document</param>
        /// <param name="a_strXSL">String representation of the input XSL for transforming</param>
        /// <returns>XmlDataDocument of the transformed XML</returns>
        public static XmlDataDocument transformXML(XPathDocument a_xpdXML, String a_strXSL)
        {
            try
            {
                // Load our XSL Stylesheet for transforming data.
                XslTransform l_xslTransform = new XslTransform();
                XmlDataDocument l_docOutput = new XmlDataDocument();

                StringWriter l_stwWriter = new StringWriter();
                StringReader l_steReaderXSL = new StringReader(a_strXSL);

                XPathDocument l_xpdDocXSL = new XPathDocument(l_steReaderXSL);
                
                l_xslTransform.Load(l_xpdDocXSL, null, null);
                // The caller's XPathDocument is read-only, so the same instance can be passed to
                // several transforms.
                l_xslTransform.Transform(a_xpdXML, null, l_stwWriter, null);

                // Same rule as the string overload: the output must be a single-rooted XML
                // document.
                l_docOutput.LoadXml(l_stwWriter.ToString());
                return l_docOutput;
            }

            catch (Exception e)
            {
                throw e;
            }
        }
        #endregion

        #region ROW
        public static XmlElement getRow(XmlDataDocument a_Doc)
        {            
            // Searches all descendants of the root in document order and returns the first ROW, or
            // null when there is none. The root element itself is never matched. Requires a loaded
            // document, since DocumentElement is dereferenced.
            return (XmlElement)a_Doc.DocumentElement.GetElementsByTagName("ROW").Item(0);
        }

        public static XmlElement getRow(XmlDataDocument a_Doc,String a_strXMLTag)
        {            
            return (XmlElement)a_Doc.DocumentElement.GetElementsByTagName(a_strXMLTag).Item(0);
        }

        public static XmlNodeList enumerateRows(XmlDataDocument a_Doc)
        {
            // The returned list is live. Adding or removing ROW elements while iterating changes
            // Count and the indexes.
            return a_Doc.DocumentElement.GetElementsByTagName("ROW");
        }

        public static XmlElement getRow(XmlElement a_Element,String a_strNodeName)
        {
            // Searches the element's descendants only, not the element itself.
            return (XmlElement)a_Element.GetElementsByTagName(a_strNodeName).Item(0);
        }

        public static XmlNode getNode(XmlDataDocument a_docInput,String a_strNodeName)
        {
            return a_docInput.DocumentElement.GetElementsByTagName(a_strNodeName).Item(0);
        }

        #endregion

        #region APPENDDOCUMENT

        /// <summary>
        /// This method appends an XmlDocument to another XML Document at the node specified by the tag
        /// </summary>
        /// <param name="a_doc">XmlDataDocument Document to which the new Document needs to be appended</param>
        /// <param name="a_strTag">Tag under which the XML Document needs to be appended</param>
        /// <param name="a_strXML">XML to Append</param>
        public static void appendDocument(XmlDataDocument a_doc, String a_strTag, String a_strXML)
        {
            try
            {
                XmlDataDocument l_docToAppend = getInputDocument(a_strXML);
                // Only the first RECORDSET is taken, and it must exist, since a null node cannot
                // be imported.
                XmlNodeList l_xmlNodeList = l_docToAppend.GetElementsByTagName("RECORDSET");

                XmlElement l_xmlRow = (XmlElement)l_xmlNodeList.Item(0);
                // ImportNode deep-copies into a_doc, because a node owned by another document
                // cannot be appended directly.
                XmlNode l_xmlAppendRow = a_doc.ImportNode(l_xmlRow, true);

                // Appended as the last child of the first element named a_strTag anywhere in
                // a_doc, the root included. The tag must exist.
                a_doc.GetElementsByTagName(a_strTag).Item(0).AppendChild(l_xmlAppendRow);
            }

            catch (Exception e)
            {
                throw e;
            }
        }

        public static void appendDocument(XmlDataDocument a_doc, String a_strTag, XmlDataDocument a_docChild)
        {
            // Same as the string overload, but the child document is used as given and left
            // unchanged.
            XmlNodeList l_xmlNodeList = a_docChild.GetElementsByTagName("RECORDSET");
            XmlElement l_xmlRow = (XmlElement)l_xmlNodeList.Item(0);
            XmlNode l_xmlAppendRow = a_doc.ImportNode(l_xmlRow, true);
            a_doc.GetElementsByTagName(a_strTag).Item(0).AppendChild(l_xmlAppendRow);
        }

        public static void appendDocument(XmlDataDocument docParentXML,String strParentNodeName,XmlDataDocument docChildXML,String strChildNodeName)
        {
            try
            {
                // Only the first match on each side is used, and both names must exist.
                XmlNode l_xmlNode = docParentXML.ImportNode(docChildXML.GetElementsByTagName(strChildNodeName).Item(0),true);
                docParentXML.GetElementsByTagName(strParentNodeName).Item(0).AppendChild(l_xmlNode);
            }

            catch (Exception e)
            {
                throw e;
            }            
        }

        public static void appendDocument(XmlDataDocument a_doc, String a_strTag, XmlElement a_xmlChildElement)
        {
            XmlNode l_xmlAppendRow = a_doc.ImportNode(a_xmlChildElement, true);
            a_doc.GetElementsByTagName(a_strTag).Item(0).AppendChild(l_xmlAppendRow);
        }

        public static void appendDocument(XmlDataDocument docParentXML, String strParentNodeName, XmlDataDocument docChildXML, String strChildNodeName, String strConditionalTag_Value)
        {
            try
            {
                // Builds a predicate path: "ROW" and "ID='5'" give "ROW[ID='5']". It is evaluated
                // relative to the parent's root element, so the first ROW child with an ID child
                // equal to 5 receives the node.
                String strParentXpath = strParentNodeName + "[" + strConditionalTag_Value + "]";
                // The child path is also relative to the child's root element. A path matching
                // nothing makes ImportNode fail.
                XmlNode l_xmlNode = docParentXML.ImportNode(docChildXML.DocumentElement.SelectSingleNode(strChildNodeName), true);
                docParentXML.DocumentElement.SelectSingleNode(strParentXpath).AppendChild(l_xmlNode);
            }

            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// This function is used to convert child of the Node to String
        /// </summary>
        /// <param name="a_docInput">Input XML</param>
        /// <param name="a_strTag">a_strTag is tag name in which the child needs to be identified</param>
        /// <returns>String with the first child of the tag as XML</returns>
        public static String convertNodeChildToString(XmlDataDocument a_docInput, String a_strTag)
        {
            try
            {
                XmlDataDocument l_doc = getInputDocument();
                XmlElement l_xmlElement = (XmlElement)a_docInput.GetElementsByTagName(a_strTag).Item(0);
                // Only the first child node is copied. It must be an element, because a document
                // cannot hold a text node at top level.
                XmlNode l_xmlNode = l_xmlElement.ChildNodes.Item(0);
                l_xmlNode = l_doc.ImportNode(l_xmlNode, true);
                l_doc.AppendChild(l_xmlNode);
                String l_strInput = getXML(l_doc);

                return l_strInput;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        #endregion

        #region NODE_CONVERSIONS
        public static String convertNodeToString(XmlNode a_xmlInputNode)
        {
            try
            {
                XmlDataDocument l_doc = getInputDocument();
                // Copied into a new document so the source node and its document stay untouched.
                a_xmlInputNode = l_doc.ImportNode(a_xmlInputNode, true);
                // The node must be one a document may hold at top level, such as an element.
                l_doc.AppendChild(a_xmlInputNode);
                String l_InputString = getXML(l_doc);
                return l_InputString;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public static XmlDataDocument appendError(XmlDataDocument a_docOutputXML, string a_strXml)
        {
            try
            {
                XmlDataDocument l_xsoInputXML = getInputDocument(a_strXml);
                // Takes the first ERROR_DETAILS below the root of a_strXml, and it must exist.
                XmlNode l_xmlErrorNode = getNode(l_xsoInputXML, "ERROR_DETAILS");
                XmlElement l_xmlRowElement = a_docOutputXML.DocumentElement;
                l_xmlErrorNode = a_docOutputXML.ImportNode(l_xmlErrorNode, true);
                // Appended as the last child of the output's root. The same document instance is
                // returned, already changed.
                l_xmlRowElement.AppendChild(l_xmlErrorNode);

                return a_docOutputXML;
            }

            catch (Exception e)
            {
                throw e;
            }            
        }

        public static void appendToElement(XmlDataDocument docParentXML, XmlElement xmlParentElement, XmlDataDocument docChildXML)
        {
            // Copies the child document's whole root element, deep. xmlParentElement must belong
            // to docParentXML, or AppendChild throws.
            XmlNode l_xmlNode = docParentXML.ImportNode(docChildXML.DocumentElement, true);
            xmlParentElement.AppendChild(l_xmlNode);
        } 

        public static void appendToElement(XmlDataDocument docParentXML,XmlElement xmlParentElement,XmlElement xmlChildElement)
        {
            XmlNode l_xmlNode = docParentXML.ImportNode(xmlChildElement, true);
            xmlParentElement.AppendChild(l_xmlNode);
        }
        #endregion

        #region SEARCH

        /// <summary>
        /// This method searches for the element base on the search node name and the node value
        /// </summary>
        /// <param name="docInputXML">XmlDocument which contains the input data needed to search for the element</param>
        /// <param name="strSearchNodeName">XmlElement name needed to be searched</param>
        /// <param name="strSearchNodeValue">XmlElement value based on which the element is to be searched</param>
        /// <returns>XmlElement</returns>
        public static XmlElement searchElementBasedOnValue(XmlDataDocument docInputXML, String strSearchNodeName, String strSearchNodeValue)
        {
            try
            {
                //To Search for the XMLElement based on the value of Node passed.
                XmlElement l_eleRowValue;
                int l_intLength;

                XmlNodeList l_xmlNodeList = docInputXML.GetElementsByTagName(strSearchNodeName);
                
                int l_intXmlListLength = l_xmlNodeList.Count;
                for (l_intLength = 0; l_intLength < l_intXmlListLength; l_intLength++)
                {
                    l_eleRowValue = (XmlElement)l_xmlNodeList.Item(l_intLength);
                    // Case-insensitive by upper-casing both sides. Compares the full InnerText,
                    // including text of nested elements, so "abc" matches <CODE>ABC</CODE>. A null
                    // search value throws.
                    if (strSearchNodeValue.ToUpper().Equals(l_eleRowValue.InnerText.ToUpper()))
                    {
                        return l_eleRowValue;
                    }
                }
            }
            catch (Exception e)
            {
                throw e;
            }
            // Null when no element matches or the name is absent.
            return null;
        }

        #endregion

        #region APPEND

        /// <summary>
        /// This method appends an XmlDocument to another XML Document at the node specified by the tag
        /// </summary>
        /// <param name="a_doc">XmlDataDocument Document to which the new Document needs to be appended</param>
        /// <param name="a_strTargetTag">Tag under which the XmlElement element needs to be added</param>
        /// <param name="a_strXML">String representignt the XML to Append</param>
        /// <param name="a_strSourceTag">String representing the node name from the source xml</param>
        public static void appendDocument(XmlDataDocument a_doc, String a_strTargetTag, String a_strXML, String a_strSourceTag)
        {
            try
            {
                XmlDataDocument l_docToAppend = getInputDocument(a_strXML);
                // Every matching element is appended, in document order, each as a deep copy. An
                // absent source tag appends nothing.
                XmlNodeList l_xmlNodeList = l_docToAppend.GetElementsByTagName(a_strSourceTag);

                if (l_xmlNodeList != null)
                {
                    XmlNode l_xmlAppendRow;
                    XmlElement l_xmlRow;

                    for (int i = 0; i < l_xmlNodeList.Count; i++)
                    {
                        l_xmlRow = (XmlElement)l_xmlNodeList.Item(i);
                        l_xmlAppendRow = a_doc.ImportNode(l_xmlRow, true);
                        // The target is looked up again for each copy, and it must exist in a_doc.
                        a_doc.GetElementsByTagName(a_strTargetTag).Item(0).AppendChild(l_xmlAppendRow);
                    }
                }                
            }

            catch (Exception e)
            {
                throw e;
            }
        }

        #endregion

        #region SET
        public static String getNodeValue(XmlElement a_xmlNodeElement, String a_strNodeName)
        {
            String l_strReturnValue = "";
            // Reads only the first child of the first match. For <R><A><B>x</B><C>y</C></A></R>
            // with "A" the result is "x". Returns "" when the tag is missing or empty, as in <A/>.
            if (a_xmlNodeElement.GetElementsByTagName(a_strNodeName).Item(0) != null && a_xmlNodeElement.GetElementsByTagName(a_strNodeName).Item(0).FirstChild != null)
            {
                l_strReturnValue = a_xmlNodeElement.GetElementsByTagName(a_strNodeName).Item(0).FirstChild.InnerText;
            }
            return l_strReturnValue;
        }

        public static void setDocumentNodeValue(XmlNode a_objNode, String a_strTagValue)
        {
            if (a_objNode != null)
            {
                // InnerText replaces all existing children with one text node. A null node is
                // ignored.
                a_objNode.InnerText = a_strTagValue;
            }
        }

        #endregion

        #region OTHERS

        public static XmlDataDocument convertNodeToDocument(XmlNode a_xmlInputNode)
        {
            XmlDataDocument l_doc = getInputDocument();
            a_xmlInputNode = l_doc.ImportNode(a_xmlInputNode, true);
            l_doc.AppendChild(a_xmlInputNode);
            return l_doc;
        }

        /// <summary>
        /// Used to get a standalone XML string from an Element
        /// </summary>
        /// <param name="a_elInput">Element to convert</param>
        /// <returns>XML string of the element</returns>
        public static string convertElementToString(XmlElement a_elInput)
        {
            XmlDataDocument l_doc = getInputDocument();
            XmlNode l_xmlNode = l_doc.ImportNode(a_elInput, true);
            l_doc.AppendChild(l_xmlNode);
            String l_InputString = getXML(l_doc);

            return l_InputString;
        }

        public static String transformToString(String a_strXMLInput, String a_strXSLFormat)
        {
            String l_strXML;
            XmlDataDocument l_doc;

            l_doc = transformXML(a_strXMLInput, a_strXSLFormat);    
            l_strXML = getXML(l_doc);

            return l_strXML;
        }

        public static String getElementTagValue(XmlElement a_elInput, String a_strTagName)
        {
            // Same rule as getNodeValue: first child only, and "" when missing or empty.
            if (a_elInput.GetElementsByTagName(a_strTagName).Item(0) != null && a_elInput.GetElementsByTagName(a_strTagName).Item(0).FirstChild != null)
            {
                return a_elInput.GetElementsByTagName(a_strTagName).Item(0).FirstChild.InnerText;
            }

            return "";
        }

        public static String getDocumentTagValue(XmlDataDocument a_docInput, String a_strTagName)
        {
            // Searches below the root element only, so a root named a_strTagName is not matched.
            if (a_docInput.DocumentElement.GetElementsByTagName(a_strTagName).Item(0) != null && a_docInput.DocumentElement.GetElementsByTagName(a_strTagName).Item(0).FirstChild != null)
            {
                return a_docInput.DocumentElement.GetElementsByTagName(a_strTagName).Item(0).FirstChild.InnerText;
            }
            return "";
        }

        public static XmlElement getElement(XmlDataDocument a_docInput, String a_strNodeName)
        {
            return (XmlElement)a_docInput.DocumentElement.GetElementsByTagName(a_strNodeName).Item(0);            
        }

        public static void setDocumentTagValue(XmlDataDocument a_docInput, String a_strTagName, String a_strTagValue)
        {
            XmlNode xmlNodetag=a_docInput.DocumentElement.GetElementsByTagName(a_strTagName).Item(0);
            XmlNode xmlNodetagValue = xmlNodetag != null ? xmlNodetag.FirstChild : null;

            if (xmlNodetag != null && xmlNodetagValue != null)
            {
                // Only the first child's text is replaced and later siblings stay, so
                // <A>old<B/></A> becomes <A>new<B/></A>.
                setDocumentNodeValue(a_docInput.DocumentElement.GetElementsByTagName(a_strTagName).Item(0).FirstChild, a_strTagValue);
                return;
            }

            if (xmlNodetag != null)
            {
                // An empty tag gets a new text node. A missing tag is silently ignored.
                a_docInput.DocumentElement.GetElementsByTagName(a_strTagName).Item(0).InnerText = a_strTagValue;
            }
        }

        public static void setElementTagValue(XmlElement a_elInput, String a_strTagName, String a_strTagValue)
        {
            if (a_elInput.GetElementsByTagName(a_strTagName).Item(0) != null)
            {
                if (a_elInput.GetElementsByTagName(a_strTagName).Item(0).FirstChild != null)
                {
                    setDocumentNodeValue(a_elInput.GetElementsByTagName(a_strTagName).Item(0).FirstChild, a_strTagValue);
                    return;
                }
                // The text node is created by the element's own document, as AppendChild requires.
                // A missing tag is ignored.
                a_elInput.GetElementsByTagName(a_strTagName).Item(0).AppendChild(a_elInput.OwnerDocument.CreateTextNode(a_strTagValue));
            }
        }

        public static XmlNodeList getChildNodes(XmlDataDocument a_docInput, String a_strNodeName)
        {
            // Throws when no element has that name, rather than returning an empty list.
            return a_docInput.DocumentElement.GetElementsByTagName(a_strNodeName).Item(0).ChildNodes;
        }

        public static XmlNodeList getNodeListWithAttribute(XmlDataDocument a_docInput,string a_strXPATH,string a_strAttribute)
        {
            // "//COL" and "@NAME" give "//COL[@NAME]". The second part can be any predicate and is
            // evaluated from the document node.
            string strXPATH=a_strXPATH + "[" + a_strAttribute + "]";

            return a_docInput.SelectNodes(strXPATH);
        }

        public static String getAttributeValueFromNode(XmlNode a_docNode, String a_AttibuteName)
        {
            // Attributes is null for non-element nodes, so the node must be an element. The value
            // is trimmed, and "" is returned when the attribute is absent.
            if (a_docNode.Attributes.GetNamedItem(a_AttibuteName) != null)
            {
                return a_docNode.Attributes.GetNamedItem(a_AttibuteName).Value.Trim();
            }
            return "";
        }

        public static XmlNodeList getNodeList(XmlDataDocument a_docInput, String a_strNodeName)
        {
            return a_docInput.DocumentElement.GetElementsByTagName(a_strNodeName);
        }

        public static XmlDataDocument appendNodetoDocument(XmlDataDocument docInputXml, string a_docTag, XmlNode a_xmlInputNode)
        {
            // Unlike getNode, the search covers the whole document, the root element included. The
            // same instance is returned, already changed.
            a_xmlInputNode = docInputXml.ImportNode(a_xmlInputNode, true);
            docInputXml.GetElementsByTagName(a_docTag).Item(0).AppendChild(a_xmlInputNode);

            return docInputXml;
        }
        #endregion

        public static void appendDocumentToDocument(XmlDataDocument a_docParentXML, String a_strParentNodeName, XmlDataDocument a_docChildXML, String a_strChildNodeName)
        {
            // Takes the first match on each side. The child node is deep-copied and the child
            // document is left unchanged.
            XmlNode l_xmlNodeAppend = a_docChildXML.GetElementsByTagName(a_strChildNodeName).Item(0);
            l_xmlNodeAppend = a_docParentXML.ImportNode(l_xmlNodeAppend, true);
            a_docParentXML.GetElementsByTagName(a_strParentNodeName).Item(0).AppendChild(l_xmlNodeAppend);
        }

        #region CSV OPTION
        /// <summary>
        /// This method converts the xml to CSV using the xsl passed to the method.
        /// CSV OPTION OF THE XSL SHOULD BE USED
        /// </summary>
        /// <param name="a_strXML">String containing the input XML to be transformed</param>
        /// <param name="a_strXSL">String representation of the input XSL for transforming</param>
        /// <returns>String of the transformed XML to CSV</returns>
        public static String transformXMLtoCSV(String a_strXML, String a_strXSL)
        {
            try
            {
                // Load our XSL Stylesheet for transforming data.
                XslTransform l_xslTransform = new XslTransform();
                XmlDataDocument l_docOutput = new XmlDataDocument();

                StringWriter l_stwWriter = new StringWriter();
                StringReader l_steReaderXSL = new StringReader(a_strXSL);

                XPathDocument l_xpdDocXSL = new XPathDocument(l_steReaderXSL);

                StringReader l_steReaderXML = new StringReader(a_strXML);
                XPathDocument l_xpdDocXML = new XPathDocument(l_steReaderXML);

                l_xslTransform.Load(l_xpdDocXSL, null, null);
                l_xslTransform.Transform(l_xpdDocXML, null, l_stwWriter, null);

                // Returned unparsed, so any text output works and no well-formed XML is required.
                return l_stwWriter.ToString();
            }

            catch (Exception e)
            {
                throw e;
            }
        }
        #endregion

        #region REMOVE WHITE SPACES

        /// <summary>
        /// This method strips all the white spaces in the XML
        /// </summary>
        /// <param name="a_strXMLInput">XML string from which white spaces need to be removed</param>
        /// <returns>String with no extra spaces around the XML</returns>
        public static String RemoveWhiteSpaces(String a_strXMLInput)
        {
            // Identity copy of every node and attribute, except xml:space, which the empty
            // template drops.
            String l_strXSL = "<xsl:stylesheet  xmlns:xsl='http://www.w3.org/1999/XSL/Transform'  version='1.0'>" +
                        "<xsl:template match='@* | node()'>" +
                        "<xsl:copy>" +
                        "<xsl:apply-templates select='@* | node()'/>" +
                        "</xsl:copy>" +
                        "</xsl:template>" +
                        "<xsl:template match='@xml:space'/>" +
                        "</xsl:stylesheet>";

            try
            {
                // The result is reloaded with LoadXml, where PreserveWhitespace is false by
                // default. Dropping xml:space keeps whitespace-only text from being kept as
                // significant there.
                return getXML(transformXML(a_strXMLInput, l_strXSL));
            }

            catch (Exception e)
            {
                throw e;
            }
        }

        #endregion

        #region DATASET METHODS

        /// <summary>
        /// This methods converts the input Xml string to a Dataset
        /// </summary>
        /// <param name="a_strInputXML">Input Xml string</param>
        /// <returns>Dataset</returns>
        public static DataSet getDatasetFromInputXml(string a_strInputXML)
        {
            XmlDataDocument l_xmlInput = null;
            DataSet l_dsInputDataSet = null;
            StringReader l_srReaderInputXML = null;

            try
            {
                l_xmlInput = getInputDocument(a_strInputXML);
                // A root with no children, such as "<RECORDSET/>", returns null rather than an
                // empty DataSet, so callers must check for null.
                if (l_xmlInput.DocumentElement.HasChildNodes)
                {
                    l_dsInputDataSet = new DataSet();
                    // The DataSet reads the original string again. The parsed document only serves
                    // the emptiness test.
                    l_srReaderInputXML = new StringReader(a_strInputXML);
                    l_dsInputDataSet.ReadXml(l_srReaderInputXML);
                }
                return l_dsInputDataSet;
            }

            catch (Exception e)
            {
                throw e;
            }

            finally
            {
                l_xmlInput = null;
                l_dsInputDataSet = null;
                l_srReaderInputXML = null;
            }
        }

        /// <summary>
        /// Used to mainly send the output of an Execute Query to a document
        /// </summary>
        /// <param name="a_rsResults">Query results</param>
        /// <returns>XML string of the results</returns>
        public static String rsToXMLString(DwDataSetBO a_rsResults)
        {
            XmlDataDocument l_docOutputData = toDocument(a_rsResults);            
            return getXML(l_docOutputData);
        }

        /// <summary>
        /// Used to convert a dataset with NULL values to an XML document with NULL values
        /// </summary>
        /// <param name="ds">Dataset whose first table is converted</param>
        /// <returns>XmlDataDocument with RECORDSET and ROW elements</returns>
        public static XmlDataDocument toDocument(DwDataSetBO ds)
        {
            XmlDataDocument l_xmlDoc = null;
            DataTable l_dtData = new DataTable();

            try
            {
                l_xmlDoc = getInputDocument();
                DwDataSetBO l_dsNew = new DwDataSetBO();
                // The renames give <RECORDSET><ROW>...</ROW></RECORDSET>, matching the ROW and
                // RECORDSET helpers above.
                l_dsNew.DataSetName = "RECORDSET";

                if (ds.Tables.Count != 0)
                {
                    l_dtData = ds.Tables[0];
                    // Copied because a DataTable can belong to only one DataSet, so Add would
                    // throw for the caller's table. Only the first table is used.
                    l_dsNew.Tables.Add(l_dtData.Copy());
                    l_dsNew.Tables[0].TableName = "ROW";
                }

                // With no tables, the result has a RECORDSET root and no ROW elements.
                l_xmlDoc = getInputDocument(l_dsNew.GetXml());
            }

            catch (Exception e)
            {
                throw e;
            }
            return l_xmlDoc;
        }

        public static XmlDataDocument DstoDocument(DataSet ds)
        {
            XmlDataDocument l_xmlDoc = null;
            DataTable l_dtData = new DataTable();

            try
            {
                l_xmlDoc = getInputDocument();
                DwDataSetBO l_dsNew = new DwDataSetBO();
                // Same conversion for a plain DataSet. The caller's DataSet is left unchanged.
                l_dsNew.DataSetName = "RECORDSET";

                if (ds.Tables.Count != 0)
                {
                    l_dtData = ds.Tables[0];
                    l_dsNew.Tables.Add(l_dtData.Copy());
                    l_dsNew.Tables[0].TableName = "ROW";
                }

                l_xmlDoc = getInputDocument(l_dsNew.GetXml());
            }

            catch (Exception e)
            {
                throw e;
            }
            return l_xmlDoc;
        }
        #endregion
	}
}
