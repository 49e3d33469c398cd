-- MMD AutoPrint: the document tables and the four procedures that the service calls.
-- A document is pending while its status is 'N'; MMD_DOCLOG_UPDATE_SP sets 'P' (printed) or 'E' (error).
CREATE TABLE MMD_DOCUMENT (
    docno       nvarchar(40)     NOT NULL,
    docou       int              NOT NULL,
    doctype     nvarchar(40)     NOT NULL,
    reportname  nvarchar(255)    NOT NULL,
    opt1        nvarchar(100)    NOT NULL DEFAULT '',
    opt2        nvarchar(100)    NOT NULL DEFAULT '',
    reportlogo  nvarchar(255)    NULL,
    uniquekey   uniqueidentifier NOT NULL,
    status      char(1)          NOT NULL DEFAULT 'N'
);
GO
CREATE TABLE MMD_PRINTDOCUMENT (
    docno       nvarchar(40)     NOT NULL,
    docou       int              NOT NULL,
    doctype     nvarchar(40)     NOT NULL,
    opt1        nvarchar(100)    NULL,
    opt2        nvarchar(100)    NULL,
    pdfpath     nvarchar(1000)   NULL,
    uniquekey   uniqueidentifier NULL,
    flag        int              NULL
);
GO
CREATE TABLE MMD_ERRORLOG (
    docno       nvarchar(40)     NULL,
    docou       nvarchar(40)     NULL,
    doctype     nvarchar(40)     NULL,
    printer     nvarchar(255)    NULL,
    reportname  nvarchar(255)    NULL,
    message     nvarchar(4000)   NULL,
    flag        int              NULL
);
GO
CREATE PROCEDURE MMD_Document_Fet_SP
AS
    SELECT docno DOCNO, docou DOCOU, doctype DOCTYPE, reportname REPORTNAME, opt1 OPT1, opt2 OPT2,
           reportlogo REPORTLOGO, uniquekey UNIQUEKEY
    FROM MMD_DOCUMENT
    WHERE status = 'N'
    ORDER BY docno;
GO
CREATE PROCEDURE MMD_PRINTDOCUMENT_SETUP
    @docno nvarchar(40), @docou int, @doctype nvarchar(40), @opt1 nvarchar(100), @opt2 nvarchar(100),
    @pdfpath nvarchar(1000), @uniquekey uniqueidentifier, @flag int
AS
    INSERT INTO MMD_PRINTDOCUMENT (docno, docou, doctype, opt1, opt2, pdfpath, uniquekey, flag)
    VALUES (@docno, @docou, @doctype, @opt1, @opt2, @pdfpath, @uniquekey, @flag);
GO
CREATE PROCEDURE MMD_ERRORLOG_SP
    @docno nvarchar(40), @docou nvarchar(40), @doctype nvarchar(40), @printer nvarchar(255),
    @reportname nvarchar(255), @message nvarchar(4000), @flag int
AS
    INSERT INTO MMD_ERRORLOG (docno, docou, doctype, printer, reportname, message, flag)
    VALUES (@docno, @docou, @doctype, @printer, @reportname, @message, @flag);
GO
CREATE PROCEDURE MMD_DOCLOG_UPDATE_SP
    @docno nvarchar(40), @docou int, @doctype nvarchar(40), @status char(1), @uniquekey uniqueidentifier, @flag int
AS
    UPDATE MMD_DOCUMENT SET status = @status
    WHERE docno = @docno AND docou = @docou AND doctype = @doctype AND uniquekey = @uniquekey;
GO
