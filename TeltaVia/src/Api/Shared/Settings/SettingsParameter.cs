/*
 * Plain data describing one setting in a SettingsTemplate's Parameters list: the template and node
 * it sits under, how it is edited, its numeric limits and its list choices. It holds no logic of
 * its own.
 */
using System.Collections.Generic;

namespace TeltaVia.Api.Shared.Settings
{
    /// <summary>
    /// One setting of a template. Condition names the setting value that enables it.
    /// </summary>
    public class SettingsParameter
    {
        public string Id { get; set; }

        public string SettingsTemplateNodeId { get; set; }

        public string SettingsTemplateId { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public string Code { get; set; }

        public string Unit { get; set; }

        public int Order { get; set; }

        public SettingsParameterType? Type { get; set; }

        public bool Readonly { get; set; }

        public bool Visible { get; set; }

        /// <summary>
        /// Uses the SettingsItem shape, a setting Code paired with the Value that enables this one.
        /// </summary>
        public SettingsItem Condition { get; set; }

        public double? MinValue { get; set; }

        public double? MaxValue { get; set; }

        public bool ShowMinimaxToUser { get; set; }

        public double? Step { get; set; }

        public double? ValueFactor { get; set; }

        public bool ValueInverse { get; set; }

        public double? DisabledValue { get; set; }

        /// <summary>
        /// Choices for the List and Bitmask editor types, each a SettingsListItem.
        /// </summary>
        public List<SettingsListItem> ListValues { get; set; }
    }
}
