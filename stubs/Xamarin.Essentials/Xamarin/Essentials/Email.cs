// Stands in for Xamarin.Essentials.Email (Android build): the composer request is recorded (StandIn.Requests);
// nothing is sent.
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Email
    {
        public static Task ComposeAsync(EmailMessage message)
        {
            StandIn.Record("Email.ComposeAsync", message);
            return Task.CompletedTask;
        }
    }
}
