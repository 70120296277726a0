/*
 * Body for the code verification post, sent as "code" and "userLanguage".
 */
namespace Valmetra.Photo3DStudio.Activation.Common
{
    public class VerificationCodeRequest
    {
        public string? Code { get; set; }
        public string? UserLanguage { get; set; }
    }
}
