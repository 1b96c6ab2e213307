/*
 * Drives the start-up update-check screen and reports progress through the bound Title, Status and
 * ProgressPercentage properties. The constructor reads configuration through the deploy bus and
 * then checks for an update. The result decides the next step: publish an event that launches the
 * current entry point, or show the window with an update offer. Once a manifest arrives, three
 * commands can be used: go to the update screen, skip and launch, or restart elevated.
 */
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Prism.Regions;
using TordalorAppDeployInfrastructure;
using TordalorAppDeployInterfaces;
using TordalorAppDeployModels;
using System;
using System.Drawing;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using UpdateModule;

namespace UpdateCheckModule
{
    public class UpdateCheckProgressViewModel : ViewModelBase, IUpdateCheckProgressViewModel
    {
        private IEventAggregator _eventAggregator;
        private IRegionManager _regionManager;
        private IAppDeployBus _appDeployBus;

        public DelegateCommand UpdateCommand { get; set; }
        public DelegateCommand SkipCommand { get; set; }
        public DelegateCommand UacRestartCommand { get; set; }

        /// <summary>
        /// The setter notifies the view and re-queries all three commands, so those commands must
        /// exist before any code path assigns a manifest.
        /// </summary>
        private DeploymentManifest _DeploymentManifest;
        public DeploymentManifest DeploymentManifest
        {
            get { return _DeploymentManifest; }
            set
            {
                _DeploymentManifest = value;
                OnPropertyChanged("DeploymentManifest");
                UpdateCommand.RaiseCanExecuteChanged();
                SkipCommand.RaiseCanExecuteChanged();
                UacRestartCommand.RaiseCanExecuteChanged();
            }
        }

        private int _ProgressPercentage;
        public int ProgressPercentage
        {
            get { return _ProgressPercentage; }
            set { _ProgressPercentage = value; OnPropertyChanged("ProgressPercentage"); }
        }

        private string _Title;
        public string Title
        {
            get { return _Title; }
            set { _Title = value; OnPropertyChanged("Title"); }
        }


        private string _Status;
        public string Status
        {
            get { return _Status; }
            set { _Status = value; OnPropertyChanged("Status"); }
        }

        private bool _HideProgress;
        public bool HideProgress
        {
            get { return _HideProgress; }
            set { _HideProgress = value; OnPropertyChanged("HideProgress"); }
        }

