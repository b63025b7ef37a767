// Stand-in for BitMiracle.Docotic.Pdf.SystemFontLoader of the BitMiracle.Docotic.Pdf package
// (not served): finds a font installed on this machine by its name and style.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace BitMiracle.Docotic.Pdf
{
    public sealed class SystemFontLoader
    {
        private SystemFontLoader()
        {
        }

        public static SystemFontLoader Instance { get; } = new SystemFontLoader();

        /// <summary>
        /// The bytes of the installed font file that matches, or null when none is installed.
        /// </summary>
        public byte[] Load(string fontName, bool bold, bool italic)
        {
            string family = Normalize(fontName.Split(',', '-')[0]);
            if (family.Length == 0)
            {
                return null;
            }
            // The closest names (fewest letters after the family name) come first.
            var candidates = FontFiles().Where(f => Normalize(Path.GetFileNameWithoutExtension(f)).StartsWith(family, StringComparison.Ordinal))
                .OrderBy(f => Normalize(Path.GetFileNameWithoutExtension(f)).Length).ToList();
            string match = candidates.FirstOrDefault(f => StyleOf(f, family) == (bold, italic));
            return match == null ? null : File.ReadAllBytes(match);
        }

        private static (bool Bold, bool Italic) StyleOf(string file, string family)
        {
            string rest = Normalize(Path.GetFileNameWithoutExtension(file)).Substring(family.Length);
            bool bold = rest.Contains("bold") || rest == "bd" || rest == "bi" || rest == "b" || rest == "z";
            bool italic = rest.Contains("italic") || rest.Contains("oblique") || rest == "i" || rest == "bi" || rest == "z";
            return (bold, italic);
        }

        private static string Normalize(string name)
        {
            return new string(name.Where(char.IsLetterOrDigit).ToArray()).ToLowerInvariant();
        }

        private static IEnumerable<string> FontFiles()
        {
            var folders = new List<string>
            {
                Environment.GetFolderPath(Environment.SpecialFolder.Fonts),
                "/usr/share/fonts",
                "/usr/local/share/fonts",
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".fonts"),
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Microsoft", "Windows", "Fonts"),
            };
            return folders.Where(f => !string.IsNullOrEmpty(f) && Directory.Exists(f))
                .SelectMany(f => Directory.EnumerateFiles(f, "*.*", SearchOption.AllDirectories))
                .Where(f => new[] { ".ttf", ".otf", ".ttc" }.Contains(Path.GetExtension(f).ToLowerInvariant()));
        }
    }
}
