using System;

namespace ElmeZa.Contracts
{
    /// <summary>
    /// Implemented by a *.GuidPlugin.dll beside the program; it hands over the GUID the audio SDK
    /// licence is activated with.
    /// </summary>
    public interface IGuidProvider
    {
        Guid GetLicenseGuid();
    }
}
