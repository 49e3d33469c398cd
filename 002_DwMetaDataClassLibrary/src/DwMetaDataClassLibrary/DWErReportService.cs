/*
 * Exposes two string-in, string-out calls, each of which creates a new DwErReportBO, hands it the
 * input XML and returns its result unchanged, so no state carries over between calls.
 */
using System;
using System.Windows.Forms;

using com.norvano.dw.Application.BusinessObjects.Util;

using ReportGeneration.ER;

namespace ReportGeneration.ER
{
    public class DWErReportService
    {
        public string Metadata(string a_strMetadataInputXml)
        {
            String strOutputXML = "";
            DwErReportBO objDwErReportBO = null;

            try
            {
                objDwErReportBO = new DwErReportBO();
                strOutputXML = objDwErReportBO.GetMetaData(a_strMetadataInputXml);
                return strOutputXML;
            }
            catch (Exception excep)
            {
                throw excep;
            }
            finally
            {
                objDwErReportBO = null;
            }
        }

        public string GenerateRESReport(string a_strInputDataXml)
        {
            try
            {
                DwErReportBO objDwErReportBo = new DwErReportBO();
                string strRESReport = objDwErReportBo.GenerateRESReport(a_strInputDataXml);
                return strRESReport;
            }
            catch (Exception excInput)
            {
                // Shows the error text in a Windows Forms message box before rethrowing, so the
                // caller still receives the failure after the user sees it.
                MessageBox.Show("Error :: " + excInput.Message);
                throw excInput;
            }
        }
    }
}
