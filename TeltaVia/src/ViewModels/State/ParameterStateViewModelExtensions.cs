/*
 * Maps a ParameterState model onto a ParameterStateViewModel resolved from the IoC container,
 * copying Key and Icon, using Description as Title, and attaching the callback for
 * widget-visibility changes.
 */
using System;
using Autofac;
using TeltaVia.Models.DeviceStates;

namespace TeltaVia.ViewModels.State
{
    public static class ParameterStateViewModelExtensions
    {
        public static ParameterStateViewModel ToViewModel(this ParameterState parameterState, Action visibleInWidgetChanged)
        {
            var viewModel = IoC.Container.Resolve<ParameterStateViewModel>();
            viewModel.Key = parameterState.Key;
            viewModel.Icon = parameterState.Icon;
            viewModel.Title = parameterState.Description;
            viewModel.VisibleInWidgetChanged = visibleInWidgetChanged;
            return viewModel;
        }
    }
}
