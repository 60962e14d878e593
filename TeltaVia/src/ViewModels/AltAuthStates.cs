/*
 * Alternate authentication and registration states with implicit values from zero, so None is the
 * default, AuthAttempt4 is 2 and AuthAttempt1 is 5.
 */
namespace TeltaVia.ViewModels
{
    public enum AltAuthStates
    {
        None,
        AuthHello,
        AuthAttempt4,
        AuthAttempt3,
        AuthAttempt2,
        AuthAttempt1,
        RegHello,
        RegConfirm,
        RegError,
        Success,
        Fail
    }
}
