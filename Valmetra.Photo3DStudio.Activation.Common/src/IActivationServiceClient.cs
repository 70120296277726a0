/*
 * Contract implemented by ActivationServiceClient: four post calls return raw response text and
 * three get calls return deserialized objects, each resolving to null in that class when a request
 * fails.
 */
using System.Threading.Tasks;

namespace Valmetra.Photo3DStudio.Activation.Common
{
    public interface IActivationServiceClient
    {
        Task<string?> PostRegistrationInfo(PhotoStudioRegistrationRequest registrationRequest);
        Task<string?> PostVerifyCode(VerificationCodeRequest verificationCodeRequest);
        Task<string?> PostActivationInfo(PhotoStudioActivationRequest activationRequest);
        Task<string?> PostLicenseInfo(PhotoStudioLicenseConversionRequest conversionRequest);
        Task<ReleaseInfo[]?> GetReleases();
        Task<PhotoStudioRegistrationResponse?> GetUpdatedLicenseInfo(string authToken);
        Task<Photo3DStudioUserInfo?> GetUserInfo(string authToken);
    }
}
