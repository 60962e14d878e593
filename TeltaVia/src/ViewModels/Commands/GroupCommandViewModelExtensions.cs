/*
 * Creates a GroupCommandViewModel from the container, so its provider is injected, and copies the
 * group's Key and Title and the callback; Icon is not assigned here.
 */
using Autofac;
using TeltaVia.Models.Commands;
using System;

namespace TeltaVia.ViewModels.Commands
{
    public static class GroupCommandViewModelExtensions
    {
        public static GroupCommandViewModel ToViewModel(this GroupCommand groupCommand, Action quickAccessChanged)
        {
            GroupCommandViewModel viewModel = IoC.Container.Resolve<GroupCommandViewModel>();

            viewModel.GroupCommand = groupCommand;

            viewModel.Key = groupCommand.Key;
            viewModel.Title = groupCommand.Title;
            viewModel.QuickAccessChanged = quickAccessChanged;

            return viewModel;
        }
    }
}
