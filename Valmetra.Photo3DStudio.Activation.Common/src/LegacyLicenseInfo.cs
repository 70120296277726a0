/*
 * Holds a legacy license and round-trips it through Newtonsoft JSON bytes, with an RSA signature
 * check over raw bytes. ToBytesArrayAsync and FromBytesArray share one static serializer with
 * default settings, so property names stay as declared.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Valmetra.Photo3DStudio.Activation.Common
{
    public class LegacyLicenseInfo
    {
        public LegacyLicenseInfo(int customerId, string machineId)
        {
            // This constructor always marks the license as version 0.
            LicenseVersion = 0;
            CustomerId = customerId;
            MachineId = machineId;
        }

        public LegacyLicenseInfo()
        {
        }

        public int LicenseVersion { get; set; }
        public int CustomerId { get; set; }
        public string? MachineId { get; set; }

        static readonly JsonSerializer LicenseJsonSerializer = new JsonSerializer();

        /// <summary>
        /// Empty input deserializes to null and malformed JSON throws. StreamReader detects the
        /// encoding and defaults to UTF-8.
        /// </summary>
        public static LegacyLicenseInfo? FromBytesArray(byte[] bytes)
        {
            using (var ms = new MemoryStream(bytes))
            using (var sr = new StreamReader(ms))
            using (var reader = new JsonTextReader(sr))
                return LicenseJsonSerializer.Deserialize<LegacyLicenseInfo>(reader);
        }

        public static bool IsSignatureValid(byte[] data, byte[] signature, RSA rsa)
        {
            // Uses a SHA-512 hash with PKCS#1 v1.5 padding, and a mismatch returns false rather
            // than throwing.
            return rsa.VerifyData(data, signature, HashAlgorithmName.SHA512, RSASignaturePadding.Pkcs1);
        }

        public async Task<byte[]> ToBytesArrayAsync()
        {
            using (var ms = new MemoryStream())
            using (var sw = new StreamWriter(ms))
            using (var writer = new JsonTextWriter(sw))
            {
                LicenseJsonSerializer.Serialize(writer, this);
                // Each layer buffers, so the writer and then the StreamWriter must be flushed
                // before ToArray, or the array comes out empty or cut short. For customer 5 and
                // machine m1 the bytes hold {"LicenseVersion":0,"CustomerId":5,"MachineId":"m1"}
                // as UTF-8.
                await writer.FlushAsync().ConfigureAwait(false);
                await sw.FlushAsync().ConfigureAwait(false);
                await ms.FlushAsync().ConfigureAwait(false);
                return ms.ToArray();
            }
        }
    }
}
