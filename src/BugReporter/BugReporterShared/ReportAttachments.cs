/*
 * Holds one attachment's bytes, name and type, and can read a whole file into a byte array.
 */
using System;
using System.IO;

namespace BugReporter.BugReporterShared
{
    public class ReportAttachments
    {
        public byte[]   Bytes;
        public string   Name;
        public string   Type;
              
       /// <summary>
       /// Returns null when the file cannot be opened or read, because buff is assigned only after
       /// ReadBytes returns; the file length is cast to int.
       /// </summary>
       public  static byte[] FileToByteArray(string fileName)
        {
            byte[] buff = null;

            try
            {
                var fs = new FileStream(fileName, FileMode.Open, FileAccess.Read);
                try
                {
                    var br        = new BinaryReader(fs);
                    var numBytes = new FileInfo(fileName).Length;
                    buff = br.ReadBytes((int)numBytes);
                }
                catch (Exception)
                {                    
                }
                finally
                {
                    fs.Close();
                }
            }
            catch (Exception)
            {
              
            }
            
            return buff;
        }
    }
}
