/*
 * Tests the library's utility classes that need no database: encryption round trips, XSLT to XML
 * and to text, a DataSet to RECORDSET XML, reading and editing tags in an XML document, saving,
 * reading and deleting files, starting a process in a folder, and reading an appSettings key. Each
 * test builds its own inputs and temp folders, so the tests share no state.
 */
using System;
using System.Data;
using System.IO;
using System.Threading;
using System.Xml;
using com.norvano.dw.Application.BusinessObjects.Util;
using Xunit;

namespace AutoPrint.Tests
{
    public class LibraryUtilTests
    {
        [Fact]
        public void EncryptDecryptRoundTripsAndWrongKeyFails()
        {
            string cipher = DwEncryptUtilBO.encrypt("s3cret pass");
            Assert.NotEqual("s3cret pass", cipher);
            Assert.Equal("s3cret pass", DwEncryptUtilBO.decrypt(cipher));
            Assert.Equal("abc", DwEncryptUtilBO.decrypt(DwEncryptUtilBO.encrypt("abc", "key1"), "key1"));
            // Decrypting with a key other than the one used to encrypt is expected to throw rather
            // than return wrong text.
            Assert.ThrowsAny<Exception>(() => DwEncryptUtilBO.decrypt(DwEncryptUtilBO.encrypt("abc", "key1"), "other key"));
        }

        [Fact]
        public void TransformXmlAndCsv()
        {
            string xml = "<RECORDSET><ROW><NAME>a</NAME><VALUE>1</VALUE></ROW><ROW><NAME>b</NAME><VALUE>2</VALUE></ROW></RECORDSET>";
            // The stylesheet keeps only ROW elements whose VALUE is "2", so from the rows a/1 and
            // b/2 it emits <OUT><N>b</N></OUT>.
            string xsl = "<xsl:stylesheet xmlns:xsl='http://www.w3.org/1999/XSL/Transform' version='1.0'><xsl:template match='/RECORDSET'><OUT><xsl:for-each select='ROW[VALUE=\"2\"]'><N><xsl:value-of select='NAME'/></N></xsl:for-each></OUT></xsl:template></xsl:stylesheet>";
            Assert.Equal("<OUT><N>b</N></OUT>", DwXMLUtilBO.transformXML(xml, xsl).DocumentElement.OuterXml);
            // method='text' makes the output plain text: each ROW gives NAME,VALUE; so the two
            // rows yield "a,1;b,2;".
            string csvXsl = "<xsl:stylesheet xmlns:xsl='http://www.w3.org/1999/XSL/Transform' version='1.0'><xsl:output method='text'/><xsl:template match='/RECORDSET'><xsl:for-each select='ROW'><xsl:value-of select='NAME'/>,<xsl:value-of select='VALUE'/>;</xsl:for-each></xsl:template></xsl:stylesheet>";
            Assert.Equal("a,1;b,2;", DwXMLUtilBO.transformXMLtoCSV(xml, csvXsl));
        }

        [Fact]
        public void DataSetToDocumentKeepsRowsAndNulls()
        {
            DwDataSetBO ds = new DwDataSetBO();
            DataTable t = ds.Tables.Add("T");
            t.Columns.Add("REPORT_ID");
            t.Columns.Add("NAME");
            // NAME is null in the only row, and the expected XML leaves the NAME element out. A
            // DataSet with no tables still gives an empty RECORDSET root.
            t.Rows.Add("5", null);
            Assert.Equal("<RECORDSET><ROW><REPORT_ID>5</REPORT_ID></ROW></RECORDSET>", DwXMLUtilBO.rsToXMLString(ds));
            Assert.Equal("<RECORDSET />", DwXMLUtilBO.rsToXMLString(new DwDataSetBO()));
        }

        [Fact]
        public void AppendSetGetTagValuesAndRemoveWhiteSpaces()
        {
            XmlDataDocument doc = DwXMLUtilBO.getInputDocument("<OUTPUTXML><RUNTIME_DETAILS/><A></A><B>x</B></OUTPUTXML>");
            DwXMLUtilBO.appendDocument(doc, "RUNTIME_DETAILS", "<RECORDSET><ROW><ID>7</ID></ROW></RECORDSET>");
            DwXMLUtilBO.setDocumentTagValue(doc, "A", "empty before");
            DwXMLUtilBO.setDocumentTagValue(doc, "B", "y");
            // Setting a tag that is not in the document is expected to change nothing, and reading
            // that tag gives "" rather than null.
            DwXMLUtilBO.setDocumentTagValue(doc, "MISSING", "z");
            Assert.Equal("<OUTPUTXML><RUNTIME_DETAILS><RECORDSET><ROW><ID>7</ID></ROW></RECORDSET></RUNTIME_DETAILS><A>empty before</A><B>y</B></OUTPUTXML>", doc.OuterXml);
            Assert.Equal("7", DwXMLUtilBO.getDocumentTagValue(doc, "ID"));
            Assert.Equal("", DwXMLUtilBO.getDocumentTagValue(doc, "MISSING"));
            // Only the end is checked because the result begins with an XML declaration; the
            // whitespace between the elements is expected to be gone.
            Assert.EndsWith("?><A><B>x</B></A>", DwXMLUtilBO.RemoveWhiteSpaces("<A>\n  <B>x</B>\n</A>"));
        }

        [Fact]
        public void SaveFileNeverOverwritesAndReadDeleteFile()
        {
            string folder = Path.Combine(Path.GetTempPath(), "dwutil" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            // The second save of a.xml goes through a trailing slash and must not overwrite: the
            // file still holds "first" followed by a newline. After the delete, reading the file
            // is expected to throw.
            DwUtilBO.saveFile(folder, "a.xml", "first");
            DwUtilBO.saveFile(folder + "/", "a.xml", "second");
            Assert.Equal("first" + Environment.NewLine, DwUtilBO.readFile(folder, "a.xml"));
            DwUtilBO.deleteFile(folder, "a.xml");
            Assert.False(File.Exists(Path.Combine(folder, "a.xml")));
            Assert.ThrowsAny<Exception>(() => DwUtilBO.readFile(folder, "a.xml"));
            Directory.Delete(folder);
        }

        [Fact]
        public void ExecuteProcessRunsInItsFolderAndAttributeValueOfAKey()
        {
            // The folder name contains a brace, so the test also covers such a working folder. The
            // loop polls up to 60 times at 500 ms, 30 s in all, because touch may still be running
            // when executeProcess returns.
            string folder = Path.Combine(Path.GetTempPath(), "dwexec{" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            DwUtilBO.executeProcess(folder, "touch", "made.txt");
            for (int i = 0; i < 60 && !File.Exists(Path.Combine(folder, "made.txt")); i++) Thread.Sleep(500);
            Assert.True(File.Exists(Path.Combine(folder, "made.txt")));
            // getAttributeValue is expected to return the value attribute of the add element with
            // the given key, and "" when no element has that key.
            string config = "<appSettings><add key='a' value='1'/><add key='b' value='2'/></appSettings>";
            Assert.Equal("2", DwUtilBO.getAttributeValue(new XmlTextReader(new StringReader(config)), "b"));
            Assert.Equal("", DwUtilBO.getAttributeValue(new XmlTextReader(new StringReader(config)), "c"));
        }
    }
}
