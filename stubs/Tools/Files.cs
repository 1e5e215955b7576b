// Stand-in for the host framework's files manager and its XML reading helper.
using System.IO;
using System.Xml;
using FilesManager.Files;

namespace FilesManager.Files
{
    public class FileManager
    {
        /// <summary>Opens a file of the project's data; a missing file throws FileNotFoundException.</summary>
        public Stream OpenRead(string path) => File.OpenRead(path);
    }
}

namespace Tools.Xml
{
    public static class Reading
    {
        public static XmlReader CreateXmlReaderFromFile(FileManager filesManager, string path, bool ignoreComments, bool ignoreWhitespace)
        {
            XmlReaderSettings settings = new XmlReaderSettings
            {
                IgnoreComments = ignoreComments,
                IgnoreWhitespace = ignoreWhitespace,
                CloseInput = true
            };
            return XmlReader.Create(filesManager.OpenRead(path), settings);
        }
    }
}
