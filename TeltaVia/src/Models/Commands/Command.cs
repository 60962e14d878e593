/*
 * Plain data model for a command item with fifteen settable auto-properties. Although it derives
 * from NotifyPropertyChanged, these auto-properties do not raise change notifications themselves.
 */
using System.ComponentModel;
using TeltaVia.ViewModels;

namespace TeltaVia.Models.Commands
{
    public class Command : NotifyPropertyChanged
    {
        public string Id { get; set; }

        public string Description { get; set; }

        public string ShortTitle { get; set; }

        public string Format { get; set; }

        public string Provider { get; set; }

        public string SmsFormat { get; set; }

        public string TemplateId { get; set; }

        public bool Visible { get; set; }

        public long Order { get; set; }

        public string Call { get; set; }

        public string Name { get; set; }

        public string Icon { get; set; }

        public string FlatIcon { get; set; }

        public string GroupId { get; set; }

        public string Condition { get; set; }
    }
}
