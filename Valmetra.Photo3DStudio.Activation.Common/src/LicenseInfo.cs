/*
 * License record with a customer Guid, machine id, expiry, plan name and token string, kept as
 * plain settable properties without validation.
 */
using System;
namespace Valmetra.Photo3DStudio.Activation.Common
{
    public class LicenseInfo
    {
        public int Version { get; set; }
        public Guid CustomerId { get; set; }
        public string? MachineId { get; set; }
        public DateTimeOffset ExpirationDateTimeUtc { get; set; }
        public string? LimitsPlanName { get; set; }
        public string? TokenString { get; set; }
    }
}
