/*
 * Compile-time build settings: the build type, whether the beta was paid, a fixed release
 * timestamp and a display label for each build type.
 */
using UnityEngine;
using System;

static public class Version {
    public enum BuildType {
        Development = 0,
        Beta = 1,
        Unlocked = 2,
    }

    public const BuildType buildType = BuildType.Unlocked;

    static public readonly DateTime releaseDate = new DateTime(2016, 12, 6, 15, 0, 0);

    public const bool payedBeta = false;

    public const string betaVersion = "Beta Update 3";
    public const string developmentVersion = "Development Version";
    public const string unlockedVersion = "Full Release 1";
}
