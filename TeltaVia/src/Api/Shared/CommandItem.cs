namespace TeltaVia.Api.Shared
{
    /// <summary>
    /// A command the device accepts. Format non-empty: it needs the C-code; Condition is
    /// "stateKey=true|false", the main state in which the command is offered.
    /// </summary>
    public class CommandItem
    {
        public string Id { get; set; }

        public string Description { get; set; }

        public string ShortTitle { get; set; }

        public string Format { get; set; }

        public string Provider { get; set; }

        public string SmsFormat { get; set; }

        public string TemplateId { get; set; }

        public string Call { get; set; }

        public string Group { get; set; }

        public string Condition { get; set; }

        public bool Visible { get; set; }

        public long Order { get; set; }
    }
}
