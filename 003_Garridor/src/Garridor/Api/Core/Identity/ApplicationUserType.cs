/*
 * Lists user roles as integer codes, where None is zero, the default for an unset value.
 */
namespace Garridor.Api.Core.Identity
{
    public enum ApplicationUserType
    {
        None = 0,
        Doctor = 1,
        Nurse = 2,
        Patient = 3,
        Admin = 1337
    }
}
