/*
 * Handles one pass of document processing. It fetches pending documents with MMD_Document_Fet_SP,
 * builds an XML report request for each one, asks one of two report services for a PDF, and
 * records the outcome in the database. Processor copies the caller's settings into fields and
 * calls MMDReport. MMDReport keeps one open connection in sqlcon, which SqlWriter reuses, while
 * the ExecuteSP overloads open a separate connection for each call. The current row's document
 * number, OU, type and key are held in fields, so that DownloadFiles, CreateLog and the error
 * paths record results against the document being handled. CreateLog serializes log file writes
 * through a static mutex and a lock.
 */
using System;
using System.Text;
using System.ServiceProcess;
using System.IO;
using System.Threading;
using System.Net;
using System.Security;
using System.Data;
using AutoPrintMMDService.ramcobl277;
using ReportGeneration.ER;

using System.Data.SqlClient;
using System.Drawing.Printing;
using System.Diagnostics;
using System.Collections.Specialized;
using System.Windows.Forms;

namespace MMDProcessor
{
    /// <summary>
    /// AutoMMDService creates a new instance on every timer tick, so these fields start fresh for
    /// each pass.
    /// </summary>
    public class MMDProcessor
    {
        public string strserver;
        public string strusername;
        public string strpassword;
        public string strdatabase;
        public string strfdrpath;
        public string strpdfpath;

        public string strdocou;
        public string strdocno;
        public string strdoctype;
        public string strmmdreportname;
        public string strmmdprinter;
        public string strmmdreportlogo;
        /// <summary>
        /// Read from the UNIQUEKEY column; sent as the guid report parameter and as the key for the
        /// document log updates.
        /// </summary>
        public Guid strmmduniquekey;

        public string str_customer;
        public string str_user;
        public string str_reportlogo;
        public string str_hostname;
        public string str_netuser;
        public string str_netpwd;
        public string cms_server;
        public string cms_username;
        public string cms_password;
        public string cms_authen;
        public string cms_logopath;
        public string dw_str;
        public int cms_papersz;
        public int cms_flag;
        public string cms_webservurl;
        public string stropt1;

        public string stropt2;

        public string[] tskdocou;
        public string[] tskdocno;
        public string[] tskdoctype;
        public string[] tsttaskseqno;
        public string[] tsktask;
        public string[] tskrptcode;
        public string[] tskrptname;
        public string[] tskfdrpath;
        public int[] tsklangid;
        public int rowcount;
        public int rowcount1;

        public string folderpath;
        public string filename;
        public string ftpaddress;
        public string ftpusername;
        public string ftppassword;
        public string[] pdffilenames;
        public string[] ErrorPdfFiles;

        public int k;
        public int tskfilecount;
        public int timerinterval;
        public int fileloadchk;

        public string floderpath;
        public bool printstatus;

        public NameValueCollection myQueryStringCollection = new NameValueCollection();

        public SqlConnection sqlcon;
        public SqlCommand sqlmmdcmd;
        public SqlDataAdapter sqlmmddtadapt;
        public DataSet dtmmdset;
        public PrinterSettings mmdprinter;
        /// <summary>
        /// Both are static, so every instance in the process shares them when writing the daily log
        /// file.
        /// </summary>
        public static readonly object locker = new object();


        public static System.Threading.Mutex mutex = new System.Threading.Mutex();

        public MMDProcessor()
        {
            this.folderpath = System.Windows.Forms.Application.StartupPath;
            this.strserver = null;
            this.strusername = null;
            this.strpassword = null;
            this.strdatabase = null;
            this.strfdrpath = null;

            this.cms_server = null;
            this.cms_username = null;
            this.cms_password = null;
            this.cms_authen = null;
            this.cms_logopath = null;
            this.cms_papersz = 0;
            this.cms_flag = 0;

            this.fileloadchk = 0;
        }

