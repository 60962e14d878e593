/*
 * Builds a settings-list cell for a ranged numeric value entirely in code: a name label, a slider
 * with a value and unit readout beside it, and an optional description underneath. Each control
 * binds to the item the cell is bound to, and the two slider behaviors reach the same item through
 * the slider's own BindingContext. Every styling value comes from FindStaticResource, which
 * searches parentValues first and the application resources second. ConvertResource then adapts
 * each found value to the requested type.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using AiForms.Renderers;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace TeltaVia.Views.Settings {
    public partial class SettingPage : global::TeltaVia.Views.Common.BaseContentPage<global::TeltaVia.ViewModels.Settings.SettingPageViewModel> {
        private sealed partial class RangeCellBuilder {
            /// <summary>
            /// Each call builds a new, independent cell tree. Any missing resource key makes this
            /// method throw KeyNotFoundException, so no partly built cell is returned.
            /// </summary>
            internal object LoadDataTemplate() {
                var cell = new CustomCell();
                var nameScope = new NameScope();
                // The name scope is attached to the cell, so "RangeCellSlider" resolves only
                // within this cell instance and does not clash with other cells built from the
                // same template.
                NameScope.SetNameScope(cell, nameScope);

                var slider = new Slider();
                ((INameScope)nameScope).RegisterName("RangeCellSlider", slider);
                // StyleId is filled in only when it is still unset, so a value already assigned
                // elsewhere is kept.
                if (slider.StyleId == null) {
                    slider.StyleId = "RangeCellSlider";
                }

                cell.SetValue(CustomCell.UseFullSizeProperty, true);

                var layout = new StackLayout {
                    Orientation = StackOrientation.Vertical,
                    BackgroundColor = FindStaticResource<Color>("SettingsCellBackgroundColor"),
                    Spacing = 0d,
                    Margin = new Thickness(0d, 4d, 10d, 4d)
                };

                var nameLabel = new Label {
                    TextColor = FindStaticResource<Color>("SettingsCellPrimaryTextColor"),
                    FontSize = FindStaticResource<double>("SettingsBaseFontSize+"),
                    Margin = new Thickness(14d, 0d, 0d, 0d)
                };
                nameLabel.SetBinding(Label.TextProperty, "Name");
                layout.Children.Add(nameLabel);

                var grid = new Grid { ColumnSpacing = 0d };
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                // The second column's width is read from a resource that can hold a plain double
                // rather than a GridLength. ConvertResource handles that case.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = FindStaticResource<GridLength>("WidthValueUnit") });

                // These paths are resolved against the BindingContext the slider inherits from the
                // cell, which is the settings item.
                slider.SetBinding(Slider.ValueProperty, "DoubleValue");
                slider.SetBinding(VisualElement.IsEnabledProperty, "IsEnabled");
                slider.MinimumTrackColor = FindStaticResource<Color>("SecondColor");
                slider.MaximumTrackColor = Color.DarkGray;
                if (Device.RuntimePlatform == Device.iOS) {
                    slider.Margin = new Thickness(14d, 0d, 0d, 0d);
                }

                var addStepBehavior = new AddStepToSliderBehavior();
                // The binding source is the slider itself with the path BindingContext.Step, so
                // the behavior always follows whichever item the slider is currently bound to.
                addStepBehavior.SetBinding(AddStepToSliderBehavior.StepProperty, new Binding("BindingContext.Step", source: slider));
                addStepBehavior.SetBinding(AddStepToSliderBehavior.DataErrorProperty, new Binding("BindingContext.DataError", source: slider));
                slider.Behaviors.Add(addStepBehavior);

                var fixValuesBehavior = new FixSliderValuesBindingBehavior();
                fixValuesBehavior.SetBinding(FixSliderValuesBindingBehavior.MinimumProperty, new Binding("BindingContext.MinValue", source: slider));
                fixValuesBehavior.SetBinding(FixSliderValuesBindingBehavior.MaximumProperty, new Binding("BindingContext.MaxValue", source: slider));
                // This behavior receives OriginalDoubleValue, a different item property from
                // DoubleValue, which drives the slider's Value directly.
                fixValuesBehavior.SetBinding(FixSliderValuesBindingBehavior.DoubleValueProperty, new Binding("BindingContext.OriginalDoubleValue", source: slider));
                fixValuesBehavior.SetBinding(FixSliderValuesBindingBehavior.DataErrorProperty, new Binding("BindingContext.DataError", source: slider));
                slider.Behaviors.Add(fixValuesBehavior);

                // No column is set here, so the slider stays in column 0, the star-width column,
                // and takes all space left over by the fixed value column.
                grid.Children.Add(slider);

                var valueStack = new StackLayout {
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Center,
                    Spacing = 0d
                };
                // The readout sits in the fixed-width column 1 and is right-aligned inside it.
                Grid.SetColumn(valueStack, 1);

                var valueLabel = new Label {
                    TextColor = FindStaticResource<Color>("SettingsCellSecondaryTextColor"),
                    FontSize = FindStaticResource<double>("SettingsBaseFontSize")
                };
                // The converter gets the slider instance itself as its parameter, not a constant.
                valueLabel.SetBinding(Label.TextProperty, new Binding("DoubleValue",
                    converter: FindStaticResource<IValueConverter>("MinimaxValueConverter"),
                    converterParameter: slider));
                valueStack.Children.Add(valueLabel);

                var unitLabel = new Label {
                    TextColor = FindStaticResource<Color>("SettingsCellSecondaryTextColor"),
                    FontSize = FindStaticResource<double>("SettingsBaseFontSize"),
                    Margin = new Thickness(4d, 0d, 0d, 0d)
                };
                unitLabel.SetBinding(Label.TextProperty, "Unit");
                // The unit text is hidden when IsMinimax is true, because InvertedBoolConverter
                // flips the flag. For example, IsMinimax = false gives IsVisible = true.
                unitLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsMinimax",
                    converter: FindStaticResource<IValueConverter>("InvertedBoolConverter")));
                valueStack.Children.Add(unitLabel);

                grid.Children.Add(valueStack);
                layout.Children.Add(grid);

                var descriptionLabel = new Label {
                    TextColor = FindStaticResource<Color>("SettingsCellSecondaryTextColor"),
                    FontSize = FindStaticResource<double>("SettingsBaseFontSize-"),
                    Margin = new Thickness(14d, 0d, 0d, 6d)
                };
                descriptionLabel.SetBinding(Label.TextProperty, "Description");
                // The same Description string drives both the text and, through
                // StringToBooleanConverter, whether the label is shown.
                descriptionLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("Description",
                    converter: FindStaticResource<IValueConverter>("StringToBooleanConverter")));
                layout.Children.Add(descriptionLabel);

                // The content is assigned only after the whole layout tree is built.
                cell.SetValue(CustomCell.ContentProperty, layout);
                return cell;
            }

            /// <summary>
            /// Entries in parentValues are searched in order and the first match wins. Entries that
            /// are not VisualElements, or that have no Resources, are skipped. For example, a key
            /// defined both on a parent and in the application resources returns the parent's
            /// value.
            /// </summary>
            private T FindStaticResource<T>(string key) {
                if (parentValues != null) {
                    foreach (var parent in parentValues) {
                        var resources = (parent as VisualElement)?.Resources;
                        if (resources != null && resources.TryGetValue(key, out var value)) {
                            return ConvertResource<T>(value);
                        }
                    }
                }
                var applicationResources = Application.Current?.Resources;
                if (applicationResources != null && applicationResources.TryGetValue(key, out var applicationValue)) {
                    return ConvertResource<T>(applicationValue);
                }
                throw new KeyNotFoundException($"StaticResource not found for key {key}");
            }

            /// <summary>
            /// The value is returned unchanged when it already has type T.
            /// </summary>
            private static T ConvertResource<T>(object value) {
                if (value is T result) {
                    return result;
                }
                // XAML resources may hold a different type than asked for, for example a double
                // for a GridLength, so an op_Implicit on the value's type or on T returning exactly T
                // and accepting the value is tried before the plain cast.
                var implicitOperator = value?.GetType().GetRuntimeMethods()
                    .Concat(typeof(T).GetRuntimeMethods())
                    .FirstOrDefault(method => method.IsStatic && method.Name == "op_Implicit" && method.ReturnType == typeof(T)
                        && method.GetParameters()[0].ParameterType.GetTypeInfo().IsAssignableFrom(value.GetType().GetTypeInfo()));
                // The value's own type is listed before T in the Concat, so an operator declared
                // on the value's type wins over one declared on T. The value is passed as the
                // operator's only argument.
                if (implicitOperator != null) {
                    return (T)implicitOperator.Invoke(null, new[] { value });
                }
                // If nothing else applies, the plain cast throws InvalidCastException for an
                // unrelated type. A null value becomes null for a reference type T, but throws for
                // a value type T.
                return (T)value;
            }
        }
    }
}
