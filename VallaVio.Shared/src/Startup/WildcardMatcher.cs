using System;

namespace Startup
{
    /// <summary>
    /// Provides the tools for filtering files using the masks like "*.*" or "*.exe"
    /// </summary>
    public static class WildcardMatcher
    {
        /// <summary>
        /// Check if the specified file name matches the specified mask
        /// </summary>
        public static bool IsMatch(string fileName, string mask)
        {
            // mask must not be empty. A leading '-' inverts the result.
            if (mask[0] == '-')
                return !Match(fileName, 0, mask, 1);
            return Match(fileName, 0, mask, 0);
        }

        static bool Match(string fileName, int ixFile, string mask, int ixMask)
        {
            // Comparison is case-insensitive through invariant lower-casing. Each '?' consumes
            // exactly one character.
            for (; ixMask < mask.Length; ixFile++, ixMask++)
            {
                if (ixFile >= fileName.Length && mask[ixMask] != '*')
                    return false;

                switch (mask[ixMask])
                {
                    case '*':
                        ixMask++;
                        if (ixMask >= mask.Length)
                            return true;
                        // A run of '*' collapses into one, and a '*' at the end of the mask
                        // accepts the rest.
                        while (mask[ixMask] == '*')
                        {
                            ixMask++;
                            if (ixMask >= mask.Length)
                                return true;
                        }
                        // '*' followed by '?' is rejected rather than matched.
                        if (mask[ixMask] == '?')
                            throw new ArgumentException("Invalid mask. Sequence *? is not supported");

                        // This backtracks by trying the rest of the mask at every remaining
                        // position, starting with an empty match for '*'.
                        while (ixFile < fileName.Length)
                        {
                            if (Match(fileName, ixFile++, mask, ixMask))
                                return true;
                        }
                        return false;
                    case '?':
                        continue;
                }
                if (char.ToLowerInvariant(fileName[ixFile]) != char.ToLowerInvariant(mask[ixMask]))
                    return false;
            }
            // A match needs the whole name consumed as well as the whole mask.
            return ixFile >= fileName.Length;
        }

        /// <summary>
        /// Check if the specified file name matches the specified mask
        /// </summary>
        public static bool IsMatchAny(string fileName, string mask)
        {
            // Masks are ';'-separated, and empty entries are dropped. Any matching exclusion wins
            // regardless of order, so "*.exe;-setup.exe" rejects "setup.exe". With no include
            // match, or with only exclusions, the result is false.
            string[] masks = mask.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            bool result = false;

            foreach (string maskLocal in masks)
            {
                if (maskLocal[0] == '-')
                {
                    // Exclusion mask matched
                    if (Match(fileName, 0, maskLocal, 1))
                        return false; // return immediatly
                    continue;
                }
                // Not a exclusion mask
                if (Match(fileName, 0, maskLocal, 0))
                    result = true; // Mark as matched, but continue checking because there's exclusion masks
            }
            return result;
        }
    }
}