        /// <summary>
        /// Stores every argument in a field and then runs MMDReport. It returns true whenever
        /// MMDReport comes back. Because MMDReport catches its own per-pass errors, false is
        /// returned only when an exception escapes it, for example from the database calls in its
        /// catch block or its finally block.
        /// </summary>
        public bool Processor(string servername, string username, string password, string database, string folderpath, string cmsserver, string cmsusername, string cmspassword, string cmsauthen, string cmslogopath, int cmspapersz, int cmsflag, string cmswebservurl, string strcustomer, string struser, string strreportlogo, string strhostname, string strnetuser, string strnetpwd)
        {
            string ErrFunction = "Processor Main";
            try
            {

                this.strserver = servername;
                this.strusername = username;
                this.strpassword = password;
                this.strdatabase = database;
                this.strfdrpath = folderpath;

                this.cms_server = cmsserver;
                this.cms_username = cmsusername;
                this.cms_password = cmspassword;
                this.cms_authen = cmsauthen;
                this.cms_logopath = cmslogopath;
                this.cms_papersz = cmspapersz;
                this.cms_flag = cmsflag;
                this.cms_webservurl = cmswebservurl;

                this.str_customer = strcustomer;
                this.str_user = struser;
                this.str_reportlogo = strreportlogo;
                this.str_hostname = strhostname;
                this.str_netuser = strnetuser;
                this.str_netpwd = strnetpwd;
                MMDReport();

                return true;
            }
            catch (Exception exc)
            {
                this.EventWriter(exc.Message, ErrFunction);

                return false;
            }
        }

