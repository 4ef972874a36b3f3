/*
 * Copies an embedded resource from the running assembly into a file, but only when that file does
 * not already exist.
 */
namespace JalraRen.Services
{
    using System.IO;
    public static class ResourceExtractor
    {
        #region METHODS
        /// <summary>
        /// An existing file at filename is left untouched, even if its contents differ from the
        /// resource; otherwise FileMode.Create writes the whole resource in one buffer.
        /// </summary>
        public static void ExtractResourceToFile(string resourceName, string filename)
        {
            // An absent resource extracts nothing (GetManifestResourceStream would return null).
            if (!System.IO.File.Exists(filename) && System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceInfo(resourceName) != null)
            {
                using (Stream s = System.Reflection.Assembly.GetExecutingAssembly()
                    .GetManifestResourceStream(resourceName))
                using (FileStream fs = new FileStream(filename, FileMode.Create))
                {
                    byte[] buffer = new byte[s.Length];
                    s.Read(buffer, 0, buffer.Length);
                    fs.Write(buffer, 0, buffer.Length);
                }
            }
        }
        #endregion
    }
}
