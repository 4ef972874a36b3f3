using System;
using System.IO;

namespace GarnoRen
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

        // read data to one line binding to arrays
        public virtual void ReadLineData()
        {


        }

        // write header to csv file
        public virtual void WriteHeader()
        {

        }


    }
}
