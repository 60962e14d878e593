// Stands in for Xamarin.Essentials.EmailAttachment: a file to attach.
namespace Xamarin.Essentials
{
    public class EmailAttachment : FileBase
    {
        public EmailAttachment(string fullPath) : base(fullPath)
        {
        }

        public override string ToString() => FullPath;
    }
}
