-- Sample reports for the example and the service on this machine: 'invoice' runs through the ER engine
-- (ER_RT##), 'invoice_xml' is an XML-data-source report (sheet MODE 3, REPORT_MODE 2: ER_WS## and RDW Desktop).
-- USER_PASSWORD is DwEncryptUtilBO.encrypt("AutoPrint1").
INSERT INTO dw_datasource (datasource_id, datasource_name, datasource_type, provider, port_no, server_name, database_name, userid, user_password)
VALUES (1, 'ERP', 1, 'SQLOLEDB', '1433', '127.0.0.1', 'MMD', 'sa', '4B4a8PTAV7FDGa7+LWmMyT7F7CZmJWY2BlOTqLeL5UM=');

INSERT INTO dw_report (report_id, datasource_id, report_metadata, report_runtime_xml)
VALUES (100, 1, '<ReportMetadata ReportName="invoice"><Parameter Name="documentno_in" Type="STRING"/><Parameter Name="doctype_in" Type="STRING"/></ReportMetadata>',
'<REPORT_RUNTIME_XML><ROW><USER_ID/><ROLE_ID/><OU_ID/><REPORT_ID/><REPORT_NAME/><LANG_ID/></ROW><DATASOURCE><DATASOURCE_ID/><DATASOURCE_NAME/><PROVIDER/><SERVER/><DATABASE/><USERID/><PORT_NO/><USER_PASSWORD/></DATASOURCE><SHEET><SHEET_NO>1</SHEET_NO><SHEET_NAME>Invoice</SHEET_NAME><SP_PARAMS_LIST><SP><SPNAME>command</SPNAME><PARAM><COLUMN_NAME>guid</COLUMN_NAME><VALUE/></PARAM><PARAM><COLUMN_NAME>documentno_in</COLUMN_NAME><VALUE/></PARAM><PARAM><COLUMN_NAME>doctype_in</COLUMN_NAME><VALUE/></PARAM><PARAM><COLUMN_NAME>opt1_in</COLUMN_NAME><VALUE/></PARAM><PARAM><COLUMN_NAME>opt2_in</COLUMN_NAME><VALUE/></PARAM><PARAM><COLUMN_NAME>ctxt_ouinstance_in</COLUMN_NAME><VALUE/></PARAM></SP></SP_PARAMS_LIST></SHEET><OUTPUT_FILE/><REPORT_GEN_PATH/></REPORT_RUNTIME_XML>');
INSERT INTO dw_report_lang (report_id, lang_id, report_name) VALUES (100, 1, 'invoice');
INSERT INTO dw_rs_sheet_map (report_id, sheet_no, category, disp_value) VALUES (100, 1, 'SP_REPORT', '1');
INSERT INTO dw_rs_sp_lang (category_name, lang_id, mode) VALUES ('SP_REPORT', 1, '1');

INSERT INTO dw_report (report_id, datasource_id, report_runtime_xml)
SELECT 200, 1, replace(report_runtime_xml, 'Invoice', 'InvoiceXml') FROM dw_report WHERE report_id = 100;
INSERT INTO dw_report_lang (report_id, lang_id, report_name) VALUES (200, 1, 'invoice_xml');
INSERT INTO dw_rs_sheet_map (report_id, sheet_no, category, disp_value) VALUES (200, 1, 'XML_REPORT', '3');
INSERT INTO dw_rs_sp_lang (category_name, lang_id, mode) VALUES ('XML_REPORT', 1, '2');

INSERT INTO dw_user_info (user_id, customer_id) VALUES ('admin', '1');
INSERT INTO dw_user_info_lang (user_id, lang_id, user_name) VALUES ('admin', 1, 'Administrator');
GO
