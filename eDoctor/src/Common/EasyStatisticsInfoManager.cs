/*
 * Keeps usage statistics in one encrypted text file, InfoLog.txt, in the entry assembly's folder.
 * It stores three timestamps and a count of uses per template name. Every property get and Read
 * method calls ReadInfoObject, which loads and decrypts the whole file. Every Insert or Clear
 * method reads the whole object, changes one part and writes all of it back with SaveInfoObject,
 * so nothing is cached between calls. Failures are passed to the Enterprise Library policy
 * "UIPolicy" instead of being thrown. A file that cannot be read yields DateTime.MinValue
 * timestamps and an empty dictionary.
 */
using System;
using EnterpriseLibrary=Microsoft.Practices.EnterpriseLibrary;

namespace eDoctor.Common
{
    public class EasyStatisticsInfoManager
    {
        // these private vars used for storage
        const string DateTimeFormatInfo = "dd/MM/yyyy HH:mm:ss";
        /// <summary>
        /// Separates the four stored fields. The timestamps in DateTimeFormatInfo contain no '#',
        /// so they always land in positions 0 to 2 after Split.
        /// </summary>
        const char Delimeter = '#';

        //
        // Clinic Template Logs
        //
        public System.Collections.Generic.Dictionary<string, int> TemplatesLog 
        {
            get 
            {
                // Each get re-reads the file and deserializes a new dictionary, so changes a
                // caller makes to it are not stored unless written through
                // InsertEasyStatisticsTemplateLog or SaveInfoObject.
                return ReadEasyStatisticsTemplatesLog(); 
            }
        }

        //
        // CallerIDLog
        //
        public System.DateTime CallerIDLog
        {
            // Like the other timestamp properties, this returns DateTime.MinValue when the file is
            // missing or cannot be read.
            get { return ReadEasyStatisticsCallerIDLog(); }
        }

        //
        // MyDataLog
        //
        public System.DateTime MyDataLog
        {
            get { return ReadEasyStatisticsInfoMyDataLog(); }
        }

        //
        // MyHealthLog
        //
        public System.DateTime MyHealthLog
        {
            get { return ReadEasyStatisticsInfoMyHealthLog(); }
        }

        /// <summary>
        /// Clinic Template log stores the info about how much 
        /// times for a specific template has been used
        /// </summary>
        /// <returns></returns>
        System.Collections.Generic.Dictionary<string, int> ReadEasyStatisticsTemplatesLog()
        {
            EasyStatisticsInfoObject dataObj = ReadInfoObject();

            return dataObj.TemplatesLog;
        }

        /// <summary>
        /// Inserts the log dictionary into the EasyInfo log file.
        /// </summary>
        /// <param name="dic"></param>
        public void InsertEasyStatisticsTemplateLog(System.Collections.Generic.Dictionary<string, int> dic)
        {
            try
            {
                // Reads the stored counts first so the merge below adds to them rather than
                // replacing the file's dictionary.
                EasyStatisticsInfoObject dataObj = ReadInfoObject();

                foreach (System.Collections.Generic.KeyValuePair<string, int> pair in dic)
                {
                    // Counts are summed per template name: stored {"A":2} merged with
                    // {"A":3,"B":1} saves {"A":5,"B":1}.
                    if (dataObj.TemplatesLog.ContainsKey(pair.Key))
                    {
                        dataObj.TemplatesLog[pair.Key] += pair.Value;
                    }
                    else
                    {
                        dataObj.TemplatesLog.Add(pair.Key, pair.Value);
                    }
                }

                // Writes every field back, including the three timestamps just read, so they
                // survive the template update.
                SaveInfoObject(dataObj);
            }
            catch (Exception ex)
            {
                // Errors, including a null dic, are handed to the "UIPolicy" exception policy
                // instead of reaching the caller.
                EnterpriseLibrary.ExceptionHandling.ExceptionPolicy.HandleException(new ApplicationException("InsertEasyStatisticsTemplateLog  :" + ex), "UIPolicy");
            }
        }