        /// <summary>
        /// For each row from MMD_Document_Fet_SP, it derives the report and logo file names, builds
        /// the request XML, and calls the chosen report service. If the reply contains ".pdf", it
        /// downloads or records the PDF path and marks the row 'P'; otherwise it marks the row 'E'.
        /// Reply text containing "DWE" is also written to the error log.
        /// </summary>
        public void MMDReport()
        {
            string Sqlcmd = "";
            string cmslink = "";
            string rptname = "";
            string stroupath = "";
            string pdfpath = "";
            printstatus = false;
            string ErrFunction = "MMD Report";
            this.k = 0;

            char[] splitchar = new char[] { '\\' };
            string strreport = "";
            string strretlogo = "";
            try
            {
                try
                {
                    this.sqlcon = new SqlConnection();
                    // Uses SQL Server login credentials taken from the settings file; this
                    // connection stays open for the whole pass and is shared with SqlWriter.
                    this.sqlcon.ConnectionString = "Data Source=" + this.strserver + ";Initial Catalog=" + this.strdatabase + ";User ID=" + this.strusername + ";Password=" + this.strpassword;
                    this.sqlcon.Open();

                    this.sqlmmdcmd = new SqlCommand("EXEC MMD_Document_Fet_SP", this.sqlcon);
                    // A CommandTimeout of 0 lets the fetch procedure run without an ADO.NET time
                    // limit.
                    this.sqlmmdcmd.CommandTimeout = 0;
                    this.sqlmmddtadapt = new SqlDataAdapter();
                    this.sqlmmddtadapt.SelectCommand = this.sqlmmdcmd;
                    this.dtmmdset = new DataSet();
                    sqlmmddtadapt.Fill(this.dtmmdset);

                    // Each row of the first result table is one document handled by the loop
                    // below.
                    this.rowcount1 = this.dtmmdset.Tables[0].Rows.Count;
                    if (this.dtmmdset.Tables.Count > 0)
                    {
                        for (int i = 0; i < this.rowcount1; i++)
                        {
                            this.printstatus = false;
                            // Direct casts throw on DBNull, which ends the whole pass through the
                            // catch below. DOCOU and REPORTLOGO go through Convert.ToString, which
                            // turns DBNull into an empty string instead.
                            strdocno = (string)this.dtmmdset.Tables[0].Rows[i]["DOCNO"];
                            strdocou = Convert.ToString(this.dtmmdset.Tables[0].Rows[i]["DOCOU"]);
                            strdoctype = (string)this.dtmmdset.Tables[0].Rows[i]["DOCTYPE"];
                            strmmdreportname = (string)this.dtmmdset.Tables[0].Rows[i]["REPORTNAME"];
                            stropt1 = (string)this.dtmmdset.Tables[0].Rows[i]["OPT1"];
                            stropt2 = (string)this.dtmmdset.Tables[0].Rows[i]["OPT2"];
                            strmmdreportlogo = Convert.ToString(this.dtmmdset.Tables[0].Rows[i]["REPORTLOGO"]);
                            strmmduniquekey = (Guid)this.dtmmdset.Tables[0].Rows[i]["UNIQUEKEY"];

                            stropt1 = stropt1.Trim();
                            stropt2 = stropt2.Trim();
                            // Main command
                            

                            string[] strlistperm = strmmdreportname.Split(splitchar);

                            // Keeps the last backslash-separated segment of the report path, or
                            // empty when that segment begins with ".rpt". For example,
                            // Reports\Sales\Invoice.rpt gives Invoice.rpt, and the Replace below
                            // turns it into Invoice.
                            foreach (string strpoint in strlistperm)
                            {
                                if (strpoint.IndexOf(".rpt") == 0)
                                {
                                    strreport = "";
                                }
                                else
                                {
                                    strreport = strpoint;
                                }
                            }
                            string strrptname = strreport;
                            strrptname = strrptname.Replace(".rpt", "");

                            // A row's own logo overrides the configured one. Because
                            // str_reportlogo is a field reduced to a bare file name, a later row
                            // with an empty REPORTLOGO reuses the previous row's logo name.
                            if (strmmdreportlogo != "")
                            {

                                str_reportlogo = strmmdreportlogo;

                            }

                            strretlogo = "";
                            // Applies the same last-segment rule to the logo: C:\Logos\main.bmp
                            // leaves main.bmp in str_reportlogo.
                            string[] strlogo = str_reportlogo.Split(splitchar);
                            foreach (string strlogopath in strlogo)
                            {
                                if (strlogopath.IndexOf(".bmp") == 0)
                                {
                                    strretlogo = "";
                                }
                                else
                                {
                                    strretlogo = strlogopath;
                                    str_reportlogo = strretlogo;
                                }
                            }
                            // This particular logo name is sent as an empty reportlogo parameter.
                            if (str_reportlogo == "reportlog.bmp")
                            {
                                str_reportlogo = "";
                            }

                            // A customer of "0" is sent as an empty SEGMENT_CODE; the field then
                            // stays empty for the rest of the pass.
                            if (str_customer == "0")
                            {
                                str_customer = "";
                            }
                            // The report name, document number, type, options and logo pass
                            // through SecurityElement.Escape, so quotes and angle brackets cannot
                            // break the attribute or element they sit in. The user, OU, customer,
                            // host name and GUID are inserted as they are. The stored procedure
                            // named in the request receives the guid, document number, type, both
                            // options, logo and OU.
                            this.dw_str = @"<ReportDataInput SchemaVersion='1.0.0.0'><ReportContext><USER_ID>" + str_user + @"</USER_ID><ROLE_ID>1</ROLE_ID><REPORT_NAME>" + SecurityElement.Escape(strrptname) + @"</REPORT_NAME><LANG_ID>1</LANG_ID><REPORT_TYPE>PDF</REPORT_TYPE><OU_ID>" + strdocou + @"</OU_ID><SEGMENT_CODE>" + str_customer + @"</SEGMENT_CODE><HOST_NAME>" + str_hostname + @"</HOST_NAME></ReportContext><ReportInformation ReportName='" + SecurityElement.Escape(strrptname) + @"'><ReportCustomization><Customization CustomizationType='ReportParameter' CustomName='reportlogo' CustomValue='D:\Program Files\VirtualWorks\iis\ExtUi\AutoMMD\reportlogo.bmp'/></ReportCustomization><ReportDataSource><RDBMSDataSource><StoredProcedure ProcedureName='command'><SPParameter ParamName='guid' ParamValue='" + strmmduniquekey + @"'/><SPParameter ParamName='documentno_in' ParamValue='" + SecurityElement.Escape(strdocno) + @"'/><SPParameter ParamName='doctype_in' ParamValue='" + SecurityElement.Escape(strdoctype) + @"'/><SPParameter ParamName='opt1_in' ParamValue='" + SecurityElement.Escape(stropt1) + @"'/><SPParameter ParamName='opt2_in' ParamValue='" + SecurityElement.Escape(stropt2) + @"'/><SPParameter ParamName='reportlogo' ParamValue='" + SecurityElement.Escape(str_reportlogo) + @"'/><SPParameter ParamName='ctxt_ouinstance_in' ParamValue='" + strdocou + @"'/></StoredProcedure></RDBMSDataSource></ReportDataSource></ReportInformation></ReportDataInput>";
                            // Counts the requests built in this pass.
                            this.k++;
                            this.CreateLog(dw_str, ErrFunction);
                            // Flag 1 calls the SOAP report service at the configured URL and
                            // prefixes its reply with "http:". Flag 2 calls the other report
                            // service, and its reply gets no prefix.
                            if (this.cms_flag == 1)
                            {
                                DwGenerateReportService clsws = new DwGenerateReportService();
                                clsws.Url = this.cms_webservurl;

                                cmslink = clsws.GenerateReport(dw_str);
                                cmslink = "http:" + cmslink;
                            }
                            else
                                if (this.cms_flag == 2)
                                {
                                    ///For ERES  
                                    DWErReportService clsreser = new DWErReportService();
                                    cmslink = clsreser.GenerateRESReport(dw_str);
                                }

                            CreateLog(cmslink, ErrFunction);
                            // Removes the OUTPUTXML/ROW/REPORTPATH wrapper and the CDATA markers,
                            // then adds a leading backslash. The first Replace matches only the
                            // "http:"-prefixed flag 1 reply, so a flag 2 reply keeps its opening
                            // wrapper after the backslash. That leftover is why the flag 2 branch
                            // below strips "\<OUTPUTXML><ROW><REPORTPATH>".
                            cmslink = cmslink.Replace("http:<OUTPUTXML><ROW><REPORTPATH>", "");
                            cmslink = cmslink.Replace("</REPORTPATH></ROW></OUTPUTXML>", "");
                            cmslink = cmslink.Replace("<![CDATA[\\", "");
                            cmslink = cmslink.Replace("]]>", "");
                            cmslink = cmslink.Replace("\\admin_", "admin_");
                            cmslink = "\\" + cmslink;

                            // Any ".pdf" in the reply counts as success, so printstatus is set
                            // before the download is attempted.
                            if (cmslink.IndexOf(".pdf") != -1)
                            {
                                this.printstatus = true;
                                rptname = "";
                                string[] strcmslink = cmslink.Split(splitchar);
                                // The last segment of the returned path becomes the local file
                                // name.
                                foreach (string strlink in strcmslink)
                                {
                                    if (strlink.IndexOf(".pdf") == 0)
                                    {
                                        rptname = "";
                                    }
                                    else
                                    {
                                        rptname = strlink;
                                    }
                                }
                                if (this.cms_flag == 1)
                                {
                                    // This folderpath is the field set from the startup folder in
                                    // the constructor, not the folder argument given to Processor,
                                    // which goes to strfdrpath.
                                    stroupath = folderpath + "\\ReportFiles\\" + rptname;
                                    // On a download error, DownloadFiles has already marked the
                                    // row 'E' and logged it, so continue skips the 'P' update for
                                    // this row.
                                    if (DownloadFiles(cmslink, stroupath) < 0) continue;
                                    pdfpath = folderpath + "\\ReportFiles\\" + rptname;
                                    CreateLog(stroupath, ErrFunction);
                                }
                                if (this.cms_flag == 2)
                                {
                                    pdfpath = cmslink.Replace("\\<OUTPUTXML><ROW><REPORTPATH>", "");
                                }

                                // This ExecuteSP overload rethrows on failure, which sends control
                                // to the catch below and leaves the remaining rows for a later
                                // pass.
                                Sqlcmd = "EXEC MMD_PRINTDOCUMENT_SETUP @p0,@p1,@p2,@p3,@p4,@p5,@p6,0";
                                ///For Sql Server
                                ExecuteSP(Sqlcmd, SqlParameters(this.strdocno, this.strdocou, this.strdoctype, stropt1, stropt2, pdfpath, this.strmmduniquekey));
                            }
                            // The error text is unwrapped and its single quotes are removed before
                            // logging. strmmdprinter is not assigned here, so SqlParameters sends
                            // it as an empty string.
                            if (cmslink.IndexOf("DWE") != -1)
                            {
                                cmslink = cmslink.Replace("<OUTPUTXML><ROW><DWERROR>", "");
                                cmslink = cmslink.Replace("</DWERROR></ROW></OUTPUTXML>", "");
                                cmslink = cmslink.Replace("'", "");
                                Sqlcmd = "EXEC MMD_ERRORLOG_SP @p0,@p1,@p2,@p3,@p4,@p5,0";

                                SqlWriter(Sqlcmd, SqlParameters(this.strdocno, this.strdocou, this.strdoctype, this.strmmdprinter, this.strmmdreportname, cmslink));
                            }
                            // 'P' marks a row whose reply held a PDF path; 'E' marks any other
                            // reply.
                            if (this.printstatus == true)
                            {
                                Sqlcmd = "EXEC MMD_DOCLOG_UPDATE_SP @p0,@p1,@p2,'P',@p3,0";
                                SqlWriter(Sqlcmd, SqlParameters(this.strdocno, this.strdocou, this.strdoctype, this.strmmduniquekey));
                            }
                            else
                            {
                                Sqlcmd = "EXEC MMD_DOCLOG_UPDATE_SP @p0,@p1,@p2,'E',@p3,0";
                                SqlWriter(Sqlcmd, SqlParameters(this.strdocno, this.strdocou, this.strdoctype, this.strmmduniquekey));

                            }
                        }
                    }
                }
                catch (Exception exc)
                {
                    // Any exception stops the loop. The row fields still hold the last row read,
                    // or are null (sent as empty strings) if the failure came before the first
                    // row, and that row is marked 'E' with the exception text.
                    this.EventWriter(exc.Message, ErrFunction);
                    Sqlcmd = "EXEC MMD_DOCLOG_UPDATE_SP @p0,@p1,@p2,'E',@p3,0";
                    SqlWriter(Sqlcmd, SqlParameters(this.strdocno, this.strdocou, this.strdoctype, this.strmmduniquekey));
                    Sqlcmd = "EXEC MMD_ERRORLOG_SP @p0,@p1,@p2,@p3,@p4,@p5,0";

                    SqlWriter(Sqlcmd, SqlParameters(this.strdocno, this.strdocou, this.strdoctype, this.strmmdprinter, this.strmmdreportname, exc.Message));
                }
            }
            finally
            {
                // Releases the ADO.NET objects created for this pass and closes the shared
                // connection.
                if (this.dtmmdset != null) this.dtmmdset.Dispose();
                if (this.sqlmmddtadapt != null) this.sqlmmddtadapt.Dispose();
                if (this.sqlmmdcmd != null) this.sqlmmdcmd.Dispose();
                this.sqlcon.Close();
                this.sqlcon.Dispose();
            }
        }

