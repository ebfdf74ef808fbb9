/*
 * Exposes the app's version string and build identifier to shared code.
 */
using System;

namespace EvleDor
{
    public interface IVersion
    {
        public string Version { get; }

        public string Build { get; }
    }
}
