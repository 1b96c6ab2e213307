/*
 * Holds the MVVM pieces that the modules share: views that expose a view model, a base class that
 * raises property-change notifications, the name of the content region, and the four events that
 * screens publish and Main turns into window actions.
 */
using System.ComponentModel;
using Microsoft.Practices.Prism.Events;

namespace TordalorAppDeployInfrastructure
{
    public interface IViewModel
    {
    }

    public interface IView
    {
        IViewModel ViewModel { get; set; }
    }

    public abstract class ViewModelBase : IViewModel, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Pass the property's name. A null or empty name makes WPF bindings refresh every
        /// property.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    public static class RegionNames
    {
        /// <summary>
        /// The key under which Bootstrapper stores the region that passes views to the window.
        /// </summary>
        public const string ContentRegion = "ContentRegion";
    }

    /// <summary>Closes the program.</summary>
    public class CloseEvent : CompositePresentationEvent<object>
    {
    }

    /// <summary>Launches the entry point it carries, then closes the program.</summary>
    public class LaunchAppEvent : CompositePresentationEvent<string>
    {
    }

    /// <summary>Brings the window forward.</summary>
    public class ShowEvent : CompositePresentationEvent<object>
    {
    }

    /// <summary>Restarts the program as administrator.</summary>
    public class UacRestartEvent : CompositePresentationEvent<object>
    {
    }
}