        /// <summary>
        /// Writes under the same event source and in the same format as the service's own
        /// EventWriter.
        /// </summary>
        public void EventWriter(string Errmessage, string ErrFunction)
        {
            EventLog myEventLog = new EventLog();
            myEventLog.Source = "MMD AutoPrint Tool Error";
            myEventLog.WriteEntry(Errmessage + ":" + ErrFunction, EventLogEntryType.Error);
            myEventLog.Close();
            myEventLog.Dispose();
        }
        /// <summary>
        /// Runs on sqlcon, so it only works while MMDReport holds that connection open.
        /// </summary>
        public void SqlWriter(string Sqlquery)
        {
            SqlCommand cmdSql = new SqlCommand(Sqlquery, this.sqlcon);
            cmdSql.ExecuteNonQuery();
            cmdSql.Dispose();
        }

        /// <summary>
        /// Parameterized form used for every status and error-log call in this class; it shares
        /// sqlcon like the overload above.
        /// </summary>
        private void SqlWriter(string Sqlquery, SqlParameter[] parameters)
        {
            SqlCommand cmdSql = new SqlCommand(Sqlquery, this.sqlcon);
            cmdSql.Parameters.AddRange(parameters);
            cmdSql.ExecuteNonQuery();
            cmdSql.Dispose();
        }

