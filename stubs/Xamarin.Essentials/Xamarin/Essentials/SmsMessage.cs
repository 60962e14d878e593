// Stands in for Xamarin.Essentials.SmsMessage.
using System.Collections.Generic;
using System.Linq;

namespace Xamarin.Essentials
{
    /// <summary>
    /// Lacks the parameterless and single-recipient constructors of Xamarin.Essentials' SmsMessage.
    /// </summary>
    public class SmsMessage
    {
        public SmsMessage(string body, IEnumerable<string> recipients)
        {
            Body = body;
            Recipients = recipients?.Where(r => !string.IsNullOrWhiteSpace(r)).ToList() ?? new List<string>();
        }

        public string Body { get; set; }

        public List<string> Recipients { get; set; }

        public override string ToString() => string.Join(",", Recipients) + ": " + Body;
    }
}
