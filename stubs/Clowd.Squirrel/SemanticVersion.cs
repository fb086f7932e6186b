// Stand-in for Clowd.Squirrel's SemanticVersion: major.minor.patch[.revision][-prerelease], compared by the
// numbers first (1.0 equals 1.0.0), then a release above any of its prereleases, prerelease parts compared
// numerically where both are numbers and ordinally otherwise.
using System;

namespace Squirrel
{
    public sealed class SemanticVersion : IComparable<SemanticVersion>, IEquatable<SemanticVersion>
    {
        public SemanticVersion(Version version, string specialVersion = null)
        {
            Version = new Version(version.Major, version.Minor, Math.Max(version.Build, 0), Math.Max(version.Revision, 0));
            SpecialVersion = string.IsNullOrEmpty(specialVersion) ? "" : specialVersion;
        }

        public Version Version { get; }

        public string SpecialVersion { get; }

        /// <summary>Parses "1.2", "1.2.3", "1.2.3.4" and any of them followed by "-prerelease"; throws on anything else.</summary>
        public static SemanticVersion Parse(string text)
        {
            var dash = text.IndexOf('-');
            var numbers = dash < 0 ? text : text.Substring(0, dash);
            var version = Version.Parse(numbers.IndexOf('.') >= 0 ? numbers : numbers + ".0");
            return new SemanticVersion(version, dash < 0 ? null : text.Substring(dash + 1));
        }

        public int CompareTo(SemanticVersion other)
        {
            if (other is null) return 1;
            var result = Version.CompareTo(other.Version);
            if (result != 0) return result;
            if (SpecialVersion.Length == 0 || other.SpecialVersion.Length == 0)
            {
                return other.SpecialVersion.Length.CompareTo(SpecialVersion.Length);
            }
            var mine = SpecialVersion.Split('.');
            var theirs = other.SpecialVersion.Split('.');
            for (var i = 0; i < Math.Min(mine.Length, theirs.Length); i++)
            {
                var numeric = int.TryParse(mine[i], out var a) & int.TryParse(theirs[i], out var b);
                result = numeric ? a.CompareTo(b) : string.CompareOrdinal(mine[i], theirs[i]);
                if (result != 0) return result;
            }
            return mine.Length.CompareTo(theirs.Length);
        }

        public bool Equals(SemanticVersion other) => CompareTo(other) == 0;

        public override bool Equals(object obj) => obj is SemanticVersion other && Equals(other);

        public override int GetHashCode() => Version.GetHashCode() ^ SpecialVersion.GetHashCode();

        public static bool operator <(SemanticVersion left, SemanticVersion right) => Compare(left, right) < 0;

        public static bool operator >(SemanticVersion left, SemanticVersion right) => Compare(left, right) > 0;

        private static int Compare(SemanticVersion left, SemanticVersion right) => left is null ? (right is null ? 0 : -1) : left.CompareTo(right);

        public override string ToString()
        {
            var numbers = Version.Revision > 0 ? Version.ToString(4) : Version.ToString(3);
            return SpecialVersion.Length == 0 ? numbers : numbers + "-" + SpecialVersion;
        }
    }
}
