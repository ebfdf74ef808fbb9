// Stand-in for Mono.Android's Java.Lang, Java.Util and Org.Json namespaces: only the members the app names.
using System;
using System.Globalization;

namespace Java.Lang
{
    public class Object : IDisposable
    {
        public void UnregisterFromRuntime() { }

        public void Dispose() { }
    }
}

namespace Java.Util
{
    /// <summary>A 128-bit id compared by value, as Java's UUID is.</summary>
    public sealed class UUID : Java.Lang.Object
    {
        readonly Guid value;

        UUID(Guid value) { this.value = value; }

        public static UUID FromString(string name) => new UUID(Guid.Parse(name));

        public override bool Equals(object obj) => obj is UUID other && other.value == value;

        public override int GetHashCode() => value.GetHashCode();

        public override string ToString() => value.ToString();
    }

    /// <summary>The device's locale: this machine's UI culture.</summary>
    public sealed class Locale : Java.Lang.Object
    {
        readonly CultureInfo culture;

        Locale(CultureInfo culture) { this.culture = culture; }

        public static Locale Default => new Locale(CultureInfo.CurrentUICulture);

        public string ToLanguageTag() => string.IsNullOrEmpty(culture.Name) ? "und" : culture.Name;
    }
}

namespace Org.Json
{
    public class JSONException : Exception { }
}
