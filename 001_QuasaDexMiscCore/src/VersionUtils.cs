/*
 * Decides whether one dot-separated numeric version is newer than another.
 */
namespace QuasaDex.Misc.Core
{
    public static class VersionUtils
    {
        public static bool IsVersionNewerComparedToCurrentVersion(string currentVersion, string versionToCompare)
        {
            // Empty, null or textually equal versions are never newer.
            if (string.IsNullOrEmpty(currentVersion) || string.IsNullOrEmpty(versionToCompare) || currentVersion.Equals(versionToCompare))
            {
                return false;
            }

            var split = currentVersion.Split('.');
            var splitTo = versionToCompare.Split('.');

            for (var i = 0; i < split.Length; i++)
            {
                if (i >= splitTo.Length)
                {
                    break;
                }

                var a = split[i];
                var b = splitTo[i];

                // Components are compared as integers, so "1.10" is newer than "1.9". A
                // non-numeric part makes int.Parse throw FormatException.
                var x = int.Parse(a);
                var y = int.Parse(b);

                if (y != x)
                {
                    return y > x;
                }
            }

            // When the shared components are equal, the longer string counts as newer. For
            // example, both "1.2.1" and "1.2.0" are newer than "1.2".
            return splitTo.Length > split.Length;
        }
    }
}
