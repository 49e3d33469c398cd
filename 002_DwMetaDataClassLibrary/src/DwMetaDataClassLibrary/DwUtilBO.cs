/*
 * Static helpers for the running program: scanning XML for key/value attributes, editing its own
 * appSettings, reading, writing and deleting text files, and starting an external process. The
 * three appSettings editors open the executable's configuration, change it, then go through
 * saveAppSettings. That method saves the file and forces the next ConfigurationManager read to
 * load it again. The file helpers share one way of joining a folder and a file name after
 * resolving the folder to a full path.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Xml;
using System.Data.Odbc;
using System.Data.OleDb;
using System.IO;
using System.Diagnostics;

namespace com.norvano.dw.Application.BusinessObjects.Util
{
    public class DwUtilBO
    {
        #region Delcarations
        public const string M_STR_ELEMENT = "Element";
        public const string M_STR_TEXT = "Text";
        public const string M_STR_STRINGLEN = "string-length";
        private const string STR_CLASS_NAME = "DwUtilBO";
        private const string STR_ENTER_NAME = "Enter";
        private const string STR_EXIT_NAME = "Exit";
        private const string STR_EXCEPTION = "Exception";
        public static System.Xml.XmlDataDocument docDenominations = null;

        private const string STR_SMTP_SEVER = "SMTP_SERVER";
        #endregion
        public static String getAttributeValue(System.Xml.XmlTextReader objTxtRdr, String a_strKey)
        {
            // Returns "" when no element matches. The reader is read to its end, so when several
            // elements share the key the last one wins, and the reader is closed once reading
            // finishes.
            String strValue = "";

            while (objTxtRdr.Read())
            {
                if (objTxtRdr.NodeType == System.Xml.XmlNodeType.Element)
                {
                    if (objTxtRdr.HasAttributes)
                    {
                        if (objTxtRdr.GetAttribute("key") == a_strKey)
                        {
                            strValue = objTxtRdr.GetAttribute("value");
                        }
                    }
                }
            }
            objTxtRdr.Close();
            return strValue;
        }


        public static void UpdateAppSettingValue(String a_strKey, String a_strValue)
        {
            try
            {
                Configuration objConfig = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                // The key must already exist: otherwise Settings[a_strKey] is null and the
                // assignment throws NullReferenceException.
                objConfig.AppSettings.Settings[a_strKey].Value = a_strValue;
                saveAppSettings(objConfig, ConfigurationSaveMode.Modified);
            }
            catch (System.Exception excep)
            {
                throw excep;
            }
        }
        public static void AddAppSettingKey(String a_strKey, String a_strValue)
        {
            try
            {
                Configuration objConfig = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                objConfig.AppSettings.Settings.Add(a_strKey, a_strValue);
                saveAppSettings(objConfig, ConfigurationSaveMode.Modified);
            }
            catch (System.Exception excep)
            {
                throw excep;
            }
        }
        public static void RemoveAppSettingKey(String a_strKey)
        {
            try
            {
                Configuration objConfig = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                objConfig.AppSettings.Settings.Remove(a_strKey);
                // Full mode is used here so the removal is written out; see saveAppSettings.
                saveAppSettings(objConfig, ConfigurationSaveMode.Full);
            }
            catch (System.Exception excep)
            {
                throw excep;
            }
        }
        /// <summary>
        /// Saves the program's .config and has its appSettings read anew.
        /// Mono's RefreshSection keeps its cached configuration (and sees a removal only in a full save): it is dropped here.
        /// </summary>
        private static void saveAppSettings(Configuration a_objConfig, ConfigurationSaveMode a_saveMode)
        {
            a_objConfig.Save(a_saveMode);
            ConfigurationManager.RefreshSection("appSettings");
            // The private static configSystem field and its cfg field are looked up by reflection.
            // Each step checks for null, so where either field is absent only RefreshSection takes
            // effect.
            System.Reflection.FieldInfo objField = typeof(ConfigurationManager).GetField("configSystem", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
            object objConfigSystem = objField != null ? objField.GetValue(null) : null;
            objField = objConfigSystem != null ? objConfigSystem.GetType().GetField("cfg", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance) : null;
            if (objField != null) objField.SetValue(objConfigSystem, null);
        }
		/// <summary>
		/// This function will save the file unless it already exists
		/// </summary>
		/// <param name="a_strFolderPath">Folder Path</param>
		/// <param name="a_strFileName">File Name</param>
		/// <param name="a_strFileContent">File Content</param>
		public static void saveFile(string a_strFolderPath, string a_strFileName, string a_strFileContent)
		{
			StreamWriter objSw = null;
			try
			{
				String strPath;

				// GetFullPath resolves a relative folder against the current directory before the
				// file name is joined.
				a_strFolderPath = Path.GetFullPath(a_strFolderPath);

				// Example: "C:\out\" gives "C:\out\a.txt", while "C:\out" gets
				// Path.DirectorySeparatorChar inserted before "a.txt".
				if (String.Equals(a_strFolderPath.Substring(a_strFolderPath.Length - 1), "\\"))
					strPath = a_strFolderPath + a_strFileName;
				else
					strPath = a_strFolderPath + Path.DirectorySeparatorChar + a_strFileName;

				if (File.Exists(strPath))
				{
					// An existing file is left untouched and nothing is written; no error is
					// raised.
					return;
				}

				objSw = File.CreateText(strPath);
                // WriteLine adds a line terminator after the content.
                objSw.WriteLine(a_strFileContent);
				objSw.Close();

			} catch(Exception excep)
			{
				throw excep;
			} finally {
				// Close is called again here to release the file if writing threw; a second Close
				// on an already closed writer has no effect.
				if (objSw != null) objSw.Close();
				objSw = null;
			}
		}

		/// <summary>
		/// This function will readfile
		/// </summary>
		/// <param name="a_strFolderPath">Folder Path</param>
		/// <param name="a_strFileName">File Name</param>
		/// <returns>The file content</returns>
		public static String readFile(String a_strFolderPath, String a_strFileName)
		{
			StreamReader objSr = null;
			try
			{
				String strPath;

				a_strFolderPath = Path.GetFullPath(a_strFolderPath);

				if (String.Equals(a_strFolderPath.Substring(a_strFolderPath.Length - 1), "\\"))
					strPath = a_strFolderPath + a_strFileName;
				else
					strPath = a_strFolderPath + Path.DirectorySeparatorChar + a_strFileName;

				// OpenText reads the file as UTF-8; a missing file throws FileNotFoundException.
				objSr = File.OpenText(strPath);
				String strFileContent = objSr.ReadToEnd();
				objSr.Close();

				return strFileContent;
			} catch(Exception excep)
			{
				throw excep;
			} finally {
				if (objSr != null) objSr.Close();
			}
		}
		public static void deleteFile(String a_strFolderPath, String a_strFileName)
		{
			try
			{
				String strPath;

				a_strFolderPath = Path.GetFullPath(a_strFolderPath);

				if (String.Equals(a_strFolderPath.Substring(a_strFolderPath.Length - 1), "\\"))
					strPath = a_strFolderPath + a_strFileName;
				else
					strPath = a_strFolderPath + Path.DirectorySeparatorChar + a_strFileName;

				// File.Delete raises no error when the file does not exist.
				File.Delete(strPath);
			} catch(Exception excep)
			{
				throw excep;
			}
		}
		public static void executeProcess(String a_strExecutablePath, String a_strExecutableName, String a_strArguments)
		{
			try
			{
				Process p = new Process();
                // Formatting with "{0}" returns the same text, or an empty string for null.
                a_strExecutablePath = String.Format("{0}", a_strExecutablePath);
				p.StartInfo.WorkingDirectory = a_strExecutablePath;
				// With EnableRaisingEvents off, no Exited event fires.
				p.EnableRaisingEvents = false;
				p.StartInfo.FileName = a_strExecutableName;
				p.StartInfo.Arguments = a_strArguments;
				// Start returns once the process is launched; this method neither waits for it to
				// exit nor reads its output, and the Process object is not kept.
				p.Start();
			}
			catch (Exception excep)
			{
				throw excep;
			}
		}
    }
}
