/*
 * Compile-time name and version strings for this package; because they are const, code that
 * references them keeps the values it was built with until it is rebuilt.
 */
using UnityEngine;

/// <summary>
/// Wellezo.Metrics.UserAcquisition Packages Settings
/// </summary>
namespace Wellezo.Metrics.UserAcquisition
{
    public static class PackageInfo
    {

        public const string PackageName = "Wellezo.Metrics.UserAcquisition";
        public const string PackageVersion = "2.5.6";

    }
}
