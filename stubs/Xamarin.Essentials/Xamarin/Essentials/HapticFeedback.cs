// Stands in for Xamarin.Essentials.HapticFeedback (Android build): the feedback is recorded (StandIn.Requests).
namespace Xamarin.Essentials
{
    public static class HapticFeedback
    {
        public static void Perform(HapticFeedbackType type = HapticFeedbackType.Click)
        {
            StandIn.Record("HapticFeedback.Perform", type, false);
        }
    }
}