        //this function builds positional parameters @p0, @p1, ... for the stored procedure calls
        private SqlParameter[] SqlParameters(params object[] values)
        {
            SqlParameter[] parameters = new SqlParameter[values.Length];
            for (int i = 0; i < values.Length; i++)
            {
                // Names follow position, so the i-th value binds to @pi in the command text; four
                // values give @p0 to @p3, matching the placeholders of MMD_DOCLOG_UPDATE_SP. Null
                // becomes an empty string, and every other value, including a Guid, is sent as its
                // ToString text.
                parameters[i] = new SqlParameter("@p" + i, values[i] == null ? "" : values[i].ToString());
            }
            return parameters;
        }

        //this function is used to execute the stored proceduere in MSSQL database
        public void ExecuteSP(string Sqlquery)
        {
            // Opens its own connection for each call. Errors during execution are logged and not
            // rethrown, so the caller carries on.
            SqlConnection sqlconection = new SqlConnection();
            SqlCommand cmdSql;
            sqlconection.ConnectionString = "Data Source=" + this.strserver + ";Initial Catalog=" + this.strdatabase + ";User ID=" + this.strusername + ";Password=" + this.strpassword;
            sqlconection.Open();
            cmdSql = new SqlCommand(Sqlquery, sqlconection);
            try
            {

                cmdSql.ExecuteNonQuery();

                cmdSql.Dispose();
                sqlconection.Dispose();
            }

            catch (Exception exc)
            {
                sqlconection.Dispose();
                EventWriter(exc.Message,  "execute sp");
            }
        }

