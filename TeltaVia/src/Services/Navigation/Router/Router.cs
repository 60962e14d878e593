/*
 * Maps URI strings to view-model types through regular expressions and opens the matching view
 * model via IViewModelPresenter. Each route's named regex groups become Autofac named parameters,
 * so captured URI pieces reach the view model's constructor. The generic RouteAsync then awaits a
 * result from the opened page. The non-generic RouteAsync only opens it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using TeltaVia.Services.Navigation.ViewModelLoader;
using TeltaVia.ViewModels.Common;

namespace TeltaVia.Services.Navigation.Router
{
    public class Router : IRouter
    {
        readonly IViewModelPresenter _viewModelPresenter;
        readonly IList<RegexToRoute> _regexToRoutes;
        
        public Router(IViewModelPresenter viewModelPresenter, IDictionary<string, Type> routes)
        {
            _viewModelPresenter = viewModelPresenter;
            // Patterns are compiled once here, kept in the dictionary's enumeration order, which
            // decides which route wins.
            _regexToRoutes = routes.Select(r => new RegexToRoute(r.Key, r.Value)).ToList();
        }
        
        public async Task<TResult> RouteAsync<TResult>(string uri, CancellationToken ct)
        {
            // Open the corresponding view and get the ResultSource
            if(await OpenViewModelAsync(uri, ct) is IResultPageViewModel<TResult> page)
            {
                // The page has already been opened. If it does not implement
                // IResultPageViewModel<TResult>, the exception below follows after the view is
                // shown.
                return await page.ResultSource.GetResultAsync();
            }

            throw new InvalidOperationException("Result route mismatch");
        }
        
        async Task<BaseViewModel> OpenViewModelAsync(string uri, CancellationToken ct)
        {    
            // We are only interested in successful matches and their regions
            var matchingRoute = _regexToRoutes
                .Select(r => new { Match = r.UriRegex.Match(uri), RegexToRoute = r })
                .FirstOrDefault(r => r.Match.Success);

            if (matchingRoute == null)
            {
                throw new InvalidOperationException("Matching route not found.");
            }

            var regexToRoute = matchingRoute.RegexToRoute;
            var match = matchingRoute.Match;

            // Create the actual parameters from regions
            var parameters = regexToRoute.GroupNames 
                .Select(name => new NamedParameter(name, match.Groups[name].Value))
                .Cast<global::Autofac.Core.Parameter>()
                .ToArray(); 
 
            return await _viewModelPresenter.OpenViewModelAsync(regexToRoute.ViewModelType, ct, parameters);
        }

        public async Task RouteAsync(string uri, CancellationToken ct)
        {
            await OpenViewModelAsync(uri, ct);   
        }

        class RegexToRoute
        {
            public RegexToRoute(string uriRegex, Type routeType)
            {
                UriRegex = new Regex(uriRegex);
                ViewModelType = routeType;
                // Group names are cached so they are not recomputed on each routing call.
                GroupNames = UriRegex.GetGroupNames();
            }
            
            public Regex UriRegex { get; }
            public string[] GroupNames { get; }
            public Type ViewModelType { get; }
        }
    }
}
