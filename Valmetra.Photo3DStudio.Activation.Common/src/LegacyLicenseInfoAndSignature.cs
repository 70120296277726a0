/*
 * Pairs serialized legacy license bytes with their signature, and both stay null when built
 * without arguments. When ActivationServiceClient sends it, System.Text.Json writes each byte
 * array as a base64 string.
 */
namespace Valmetra.Photo3DStudio.Activation.Common
{
    public class LegacyLicenseInfoAndSignature
    {
        public LegacyLicenseInfoAndSignature(
            byte[] serializedLicenseInfo,
            byte[] signature)
        {
            SerializedLicenseInfo = serializedLicenseInfo;
            Signature = signature;
        }

        public LegacyLicenseInfoAndSignature()
        {
        }

        public byte[]? SerializedLicenseInfo { get; set; }
        public byte[]? Signature { get; set; }
    }
}