        /// <summary>
        /// Same as the overload above, but binds the given parameters and rethrows after logging,
        /// so the caller's catch sees the failure.
        /// </summary>
        private void ExecuteSP(string Sqlquery, SqlParameter[] parameters)
        {
            SqlConnection sqlconection = new SqlConnection();
            SqlCommand cmdSql;
            sqlconection.ConnectionString = "Data Source=" + this.strserver + ";Initial Catalog=" + this.strdatabase + ";User ID=" + this.strusername + ";Password=" + this.strpassword;
            sqlconection.Open();
            cmdSql = new SqlCommand(Sqlquery, sqlconection);
            cmdSql.Parameters.AddRange(parameters);
            try
            {

                cmdSql.ExecuteNonQuery();

                cmdSql.Dispose();
                sqlconection.Dispose();
            }

            catch (Exception exc)
            {
                sqlconection.Dispose();
                EventWriter(exc.Message, "execute sp");
                throw;
            }
        }



        //this function is used to download the pdf to specific folder (used only within MMD) 
        public static void Download(string strURLFileandPath, string strFileSaveFileandPath, string tempstr)
        {
            // Each backslash becomes a double forward slash before the string is parsed as an
            // absolute Uri.
            strURLFileandPath = strURLFileandPath.Replace("\\", "//");
            using (WebClient webclient = new WebClient())
            {
                webclient.DownloadFile(new Uri(strURLFileandPath, UriKind.Absolute), strFileSaveFileandPath);
            }
        }

