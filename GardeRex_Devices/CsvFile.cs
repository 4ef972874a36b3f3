using System;
using System.IO;
using ZennoTec;

namespace GardeRex_Devices
{
    public class CsvFile
    {
        public StreamWriter swCsvFileWrite;
        public StreamReader swCsvFileRead;
        public string sFilePath;

        /// <summary>
        /// False opens the file for reading; true appends, creating the file if it is missing. Any
        /// exception is swallowed and reported only as false.
        /// </summary>
        public bool OpenFile(Boolean bWrite)
        {
            try
            {
                if (bWrite == false)
                {
                    // Open the file for reading
                    swCsvFileRead = new StreamReader(@sFilePath);
                }
                else // write file is used
                {
                    // Open the file for appending
                    swCsvFileWrite = new StreamWriter(@sFilePath, true);
                    // turn on autoflush
                    swCsvFileWrite.AutoFlush = true;
                }
                return true;
            }
            catch
            {
                return false;
            }
        }


        public bool IsOpen()
        {
            if (sFilePath != null)
            {
                FileStream stream = null;
                try
                {
                    // FileShare.None fails if any handle is open on the file, including this
                    // object's own reader or writer.
                    stream = File.Open(sFilePath, FileMode.Open, FileAccess.ReadWrite, FileShare.None);

                }
                catch (IOException)
                {
                    //the file is unavailable because it is:
                    //still being written to
                    //or being processed by another thread
                    //or does not exist(has already been processed)
                    return true;
                }
                finally
                {
                    if (stream != null)
                        stream.Close();
                }

                //file is not locked
                return false;
            }
            else
            {
                return false;
            }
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

        public bool ExistFile(String path)
        {
            return File.Exists(path);
        }


        // write data to one line binding to arrays
        public virtual void WriteData()
        {

        }

        // read data to one line binding to arrays
        public virtual void ReadData()
        {


        }

        public virtual void ReadData(UInt16 uiDataLen)
        {
        }

        // read data to one line binding to arrays
        public virtual void ReadLineData()
        {


        }

        // write header to csv file
        public virtual void WriteHeader()
        {

        }

        /// <summary>
        /// Each call opens the file, appends one row and closes it again. Only values with
        /// bEnabledLog set are written, in array order, so columns match WriteHeaderReadBackValues.
        /// Each field ends with ';', for example "&lt;time&gt;;12.5;0.8;". Any failure, including
        /// an unopenable file, drops the row without a report.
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
                // The leading blank line sets each new header apart from earlier rows in the same
                // appended file.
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
