// Stand-in for the AiForms.SettingsView package (assembly SettingsView): a cell that runs a command when tapped.
using System.Windows.Input;
using Xamarin.Forms;

namespace AiForms.Renderers
{
    public class CommandCell : LabelCell
    {
        public static readonly BindableProperty CommandProperty =
            BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(CommandCell));

        public static readonly BindableProperty CommandParameterProperty =
            BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(CommandCell));

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        public object CommandParameter
        {
            get => GetValue(CommandParameterProperty);
            set => SetValue(CommandParameterProperty, value);
        }

        /// <summary>
        /// Runs Command with CommandParameter when it can execute.
        /// </summary>
        protected override void OnTapped()
        {
            base.OnTapped();
            if (Command != null && Command.CanExecute(CommandParameter))
            {
                Command.Execute(CommandParameter);
            }
        }
    }
}
