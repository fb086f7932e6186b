// Stand-in for Clowd.Squirrel's ReleaseEntry: one line of a release feed's RELEASES file,
// "<SHA1> <file name or URL> <size in bytes>", e.g. "94689...3F2 MyApp-1.2.0-full.nupkg 2953921".
// The version and kind come from the file name: "<package>-<version>[-full|-delta][.nupkg]".
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace Squirrel
{
    public class ReleaseEntry
    {
        private static readonly Regex EntryLine = new Regex(@"^([0-9a-fA-F]{40})\s+(\S+)\s+(\d+)$");
        private static readonly Regex FileName = new Regex(@"^(?<name>.+?)-(?<version>\d+(\.\d+){0,3}(-(?!full\b|delta\b)[0-9A-Za-z.]+?)?)(-(?<kind>full|delta))?(\.nupkg)?$", RegexOptions.IgnoreCase);

        private ReleaseEntry(string sha1, string filename, long filesize)
        {
            var name = Path.GetFileName(filename.Split('?')[0]);
            var match = FileName.Match(name);
            if (!match.Success)
            {
                throw new FormatException("Release file name carries no version: " + filename);
            }
            SHA1 = sha1.ToUpperInvariant();
            Filename = filename;
            Filesize = filesize;
            Version = SemanticVersion.Parse(match.Groups["version"].Value);
            IsDelta = string.Equals(match.Groups["kind"].Value, "delta", StringComparison.OrdinalIgnoreCase);
        }

        public string SHA1 { get; }

        /// <summary>The name (or absolute URL) the package is fetched by, relative to the feed.</summary>
        public string Filename { get; }

        public long Filesize { get; }

        public SemanticVersion Version { get; }

        public bool IsDelta { get; }

        /// <summary>Parses one RELEASES line; anything after '#' is a comment. Throws FormatException on a malformed line.</summary>
        public static ReleaseEntry ParseReleaseEntry(string entry)
        {
            var match = EntryLine.Match(StripComment(entry));
            if (!match.Success)
            {
                throw new FormatException("Not a release entry: " + entry);
            }
            return new ReleaseEntry(match.Groups[1].Value, match.Groups[2].Value, long.Parse(match.Groups[3].Value));
        }

        /// <summary>Every entry of a RELEASES file in the order it lists them; blank and comment lines are skipped.</summary>
        public static List<ReleaseEntry> ParseReleaseFile(string fileContents)
        {
            return fileContents.Split('\r', '\n')
                .Where(l => StripComment(l).Length > 0)
                .Select(ParseReleaseEntry)
                .ToList();
        }

        public override string ToString() => $"{SHA1} {Filename} {Filesize}";

        private static string StripComment(string line) => line.Split('#')[0].Trim().TrimStart('\uFEFF');
    }
}
