using System.Collections.Generic;
using System.Linq;

namespace TeltaVia.Models.Settings
{
    /// <summary>
    /// A section node with the parameters shown in it.
    /// </summary>
    public class SettingsSection
    {
        public SettingsSection(SettingsNode node, IEnumerable<SettingsParameter> parameters)
        {
            Node = node;
            Parameters = parameters.ToList();
        }

        public SettingsNode Node { get; }
        public string Title => Node.Title;
        public int Order => Node.Order;
        public IEnumerable<SettingsParameter> Parameters { get; }
    }
}
