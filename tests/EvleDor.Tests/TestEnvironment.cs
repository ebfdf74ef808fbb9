using System;
using System.IO;
using System.Runtime.CompilerServices;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EvleDor.Tests
{
    /// <summary>
    /// Gives the test run its own app data folder (settings, database), as a fresh install has.
    /// </summary>
    static class TestEnvironment
    {
        public static string DataFolder { get; private set; }

        [ModuleInitializer]
        internal static void Init()
        {
            DataFolder = Path.Combine(Path.GetTempPath(), "evledor-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(DataFolder);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", DataFolder);
        }
    }
}
