/*
 * Holds a text body under a slash-rooted path and writes it out to a storage object, a local file
 * or a stream. The storage and file overloads only open a stream and hand it to the stream
 * overload, which clears the stream and writes the whole content with the chosen encoding, by
 * default UTF-8 without a byte-order mark.
 */
using System;
using System.IO;
using System.Text;
using Brirotra.Natrix.Storage;

namespace Drarelix.Natrix.ResourceManager
{
    public class TextResource
    {
        public string Path { get; }

        public string Content { get; set; }

        public TextResource(string path, string content)
        {
            this.Path = NormalizePath(path);
            this.Content = content;
        }

        /// <summary>
        /// Backslashes become forward slashes and outer slashes are trimmed before one leading
        /// slash is added, so "\\a\\b\\" becomes "/a/b"; a null path yields just "/".
        /// </summary>
        public static string NormalizePath(string path) => "/" + path?.Replace('\\', '/').Trim('/');

        public void Save(IStorage storage, Encoding encoding = null)
        {
            using (Stream output = storage.OpenWrite(this.Path, true))
            {
                this.Save(output, encoding);
            }
        }

        public void Save(string path, Encoding encoding = null)
        {
            using (FileStream output = File.OpenWrite(path))
            {
                this.Save(output, encoding);
            }
        }

        public void Save(Stream stream, Encoding encoding = null)
        {
            if (encoding == null)
                encoding = new UTF8Encoding(false);
            using (var sw = new StreamWriter(stream, encoding))
            {
                // Rewinding and truncating make the write replace earlier bytes, so shorter
                // content leaves no old tail; the stream must support seeking and setting its
                // length.
                stream.Seek(0, SeekOrigin.Begin);
                stream.SetLength(0);
                sw.Write(this.Content);
            }
        }

        public override string ToString() => this.Path;
    }
}
