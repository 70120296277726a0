/*
 * Members have implicit values from ErrorParsingEmail = 0 through LicenseUpdated = 14. The
 * service's JSON carries these numbers, so reordering or inserting members changes how responses
 * are read.
 */
namespace Valmetra.Photo3DStudio.Activation.Common
{
    public enum RegistrationStatus
    {
        ErrorParsingEmail,
        ErrorAlreadyUsed,
        ErrorSendingEmail,
        ErrorPassTooShort,
        ErrorInvalidCode,
        ErrorInvalidSignature,
        ErrorUserNotFound,
        ErrorMachineAlreadyBound,
        ErrorMachineNotBound,

        EmailAlreadySent,
        EmailSent,
        Registered,
        Activated,
        LicenseConverted,
        LicenseUpdated,
    }
}
