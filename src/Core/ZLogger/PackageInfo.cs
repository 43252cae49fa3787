/*
 * Compile-time name and version strings for this package; const values are embedded into every
 * assembly that references them.
 */
using UnityEngine;

/// <summary>
/// Wellezo.Core.ZLogger Packages Settings
/// </summary>
namespace Wellezo.Core.ZLogger
{
    public static class PackageInfo
    {

        public const string PackageName = "Wellezo.Core.ZLogger";
        public const string PackageVersion = "1.1.9";

    }
}
