/*
 * Wraps file-existence checks and version lookup behind IFileInformation; GetFileMajorPart returns
 * the file's major version number, or 0 when the file is absent.
 */
using System.IO;
using System.Diagnostics;

namespace SMARTInkSettings
{
    public class FileInformation : IFileInformation
    {        
        public bool FileExists(string pathToFile)
        {
            return File.Exists(pathToFile);
        }

        public int GetFileMajorPart(string pathToFile)
        {
            if (this.FileExists(pathToFile))
            {
                return FileVersionInfo.GetVersionInfo(pathToFile).FileMajorPart;
            }
            else
            {
                return 0;
            }
        }
    }
}
