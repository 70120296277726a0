/*
 * Carries a single verification code string in a mutable data object.
 */
using Newtonsoft.Json;

namespace Valmetra.Photo3DStudio.Activation.Common
{
    public class VerificationCodeInfo
    {
        public string Code { get; set; }
    }
}
