/*
 * Status carries the service's outcome, and the derived type adds a token. Without arguments, or
 * when JSON omits status, Status keeps its default of ErrorParsingEmail, the first enum member.
 */
namespace Valmetra.Photo3DStudio.Activation.Common
{
    public class RegistrationResponse
    {
        public RegistrationResponse()
        {
        }

        public RegistrationResponse(RegistrationStatus status)
        {
            Status = status;
        }

        public RegistrationStatus Status { get; set; }
    }

    public class PhotoStudioRegistrationResponse : RegistrationResponse
    {
        public string? Token { get; set; }
    }
}
