// Stands in for Xamarin.Essentials.Sms (Android build): the composer request is recorded (StandIn.Requests); the
// composer is left at once, nothing is sent.
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Sms
    {
        public static Task ComposeAsync(SmsMessage message)
        {
            StandIn.Record("Sms.ComposeAsync", message);
            return Task.CompletedTask;
        }
    }
}
