/*
 * Converts between the Command model and CommandViewModel. ToViewModel resolves a fresh view model
 * from the container so its command provider is injected, then copies the fields and derives
 * SmsBody, IsCCodeRequired and the parsed condition. FromViewModel builds a new Command from a
 * subset of the view-model fields.
 */
using Autofac;
using TeltaVia.Models.Commands;

namespace TeltaVia.ViewModels.Commands
{
    public static class CommandViewModelExtensions
    {
        public static CommandViewModel ToViewModel(this Command command, System.Action quickAccessChanged = null)
        {
            CommandViewModel viewModel = IoC.Container.Resolve<CommandViewModel>();

            viewModel.Command = command;
            viewModel.QuickAccessChanged = quickAccessChanged;
            viewModel.Id = command.Id;
            viewModel.Description = command.Description;
            viewModel.ShortTitle = command.ShortTitle;
            viewModel.Format = command.Format;
            viewModel.Provider = command.Provider;
            viewModel.SmsFormat = command.SmsFormat;
            viewModel.TemplateId = command.TemplateId;
            viewModel.Visible = command.Visible;
            viewModel.Order = command.Order;
            viewModel.Call = command.Call;
            viewModel.Name = command.Name;
            viewModel.Icon = command.Icon;
            viewModel.FlatIcon = command.FlatIcon;
            // SmsFormat is also copied unchanged above; SmsBody is only its first part.
            viewModel.SmsBody = GetSmsBody(command.SmsFormat);
            // True whenever Format is non-empty; null or "" gives false.
            viewModel.IsCCodeRequired = !string.IsNullOrEmpty(command.Format);
            viewModel.Condition = command.Condition;
            viewModel.Group = command.GroupId;
            // Must run after Condition is assigned, because it reads Condition from the view
            // model.
            ParseCondition(viewModel);

            return viewModel;
        }

        /// <summary>
        /// Splits Condition at '=': "engine = true" gives ConditionName "engine" and ConditionValue
        /// true, and a null Condition gives null for both. A Condition without '=' throws
        /// IndexOutOfRangeException. A right side other than true or false, in any letter case,
        /// makes bool.Parse throw FormatException. Either exception escapes ToViewModel.
        /// </summary>
        private static void ParseCondition(CommandViewModel viewModel)
        {
            viewModel.ConditionName = viewModel.Condition?.Split('=')[0]?.Trim();
            viewModel.ConditionValue = viewModel.Condition !=null ?  bool.Parse(viewModel.Condition?.Split('=')[1]) : (bool?)null;
        }

        /// <summary>
        /// Condition, GroupId and the derived SmsBody, IsCCodeRequired and condition fields are not
        /// carried back. The result is a new instance, not the Command held by the view model.
        /// </summary>
        public static Command FromViewModel(this CommandViewModel commandViewModel)
        {
            return new Command
            {
                Id = commandViewModel.Id,
                Description = commandViewModel.Description,
                ShortTitle = commandViewModel.ShortTitle,
                Format = commandViewModel.Format,
                Provider = commandViewModel.Provider,
                SmsFormat = commandViewModel.SmsFormat,
                TemplateId = commandViewModel.TemplateId,
                Visible = commandViewModel.Visible,
                Order = commandViewModel.Order,
                Call = commandViewModel.Call,
                Name = commandViewModel.Name,
                Icon = commandViewModel.Icon,
                FlatIcon = commandViewModel.FlatIcon,
            };
        }
        /// <summary>
        /// Takes the text before the first '|' and removes every "{pwd}": "X{pwd} Y|Z" becomes "X
        /// Y". Null in gives null out.
        /// </summary>
        private static string GetSmsBody(string smsFormat)
        {
            return smsFormat?.Split('|')[0].Replace("{pwd}", "");
        }
    }
}