        /// <summary>
        /// Deletes the log dictionary
        /// </summary>
        public void ClearEasyStatisticsTemplateLog()
        {
            EasyStatisticsInfoObject dataObj = ReadInfoObject();

            // Only the dictionary is emptied; the three timestamps are written back unchanged.
            // File errors are caught inside ReadInfoObject and SaveInfoObject, not here.
            dataObj.TemplatesLog.Clear();

            SaveInfoObject(dataObj);
        }

        /// <summary>
        /// Store the Caller ID log timestamp
        /// </summary>
        /// <param name="value"></param>
        public void InsertEasyStatisticsInfoCallerIDLog(System.DateTime value)
        {
            try
            {
                EasyStatisticsInfoObject dataObj = ReadInfoObject();

                // Replaces only this timestamp; the other two timestamps and the template counts
                // are kept from the read.
                dataObj.CallerIDLog = value;

                SaveInfoObject(dataObj);
            }
            catch (Exception ex)
            {
                EnterpriseLibrary.ExceptionHandling.ExceptionPolicy.HandleException(new ApplicationException("InsertEasyAuthInfoCallerIDLog  :" + ex), "UIPolicy");
            }
        }

        /// <summary>
        /// Returns the Caller ID log timestamp
        /// </summary>
        /// <returns></returns>
        public System.DateTime ReadEasyStatisticsCallerIDLog()
        {
            EasyStatisticsInfoObject dataObj = ReadInfoObject();

            return dataObj.CallerIDLog;
        }

        /// <summary>
        /// Store the MDY log timestamp
        /// </summary>
        /// <param name="value"></param>
        public void InsertEasyStatisticsInfoMyDataLog(System.DateTime value)
        {
            try
            {
                EasyStatisticsInfoObject dataObj = ReadInfoObject();

                dataObj.MyDataLog = value;

                SaveInfoObject(dataObj);
            }
            catch (Exception ex)
            {
                EnterpriseLibrary.ExceptionHandling.ExceptionPolicy.HandleException(new ApplicationException("InsertEasyAuthInfoMyDataLog  :" + ex), "UIPolicy");
            }
        }

        /// <summary>
        /// Returns the MDY log timestamp
        /// </summary>
        /// <returns></returns>
        public System.DateTime ReadEasyStatisticsInfoMyDataLog()
        {
            EasyStatisticsInfoObject dataObj = ReadInfoObject();
            return dataObj.MyDataLog;
        }

        /// <summary>
        /// Store the MyHealth log timestamp
        /// </summary>
        /// <param name="value"></param>
        public void InsertEasyStatisticsInfoMyHealthLog(System.DateTime value)
        {
            try
            {
                EasyStatisticsInfoObject dataObj = ReadInfoObject();

                dataObj.MyHealthLog = value;

                SaveInfoObject(dataObj);
            }
            catch (Exception ex)
            {
                EnterpriseLibrary.ExceptionHandling.ExceptionPolicy.HandleException(new ApplicationException("InsertEasyAuthInfoMyHealthLog  :" + ex), "UIPolicy");
            }
        }

        /// <summary>
        /// Returns the MyHealth log timestamp
        /// </summary>
        /// <returns></returns>
        public System.DateTime ReadEasyStatisticsInfoMyHealthLog()
        {
            EasyStatisticsInfoObject dataObj = ReadInfoObject();

            return dataObj.MyHealthLog;
        }

