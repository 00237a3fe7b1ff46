// Stand-in for Xamarin.Essentials DeviceInfo and DevicePlatform: the device is this machine,
// playing an Android 13 phone.
using System;

namespace Xamarin.Essentials
{
    /// <summary>
    /// The phone the app runs on: Android, version 13 (the level whose Media permission the code
    /// asks for), named after this machine.
    /// </summary>
    public static class DeviceInfo
    {
        public static DevicePlatform Platform => DevicePlatform.Android;

        public static string Model => Environment.MachineName;

        public static Version Version => new Version(13, 0);

        public static string VersionString => "13";
    }

    /// <summary>
    /// A platform name; Unknown is what a unit-test build of the real package reports.
    /// </summary>
    public readonly struct DevicePlatform : IEquatable<DevicePlatform>
    {
        private readonly string _name;

        private DevicePlatform(string name)
        {
            _name = name;
        }

        public static DevicePlatform Android { get; } = new DevicePlatform("Android");

        public static DevicePlatform iOS { get; } = new DevicePlatform("iOS");

        public static DevicePlatform Unknown { get; } = new DevicePlatform("Unknown");

        public bool Equals(DevicePlatform other) => string.Equals(_name, other._name);

        public override bool Equals(object obj) => obj is DevicePlatform other && Equals(other);

        public override int GetHashCode() => _name == null ? 0 : _name.GetHashCode();

        public override string ToString() => _name ?? string.Empty;

        public static bool operator ==(DevicePlatform left, DevicePlatform right) => left.Equals(right);

        public static bool operator !=(DevicePlatform left, DevicePlatform right) => !left.Equals(right);
    }
}