        //this function is used to download the pdf to specific folder (used only within MMD) 
        public int DownloadFiles(string __remoteFilename, string __localFilename)
        {
            // The remote path is logged as the message and the local path as the source.
            CreateLog(__remoteFilename, __localFilename);
            int bytesProcessed = 0;
            string ErrFunction = "PDF_Download";
            string Sqlcmd = "";


            Stream remoteStream = null;
            Stream localStream = null;
            WebResponse response = null;
            try
            {
                // create a request to the file we are downloading
                WebRequest request = WebRequest.Create(__remoteFilename);
                // Credentials come from the last two lines of the settings file.
                request.Credentials =
                new NetworkCredential(str_netuser, str_netpwd);

                if (request != null)
                {
                    // fetch the response from the server
                    response = request.GetResponse();

                    if (response != null)
                    {
                        remoteStream = response.GetResponseStream();
                        localStream = File.Create(__localFilename);
                        // Copies in 1 KB chunks until Read returns 0. The return value is the
                        // total byte count, so an empty response returns 0, which MMDReport treats
                        // as success because it only checks for a value below 0.
                        byte[] buffer = new byte[1024];
                        int bytesRead;
                        do
                        {
                            // read from the file
                            bytesRead = remoteStream.Read(buffer, 0, buffer.Length);

                            // file it to disk
                            localStream.Write(buffer, 0, bytesRead);

                            // track the process of the download
                            bytesProcessed += bytesRead;
                        } while (bytesRead > 0);
                    }

                }
            }
            catch (Exception exc)
            {
                // Marks the current document 'E' and logs the error on the shared connection. It
                // then returns -1 so MMDReport skips this row.
                EventWriter(exc.Message, ErrFunction);
                Sqlcmd = "EXEC MMD_DOCLOG_UPDATE_SP @p0,@p1,@p2,'E',@p3,0";
                SqlWriter(Sqlcmd, SqlParameters(this.strdocno, this.strdocou, this.strdoctype, this.strmmduniquekey));
                Sqlcmd = "EXEC MMD_ERRORLOG_SP @p0,@p1,@p2,@p3,@p4,@p5,0";

                SqlWriter(Sqlcmd, SqlParameters(this.strdocno, this.strdocou, this.strdoctype, this.strmmdprinter, this.strmmdreportname, exc.Message));
                bytesProcessed = -1;
            }
            finally
            {
                // Closes the response and both streams whether or not the copy finished.
                if (response != null) response.Close();
                if (remoteStream != null) remoteStream.Close();
                if (localStream != null) localStream.Close();
            }

            return bytesProcessed;
        }


        // the following file is used to downlaod the file to specific folder
        public static void pdfdownload(string strURLFileandPath, string strFileSaveFileandPath)
        {
            // Reads the whole response into memory before writing it. The buffer starts at 100000
            // bytes; when it fills, it doubles to 200000, leaving 100000 free, and this repeats
            // until Read returns 0.
            strURLFileandPath = strURLFileandPath.Replace("\\", "//");

            //Create a WebRequest to get the file
            HttpWebRequest fileReq = (HttpWebRequest)WebRequest.Create(strURLFileandPath);

            //Create a response for this request
            HttpWebResponse fileResp = (HttpWebResponse)fileReq.GetResponse();

            //Get the Stream returned from the response
            Stream stream = fileResp.GetResponseStream();

            // Buffer that receives the file
            byte[] buffer = new Byte[100000];

            int dataToRead = buffer.Length;
            int bytesRead = 0;

            while (dataToRead > 0)
            {
                //Read the data in buffer
                int lenghtRead = stream.Read(buffer, bytesRead, dataToRead);

                if (lenghtRead == 0) break;
                bytesRead = bytesRead + lenghtRead;
                dataToRead = dataToRead - lenghtRead;
                if (dataToRead == 0) { Array.Resize(ref buffer, buffer.Length * 2); dataToRead = buffer.Length - bytesRead; }
            }

            FileStream localStream = new FileStream(strFileSaveFileandPath, FileMode.Create, FileAccess.Write);
            localStream.Write(buffer, 0, bytesRead);
            stream.Close();
            localStream.Close();
        }

