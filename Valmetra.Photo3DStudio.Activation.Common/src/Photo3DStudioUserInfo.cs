/*
 * Receives the email read from the camelCase "email" property of the service response.
 */
namespace Valmetra.Photo3DStudio.Activation.Common
{
    public class Photo3DStudioUserInfo
    {
        public string? Email { get; set; }
    }
}
