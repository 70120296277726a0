/*
 * The base request carries email and language. One derived request adds a user name and machine
 * id, the other a machine id and password. The Required attributes take effect only when
 * DataAnnotations validation runs, and serialization includes the inherited properties.
 */
using System.ComponentModel.DataAnnotations;

namespace Valmetra.Photo3DStudio.Activation.Common
{
    public class RegistrationRequest
    {
        [Required(AllowEmptyStrings = false)]
        public string? Email { get; set; }

        [Required(AllowEmptyStrings = false)]
        public string? UserLanguage { get; set; }
    }

    public class PhotoStudioRegistrationRequest : RegistrationRequest
    {
        [Required(AllowEmptyStrings = false)]
        public string? UserName { get; set; }

        [Required(AllowEmptyStrings = false)]
        public string? MachineId { get; set; }
    }

    public class PhotoStudioActivationRequest : RegistrationRequest
    {
        [Required(AllowEmptyStrings = false)]
        public string? MachineId { get; set; }

        [Required(AllowEmptyStrings = false)]
        public string? Password { get; set; }
    }
}