        /// <summary>
        /// Saves the EasyStatisticsInfo object into the file info log
        /// </summary>
        /// <param name="data"></param>
        public void SaveInfoObject(EasyStatisticsInfoObject data)
        {
            try
            {
                // The file path is built from the entry assembly's location, not the working
                // directory, so the same file is used whichever folder the program was started
                // from.
                String exeFolder = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location);
                String saveFileName = exeFolder + @"\InfoLog.txt";


                // Holds the JSON text of TemplatesLog, which ReadInfoObject parses back with
                // Newtonsoft.Json.
                String templateLogBase64 = new System.Web.Script.Serialization.JavaScriptSerializer().Serialize(data.TemplatesLog);

                // Invariant culture and a fixed format let ParseExact in ReadInfoObject read the
                // values back under any machine locale. A timestamp never set is written as
                // "01/01/0001 00:00:00".
                String line = data.CallerIDLog.ToString(DateTimeFormatInfo, System.Globalization.CultureInfo.InvariantCulture) + Delimeter +
                              data.MyDataLog.ToString(DateTimeFormatInfo, System.Globalization.CultureInfo.InvariantCulture) + Delimeter +
                              data.MyHealthLog.ToString(DateTimeFormatInfo, System.Globalization.CultureInfo.InvariantCulture) + Delimeter +
                              templateLogBase64;

                // The whole line is encrypted with Utilities.Utils.encryptData. ReadInfoObject
                // undoes this with decryptData before splitting.
                line = Utilities.Utils.encryptData(line);

                // clear file
                System.IO.File.WriteAllText(saveFileName, line);
            }
            catch (Exception ex)
            {
                // A failed save is not reported to the caller beyond the "UIPolicy" handling.
                EnterpriseLibrary.ExceptionHandling.ExceptionPolicy.HandleException(new ApplicationException("SaveInfoObject  :" + ex), "UIPolicy");
            }
        }

        /// <summary>
        /// Read the data from our info log into a EasyStatisticsInfoObject and returns it
        /// </summary>
        /// <returns></returns>
        public EasyStatisticsInfoObject ReadInfoObject()
        {
            // Starts from the constructor defaults, so a dictionary that fails to parse stays
            // empty.
            EasyStatisticsInfoObject dataObj = new EasyStatisticsInfoObject();

            try
            {
                String exeFolder = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location);
                String saveFileName = exeFolder + @"\InfoLog.txt";


                String dataLog = System.IO.File.ReadAllText(saveFileName);
                dataLog = Utilities.Utils.decryptData(dataLog);

                // With fewer than three parts, the timestamp parsing throws into the outer catch.
                // A missing or malformed fourth part is absorbed by the inner catch below.
                String[] splittedLine = dataLog.Split(Delimeter);

                dataObj.CallerIDLog = System.DateTime.ParseExact(splittedLine[0], DateTimeFormatInfo, System.Globalization.CultureInfo.InvariantCulture);
                dataObj.MyDataLog = System.DateTime.ParseExact(splittedLine[1], DateTimeFormatInfo, System.Globalization.CultureInfo.InvariantCulture);
                dataObj.MyHealthLog = System.DateTime.ParseExact(splittedLine[2], DateTimeFormatInfo, System.Globalization.CultureInfo.InvariantCulture);
                // A failure in the counts part alone is swallowed, so the three parsed timestamps
                // are still returned, with an empty dictionary.
                try
                {
                    dataObj.TemplatesLog = Newtonsoft.Json.JsonConvert.DeserializeObject<System.Collections.Generic.Dictionary<string, int>>(splittedLine[3]);
                }
                catch
                {

                }
            }
            catch (Exception ex)
            {
                EnterpriseLibrary.ExceptionHandling.ExceptionPolicy.HandleException(new ApplicationException("ReadInfoObject  :" + ex), "UIPolicy");

                // Discards any timestamps parsed before the failure, so the caller never receives
                // a half-filled object.
                dataObj = new EasyStatisticsInfoObject();
            }

            return dataObj;
        }
    }

    /// <summary>
    /// Represents a EasyStatisticsInfoObject obj
    /// </summary>
    public class EasyStatisticsInfoObject
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public EasyStatisticsInfoObject()
        {
            // DateTime.MinValue marks a timestamp that has never been stored. The dictionary is
            // created here so TemplatesLog is not null on a new object.
            CallerIDLog = DateTime.MinValue;
            MyDataLog = DateTime.MinValue;
            MyHealthLog = DateTime.MinValue;
            TemplatesLog = new System.Collections.Generic.Dictionary<string, int>();
        }

        /// <summary>
        /// Log - CallerID
        /// </summary>
        public DateTime CallerIDLog { get; set; }

        /// <summary>
        /// Log - MyData
        /// </summary>
        public DateTime MyDataLog { get; set; }

        /// <summary>
        /// Log - MyHealth
        /// </summary>
        public DateTime MyHealthLog { get; set; }

        /// <summary>
        /// Log - ClinicTemplate
        /// </summary>
        public System.Collections.Generic.Dictionary<string, int> TemplatesLog { get; set; }
    }
}
