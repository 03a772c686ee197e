// Stand-in for the licence manager client that the session asks before it loads anything.
// It always answers Unlicensed: no key, setting or switch changes that.
using System;

namespace NationalInstruments.LicenseManagement.Sdk
{
    public class Version
    {
        public Version(int major, int minor, int build)
        {
            Major = major;
            Minor = minor;
            Build = build;
        }

        public int Major { get; private set; }
        public int Minor { get; private set; }
        public int Build { get; private set; }
    }

    // The licensed component asked for
    public class Component
    {
        public Component(string name, Version version)
        {
            Name = name;
            Version = version;
        }

        public string Name { get; private set; }
        public Version Version { get; private set; }
    }

    // The package whose activation would license the component
    public class ActivationRequest
    {
        public ActivationRequest(string packageName, Version version)
        {
            PackageName = packageName;
            Version = version;
        }

        public string PackageName { get; private set; }
        public Version Version { get; private set; }
    }

    public enum LicenseStatus
    {
        Unlicensed
    }

    public class Client : IDisposable
    {
        // There is no licence server to ask, so no component is ever licensed
        public LicenseStatus ShowUiIfNeeded(Component component, ActivationRequest activationRequest)
        {
            return LicenseStatus.Unlicensed;
        }

        public void Dispose()
        {
            // The stand-in holds no connection to let go of
        }
    }
}