        public UpdateCheckProgressViewModel(IAppDeployBus appDeployBus, IEventAggregator eventAggregator, IRegionManager regionManager, ILogService logService)
        {
            _appDeployBus = appDeployBus;
            _regionManager = regionManager;
            _eventAggregator = eventAggregator;

            // Set through the property so the view gets a change notification; the value read from
            // the bus replaces it later.
            RequireUAC = true;

            // Commands are created before the configuration read, so they exist even if the
            // constructor returns early; with no manifest, every CanExecute returns false.
            UpdateCommand = new DelegateCommand(Update, CanUpdate);
            SkipCommand = new DelegateCommand(Skip, CanSkip);
            UacRestartCommand = new DelegateCommand(UacRestart, CanUacRestart);

            Title = UpdateCheckProgressStrings.CheckingForUpdate;
            Status = UpdateCheckProgressStrings.ReadingConfiguration;
            ProgressPercentage = 0;

            // If configuration cannot be read, the error is logged, a CloseEvent is published and
            // nothing further runs: no UAC lookup and no update check.
            try
            {
                logService.WriteEntry("Retrieving configuration...");
                _appDeployBus.GetConfiguration();
            }
            catch (Exception ex)
            {
                logService.WriteEntry(ex.Message);
                _eventAggregator.GetEvent<CloseEvent>().Publish(null);
                return;
            }

            // Assigned to the field directly, so no RequireUAC change notification is raised for
            // this value.
            _RequireUAC = _appDeployBus.GetUACRequirement();
            
            if (!_appDeployBus.CommandLine.IgnoreUpdate)
            {

                logService.WriteEntry("Checking for update...");
                // Called for each progress report, showing the item name and its percentage; a
                // report with Percentage 40 moves the bar to 40.
                _appDeployBus.CheckForUpdateAsync((object s, DeploymentProgress e) =>
                {
                    Status = $"{UpdateCheckProgressStrings.Downloading} {e.Name}...";
                    ProgressPercentage = e.Percentage;
                }).ContinueWith((r) =>
                {
                    // The && short-circuits, so r.Result is read only when the task did not fault.
                    bool manifestDownloaded = !r.IsFaulted && r.Result.Result;
                    // A false result or a faulted check is reported as a failed manifest download,
                    // and the current entry point is launched anyway.
                    if (!manifestDownloaded)
                    {
                        Status = UpdateCheckProgressStrings.DownloadingManifestFailed;
                        ProgressPercentage = 100;
                        _eventAggregator.GetEvent<LaunchAppEvent>().Publish(_appDeployBus.Context.ApplicationConfiguration.EntryPoint);
                    }
                    else
                    {
                        // Assigned through the property so the commands re-evaluate now that a
                        // manifest exists.
                        DeploymentManifest = _appDeployBus.Context.DeploymentManifest;

                        Status = UpdateCheckProgressStrings.DownloadingManifestComplete;
                        ProgressPercentage = 100;

                        // With no update available, the app launches at once; otherwise the title
                        // shows the new version, the progress bar is hidden and ShowEvent is
                        // published so the user can choose.
                        if (!_DeploymentManifest.UpdateAvailable)
                            _eventAggregator.GetEvent<LaunchAppEvent>().Publish(_appDeployBus.Context.ApplicationConfiguration.EntryPoint);
                        else
                        {
                            Title = $"{UpdateCheckProgressStrings.UpdateAvailable} {_appDeployBus.Context.DeploymentManifest.Version}";
                            HideProgress = true;
                            _eventAggregator.GetEvent<ShowEvent>().Publish(null);
                        }
                    }

                });
            }
            else
            {
                // IgnoreUpdate on the command line bypasses the check entirely and launches the
                // configured entry point.
                logService.WriteEntry("Skipping check for update");
                _eventAggregator.GetEvent<LaunchAppEvent>().Publish(_appDeployBus.Context.ApplicationConfiguration.EntryPoint);
            }

        }

        private bool _RequireUAC;
        public bool RequireUAC
        {
            get { return _RequireUAC; }
            set { _RequireUAC = value; OnPropertyChanged("RequireUAC"); }
        }

        private void Update()
        {
            // Builds a relative URI from the UpdateProgress type's full name and asks the region
            // manager to navigate the content region to it.
            Uri navigateUri = new Uri(typeof(UpdateProgress).FullName, UriKind.Relative);
            _regionManager.RequestNavigate(RegionNames.ContentRegion, navigateUri);
        }

        private bool CanUpdate()
        {
            if (_DeploymentManifest == null)
                return false;

            return _DeploymentManifest.UpdateAvailable;
        }

        private void Skip()
        {
            _eventAggregator.GetEvent<LaunchAppEvent>().Publish(_appDeployBus.Context.ApplicationConfiguration.EntryPoint);
        }

        /// <summary>
        /// Skip is offered only when a manifest exists and the update is not mandatory;
        /// UpdateRequired set to true disables it even when an update is available.
        /// </summary>
        private bool CanSkip()
        {
            if (_DeploymentManifest == null)
                return false;

            return !_DeploymentManifest.UpdateRequired;
        }

        private void UacRestart()
        {
            _eventAggregator.GetEvent<UacRestartEvent>().Publish(null);
        }

        /// <summary>
        /// Same condition as CanUpdate: the elevated restart is offered whenever the manifest
        /// reports an available update.
        /// </summary>
        private bool CanUacRestart()
        {
            if (_DeploymentManifest == null)
                return false;

            return _DeploymentManifest.UpdateAvailable;
        }

        public string InstallButtonText => UpdateCheckProgressStrings.DownloadAndInstall;
        public string AdminInstallButtonText => UpdateCheckProgressStrings.InstallAsAdmin;
        public string ReleaseNotesText => UpdateCheckProgressStrings.ReleaseNotes;
        public string SkipButtonText => UpdateCheckProgressStrings.Skip;

        /// <summary>
        /// Builds a new WPF bitmap from the system shield icon on every read; Int32Rect.Empty takes
        /// the whole icon.
        /// </summary>
        public ImageSource Shield
        {
            get
            {
                Icon icon = SystemIcons.Shield;
                return Imaging.CreateBitmapSourceFromHIcon(icon.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            }
        }
    }
}
