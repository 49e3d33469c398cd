-- DW/ER report library: the tables that DwErReportBO queries and the two procedures that getRuntimeDetail calls.
CREATE TABLE dw_datasource (
    datasource_id        int            NOT NULL PRIMARY KEY,
    datasource_name      nvarchar(60)   NOT NULL,
    datasource_type      int            NOT NULL,
    provider             nvarchar(60)   NULL,
    port_no              nvarchar(10)   NULL,
    server_name          nvarchar(128)  NULL,
    database_name        nvarchar(128)  NULL,
    userid               nvarchar(60)   NULL,
    user_password        nvarchar(255)  NULL   -- encrypted as DwEncryptUtilBO.encrypt does
);
GO
CREATE TABLE dw_report (
    report_id            numeric(10,0)  NOT NULL PRIMARY KEY,
    datasource_id        int            NULL,
    report_metadata      nvarchar(4000) NULL,
    report_runtime_xml   nvarchar(4000) NULL,   -- <REPORT_RUNTIME_XML> that the ER engine runs
    format_flag          nvarchar(10)   NULL,
    subreport_concat     nvarchar(10)   NULL,
    subreport_engine_xml nvarchar(4000) NULL
);
GO
CREATE TABLE dw_report_lang (
    report_id            numeric(10,0)  NOT NULL,
    lang_id              int            NOT NULL,
    report_name          nvarchar(255)  NOT NULL
);
GO
CREATE TABLE dw_rs_sheet_map (
    report_id            numeric(10,0)  NOT NULL,
    sheet_no             int            NOT NULL,
    category             nvarchar(60)   NOT NULL,
    disp_value           nvarchar(60)   NULL
);
GO
CREATE TABLE dw_rs_sp_lang (
    category_name        nvarchar(60)   NOT NULL,
    lang_id              int            NOT NULL,
    mode                 nvarchar(10)   NULL
);
GO
CREATE TABLE dw_er_Page_settings (
    paper_size_name      nvarchar(60)   NOT NULL,
    width_in_pixels      int            NOT NULL,
    height_in_pixels     int            NOT NULL
);
GO
CREATE TABLE dw_user_info (
    user_id              nvarchar(30)   NOT NULL,
    customer_id          nvarchar(30)   NULL
);
GO
CREATE TABLE dw_user_info_lang (
    user_id              nvarchar(30)   NOT NULL,
    lang_id              int            NOT NULL,
    user_name            nvarchar(100)  NULL
);
GO
CREATE PROCEDURE dw_rs_get_datasource_type
    @a_i_lang_id int, @a_n_report_id numeric(10,0),
    @a_n_error_id numeric(10,0) OUTPUT, @a_i_error_type int OUTPUT, @a_s_error_desc varchar(2000) OUTPUT
AS
    SELECT ds.datasource_type DATASOURCE_TYPE
    FROM dw_report rep INNER JOIN dw_datasource ds ON ds.datasource_id = rep.datasource_id
    WHERE rep.report_id = @a_n_report_id;
    SET @a_n_error_id = 0;
    SET @a_i_error_type = 0;
    SET @a_s_error_desc = '';
GO
CREATE PROCEDURE dw_rs_runtime_dtl_rtr
    @a_s_user_id varchar(30), @a_n_role_id numeric(10,0), @a_n_ou_id numeric(10,0), @a_s_segment_code varchar(100),
    @a_n_report_id numeric(10,0), @a_s_report_name varchar(255), @a_i_report_lang_id int, @a_i_sheet_no int,
    @a_s_partner_name varchar(50),
    @a_n_error_id numeric(10,0) OUTPUT, @a_i_error_type int OUTPUT, @a_s_error_desc varchar(1000) OUTPUT
AS
    SELECT rep.report_runtime_xml REPORT_RUNTIME_XML, ds.datasource_id DATASOURCE_ID, ds.datasource_name DATASOURCE_NAME,
           ds.provider PROVIDER, ds.port_no PORT_NO, ds.server_name SERVER_NAME, ds.database_name DATABASE_NAME,
           ds.userid USERID, ds.user_password USER_PASSWORD, isnull(rep.format_flag, '') FORMAT_FLAG,
           isnull(rep.subreport_concat, '') SUBREPORT_CONCAT, isnull(rep.subreport_engine_xml, '') SUBREPORT_ENGINE_XML
    FROM dw_report rep INNER JOIN dw_datasource ds ON ds.datasource_id = rep.datasource_id
    WHERE rep.report_id = @a_n_report_id;
    SET @a_n_error_id = 0;
    SET @a_i_error_type = 0;
    SET @a_s_error_desc = '';
GO
