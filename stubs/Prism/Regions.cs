// Stand-in for Prism 4's regions and navigation (Microsoft.Practices.Prism.Regions) and its UriQuery,
// written from how the program calls them. A region holds its views and its active view, and
// raises PropertyChanged when the active view changes, so a shell can bind a content host to it
// with no WPF type here.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Unity;

namespace Microsoft.Practices.Prism
{
    /// <summary>Name/value pairs of a navigation target, written as "?a=b&amp;c=d".</summary>
    public class UriQuery
    {
        private readonly List<KeyValuePair<string, string>> _entries = new List<KeyValuePair<string, string>>();

        public UriQuery()
        {
        }

        public UriQuery(string query)
        {
            foreach (var pair in (query ?? string.Empty).Split(new[] { '?', '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var eq = pair.IndexOf('=');
                Add(Uri.UnescapeDataString(eq < 0 ? pair : pair.Substring(0, eq)),
                    eq < 0 ? string.Empty : Uri.UnescapeDataString(pair.Substring(eq + 1)));
            }
        }

        public void Add(string name, string value) => _entries.Add(new KeyValuePair<string, string>(name, value));

        /// <summary>The first value under the name, or null when it is absent.</summary>
        public string this[string name] => _entries.Where(e => e.Key == name).Select(e => e.Value).FirstOrDefault();

        public override string ToString() => _entries.Count == 0 ? string.Empty
            : "?" + string.Join("&", _entries.Select(e => Uri.EscapeDataString(e.Key) + "=" + Uri.EscapeDataString(e.Value)));
    }
}

namespace Microsoft.Practices.Prism.Regions
{
    public class NavigationContext
    {
        public NavigationContext(UriQuery parameters)
        {
            Parameters = parameters;
        }

        public UriQuery Parameters { get; private set; }
    }

    public interface INavigationAware
    {
        bool IsNavigationTarget(NavigationContext navigationContext);
        void OnNavigatedFrom(NavigationContext navigationContext);
        void OnNavigatedTo(NavigationContext navigationContext);
    }

    public interface IRegion : INotifyPropertyChanged
    {
        string Name { get; }
        IList<object> Views { get; }
        object ActiveView { get; }
        void Add(object view);
        void Activate(object view);
        void RequestNavigate(string target);
    }

    public interface IRegionManager
    {
        IRegion this[string regionName] { get; }
        IRegionManager RegisterViewWithRegion(string regionName, Type viewType);
        void RequestNavigate(string regionName, string target);
    }

    public class Region : IRegion
    {
        private readonly IUnityContainer _container;
        private object _activeView;

        public Region(string name, IUnityContainer container)
        {
            Name = name;
            _container = container;
            Views = new List<object>();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string Name { get; private set; }

        public IList<object> Views { get; private set; }

        public object ActiveView
        {
            get { return _activeView; }
        }

        public void Add(object view)
        {
            if (!Views.Contains(view)) Views.Add(view);
        }

        public void Activate(object view)
        {
            Add(view);
            _activeView = view;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ActiveView)));
        }

        /// <summary>
        /// Navigates to "Full.Type.Name?a=b". As in Prism, the view left is told first; then a view
        /// of that type already in the region is reused when its view model (or the view) accepts
        /// the context as a navigation target, otherwise a new one is resolved from the container
        /// under that name. The view reached is told after it is active.
        /// </summary>
        public void RequestNavigate(string target)
        {
            var q = target.IndexOf('?');
            var name = q < 0 ? target : target.Substring(0, q);
            var context = new NavigationContext(new UriQuery(q < 0 ? null : target.Substring(q)));
            NavigationAware(_activeView)?.OnNavigatedFrom(context);
            var view = Views.FirstOrDefault(v => v.GetType().FullName == name
                                                 && (NavigationAware(v)?.IsNavigationTarget(context) ?? true));
            if (view == null)
            {
                if (!_container.IsRegistered<object>(name))
                    throw new InvalidOperationException("No view is registered for navigation as " + name);
                view = _container.Resolve<object>(name);
            }
            Activate(view);
            NavigationAware(view)?.OnNavigatedTo(context);
        }

        /// <summary>The view itself, or its DataContext, when it takes part in navigation.</summary>
        private static INavigationAware NavigationAware(object view)
        {
            return view as INavigationAware
                   ?? view?.GetType().GetProperty("DataContext")?.GetValue(view) as INavigationAware;
        }
    }

    /// <summary>Creates regions on first use; views are resolved from the Unity container.</summary>
    public class RegionManager : IRegionManager
    {
        private readonly IUnityContainer _container;
        private readonly Dictionary<string, IRegion> _regions = new Dictionary<string, IRegion>();

        public RegionManager(IUnityContainer container)
        {
            _container = container;
        }

        public IRegion this[string regionName]
        {
            get
            {
                if (!_regions.TryGetValue(regionName, out var region)) _regions[regionName] = region = new Region(regionName, _container);
                return region;
            }
        }

        public IRegionManager RegisterViewWithRegion(string regionName, Type viewType)
        {
            this[regionName].Activate(_container.Resolve(viewType));
            return this;
        }

        public void RequestNavigate(string regionName, string target)
        {
            this[regionName].RequestNavigate(target);
        }
    }
}
