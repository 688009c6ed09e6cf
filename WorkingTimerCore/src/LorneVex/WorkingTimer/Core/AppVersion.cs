/*
 * Parses a dotted version string into three integers, and ToString joins them back with dots.
 */
using System;

namespace LorneVex.WorkingTimer.Core
{
    /// <summary>
    /// eq. 2.7.15
    /// </summary>
    public class AppVersion
    {
        public int Major { get; }
        public int Minor { get; }
        public int Fixes { get; }

        public bool IsInvalid { get; }

        public AppVersion(string version)
        {
            // On null or empty input all three parts stay 0, so ToString returns "0.0.0".
            if (string.IsNullOrEmpty(version))
            {
                return;
            }

            // A part that int.Parse rejects throws, and the empty catch swallows it; for "2.x.1",
            // Major is already 2, while Minor and Fixes stay 0.
            try
            {
                var verParts = version.Split('.');

                if (verParts.Length == 3)
                {
                    for (var i = 0; i < 3; i++)
                    {
                        var number = verParts[i];

                        // Maps the part's index to its field: "2.7.15" yields Major 2, Minor 7 and
                        // Fixes 15.
                        switch (i)
                        {
                            case 0:
                                Major = int.Parse(number);
                                break;
                            case 1:
                                Minor = int.Parse(number);
                                break;
                            case 2:
                                Fixes = int.Parse(number);
                                break;
                        }
                    }
                    IsInvalid = false;
                }
            }
            catch
            {
            }
        }

        public override string ToString()
        {
            return $"{Major}.{Minor}.{Fixes}";
        }
    }
}