        //this function is used to print the pdf(download) present in the specific local folder
        public void PrintDocument(string fileName, string printerName)
        {
            // Nothing happens when the file is missing. Otherwise the shell's PrintTo verb is run
            // with the quoted printer name, without waiting, so printstatus only means the process
            // started.
            string ErrFunction = "PrintDocument";
            if (File.Exists(fileName))
            {
                try
                {
                    Process printprocess = new Process();

                    printprocess.StartInfo.FileName = fileName;
                    printprocess.StartInfo.Verb = "PrintTo";
                    printprocess.StartInfo.UseShellExecute = true;
                    printprocess.StartInfo.CreateNoWindow = true;
                    printprocess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    printprocess.StartInfo.Arguments = "\"" + printerName + "\"";
                    printprocess.Start();
                    printprocess.EnableRaisingEvents = true;

                    printprocess.Close();

                    printstatus = true;

                }
                catch (Exception exc)
                {
                    printstatus = false;
                    this.EventWriter(exc.Message, ErrFunction);
                }
            }
        }

        //this function is used to create the log file for report generation webservice
        public void CreateLog(string error, string function)
        {
            // Takes the static mutex, then the lock, and appends an entry with the source,
            // message, current document number and time to a daily file named month-day-year under
            // AppLog in the base directory.
            mutex.WaitOne();
            StreamWriter w = null;
            try
            {

                lock (locker)
                {

                    string logFileFolder = Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "AppLog\\");
                    string logFileName = System.DateTime.Now.ToString("MM-dd-yyyy") + ".txt";
                    string logFullPath = logFileFolder + logFileName;



                    FileStream fss;

                    if (!Directory.Exists(logFileFolder))
                    {
                        Directory.CreateDirectory(logFileFolder);
                    }
                    if (!File.Exists(logFullPath))
                    {

                        fss = new FileStream(logFullPath, FileMode.OpenOrCreate, FileAccess.ReadWrite);
                        fss.Close();
                    }


                    FileStream f = new FileStream(logFullPath, FileMode.Append, FileAccess.Write);
                    w = new StreamWriter(f);

                    var builder = new System.Text.StringBuilder();
                    builder.AppendLine("Source  : " + function);
                    builder.AppendLine("Message : " + error);
                    builder.AppendLine("Message : " + this.strdocno);
                    builder.AppendLine("DateTime: " + DateTime.Now.ToString("dd-MMM-yyyy HH:mm:ss tt ")); builder.AppendLine("-------------------------------------------------------------------");
                    w.WriteLine(builder);
                }
            }
            finally
            {
                if (w != null) w.Close();
                // Releasing the mutex in finally keeps a failed write from blocking later
                // CreateLog calls.
                mutex.ReleaseMutex();
            }
        }

        //this is the extra function that is used to print the pdf in local system
        public void printpdf(string path)
        {
            try
            {
                // Uses the shell's Print verb with strmmdprinter as the argument and waits at most
                // 5000 ms for the process to exit.
                System.Diagnostics.Process p = new System.Diagnostics.Process();
                p.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                p.StartInfo.UseShellExecute = true;
                p.StartInfo.FileName = path;
                p.StartInfo.Verb = "Print";
                p.StartInfo.CreateNoWindow = true;
                p.StartInfo.Arguments = this.strmmdprinter;
                p.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                p.Start();
                p.WaitForExit(5000);

                p.Close();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
