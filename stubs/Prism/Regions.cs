// Stand-in for Prism 4's Microsoft.Practices.Prism.Regions (no registry serves Prism): only the
// members this program calls. A region hands each view it is given to the shell, which shows it.
using System;
using System.Collections.Generic;

namespace Microsoft.Practices.Prism.Regions
{
    public interface IRegion
    {
        void Add(object view);
    }

    public interface IRegionManager
    {
        IDictionary<string, IRegion> Regions { get; }
        void RequestNavigate(string regionName, Uri source);
    }

    public class Region : IRegion
    {
        private readonly Action<object> _show;

        public Region(Action<object> show)
        {
            _show = show;
        }

        public void Add(object view)
        {
            _show(view);
        }
    }

    public class RegionManager : IRegionManager
    {
        private readonly Func<string, object> _resolveView;

        /// <param name="resolveView">Builds the view registered under a navigation name.</param>
        public RegionManager(Func<string, object> resolveView)
        {
            _resolveView = resolveView;
        }

        public IDictionary<string, IRegion> Regions { get; } = new Dictionary<string, IRegion>();

        public void RequestNavigate(string regionName, Uri source)
        {
            Regions[regionName].Add(_resolveView(source.OriginalString));
        }
    }
}
