/*
 * Appends semicolon-separated rows to the file at sFilePath. The header and data writers each open
 * it for appending, write one block and close it, so callers only need to set sFilePath first.
 * Columns come from filtering one ReadBackValue array by bEnabledLog, so header and data calls
 * must pass the same array with the same flags to keep columns aligned.
 */
using ZennoTec;
using System;
using System.IO;
using System.Windows;

namespace JalraRen
{
    public class CsvFile
    {
        public StreamWriter swCsvFileWrite = null;
        public StreamReader swCsvFileRead = null;

        public string sFilePath = null;

        public bool OpenFile(bool bWrite)
        {
            try
            {
                if (bWrite)
                {
                    // Opens in append mode, and AutoFlush sends every Write to disk at once.
                    swCsvFileWrite = new StreamWriter(sFilePath, true);
                    swCsvFileWrite.AutoFlush = true;
                }
                else
                {
                    swCsvFileRead = new StreamReader(sFilePath);
                }
                return true;
            }
            catch
            {
                // Any failure, such as a null or missing path, is reported only as false.
                return false;
            }
        }

        /// <summary>
        /// Probes with an exclusive read-write open. Any IOException counts as open, and a null
        /// path counts as closed.
        /// </summary>
        public bool IsOpen()
        {
            if (sFilePath != null)
            {
                FileStream stream = null;
                try
                {
                    stream = File.Open(sFilePath, FileMode.Open, FileAccess.ReadWrite, FileShare.None);
                }
                catch (IOException)
                {
                    return true;
                }
                finally
                {
                    // Closing the probe stream keeps the check from leaving a lock of its own.
                    if (stream != null)
                        stream.Close();
                }

                //file is not locked
                return false;
            }
            return false;
        }

        public void CloseFile()
        {
            if (swCsvFileWrite != null)
            {
                swCsvFileWrite.Close();
            }
            if (swCsvFileRead != null)
            {
                swCsvFileRead.Close();
            }
        }

        /// <summary>
        /// Checks the given path, not sFilePath.
        /// </summary>
        public bool ExistFile(string path)
        {
            return File.Exists(path);
        }

        public virtual void WriteData()
        {

        }
        public virtual void ReadData()
        {

        }
        public virtual void ReadData(UInt16 uiDataLen)
        {

        }
        public virtual void ReadLineData()
        {

        }
        public virtual void WriteHeader()
        {

        }

        /// <summary>
        /// Example: format "HH:mm:ss" with enabled values 1.5 and 3 writes "12:00:00;1.5;3;". Any
        /// exception, including one from a failed open, is swallowed and the row is lost.
        /// </summary>
        public void WriteDataReadBackValues(ReadBackValue[] saReadBackValues, string dateTimeFormat)
        {
            try
            {
                OpenFile(true);
                swCsvFileWrite.Write(DateTime.Now.ToString(dateTimeFormat)+";");
                for (int i = 0; i < saReadBackValues.Length; i++)
                {
                    if (saReadBackValues[i].bEnabledLog)
                    {
                        swCsvFileWrite.Write(saReadBackValues[i].Value.ToString() + ";");
                    }
                }
                swCsvFileWrite.WriteLine();
                CloseFile();
            }
            catch
            { }
        }

        public void WriteHeaderReadBackValues(ReadBackValue[] saReadBackValues)
        {
            try
            {
                OpenFile(true);
                // The leading empty line separates this header from rows already appended to the
                // file.
                swCsvFileWrite.WriteLine();
                swCsvFileWrite.Write("DateTime;");
                for (int i = 0; i < saReadBackValues.Length; i++)
                {
                    if (saReadBackValues[i].bEnabledLog)
                    {
                        swCsvFileWrite.Write(saReadBackValues[i].sValueName + ";");
                    }
                }
                swCsvFileWrite.WriteLine();
                CloseFile();
            }
            catch
            { }
        }


    }
}
