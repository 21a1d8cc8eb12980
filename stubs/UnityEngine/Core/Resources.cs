// Stand-in for the Unity engine (UnityEngine): Resources and TextAsset. Load(path) reads from
// StandIn.ResourcesPath (by default the Resources folder beside the build, where src/Resources is
// copied): a text-like file (.txt, .bytes, .json, .csv, .xml, .resx or no extension) gives a TextAsset;
// art under Textures/ that is not there gives a blank 1x1 Texture2D; anything else gives null.
using System;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        readonly byte[] m_bytes;

        public TextAsset() : this("") { }

        public TextAsset(string text) { m_bytes = Encoding.UTF8.GetBytes(text); }

        internal TextAsset(byte[] bytes, string name)
        {
            m_bytes = bytes;
            this.name = name;
        }

        public byte[] bytes { get { return (byte[])m_bytes.Clone(); } }

        public string text
        {
            get {
                using (StreamReader reader = new StreamReader(new MemoryStream(m_bytes), Encoding.UTF8, true)) {
                    return reader.ReadToEnd();
                }
            }
        }

        public override string ToString() { return text; }
    }

    public static class Resources
    {
        internal static string s_path = Path.Combine(AppContext.BaseDirectory, "Resources");

        static readonly string[] TextExtensions = { "", ".txt", ".bytes", ".json", ".csv", ".xml", ".resx" };

        public static Object Load(string path)
        {
            string name = Path.GetFileName(path);
            string folder = Path.Combine(s_path, Path.GetDirectoryName(path) ?? "");
            if (Directory.Exists(folder)) {
                foreach (string file in Directory.GetFiles(folder)) {
                    string fileName = Path.GetFileName(file);
                    string extension = Path.GetExtension(file).ToLowerInvariant();
                    if (Path.GetFileNameWithoutExtension(file) != name && fileName != name) continue;
                    if (Array.IndexOf(TextExtensions, fileName == name ? "" : extension) >= 0) {
                        return new TextAsset(File.ReadAllBytes(file), name);
                    }
                }
            }
            if (path.StartsWith("Textures/")) {
                Texture2D blank = new Texture2D(1, 1);
                blank.name = name;
                return blank;
            }
            return null;
        }
    }
}
