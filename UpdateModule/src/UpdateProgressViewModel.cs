/*
 * Runs an application update as soon as the view model is constructed: it downloads through the
 * deploy bus, then either installs or rolls back, and reports each step through bindable Title,
 * Status and ProgressPercentage properties. Each asynchronous step is chained with ContinueWith. A
 * failed or faulted step starts a rollback, which ends by enabling the log command. A successful
 * install publishes LaunchAppEvent with the configured entry point. Because the work starts in the
 * constructor, resolving this type is what begins the update.
 */
using System;
using System.Threading;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Prism.Regions;
using TordalorAppDeployInfrastructure;
using TordalorAppDeployModels;
using TordalorAppDeployInterfaces;

namespace UpdateModule
{
  public class UpdateProgressViewModel : ViewModelBase, IUpdateProgressViewModel
    {
        private IEventAggregator _eventAggregator;
        private IRegionManager _regionManager;
        private IAppDeployBus _AppDeployBus;
        private IInstallLogService _installLogService;
        private ApplicationManifest _ApplicationManifest;
        private int _ProgressPercentage;
        private string _Title;
        private string _Status;
        /// <summary>
        /// Starting at true keeps CanViewLog false, so the log command stays disabled until a
        /// rollback has finished.
        /// </summary>
        private bool _HideViewLog = true;
        private DelegateCommand _ViewLogCommand;

        public DelegateCommand ViewLogCommand
        {
            get 
            { 
                return _ViewLogCommand; 
            } 
            set 
            { 
                _ViewLogCommand = value; 
            }   
        }

        public UpdateProgressViewModel(IAppDeployBus appDeployBus, IEventAggregator eventAggregator, IRegionManager regionManager,IInstallLogService installLogService)
        {
            _installLogService = installLogService;
            _regionManager = regionManager;
            _eventAggregator = eventAggregator;
            _AppDeployBus = appDeployBus;
            // DelegateCommand does not re-query CanViewLog on its own, so every place that clears
            // HideViewLog must also call RaiseCanExecuteChanged.
            ViewLogCommand = new DelegateCommand(ViewLog, CanViewLog);

            Title = UpdateProgressStrings.InstallingUpdate;
            Status = UpdateProgressStrings.DownloadingUpdate;
            ProgressPercentage = 0;

            // Each progress report overwrites both status and percentage; for example, a report
            // whose Name is core.dll and whose Percentage is 40 sets Status to the Downloading
            // string, a space, then "core.dll...", and sets the bar to 40.
            _AppDeployBus.DownloadUpdateAsync((s, e) => {
                Status = string.Format("{0} {1}...",UpdateProgressStrings.Downloading,e.Name);
                ProgressPercentage = e.Percentage;

            }).ContinueWith(r => {

                // r.Result.Result is the bool the download task returned; a faulted task takes the
                // rollback path too, before its result is read.
                if(r.IsFaulted || !r.Result.Result) {
                    // Setting the bar to 100 marks the failure at once; rollback progress reports
                    // then replace it with their own percentages.
                    Title = UpdateProgressStrings.UpdateFailed;
                    Status = UpdateProgressStrings.ErrorOccured + "...";
                    ProgressPercentage = 100;
                    // The continuation below does not inspect r2, so it runs the same way whether
                    // the rollback succeeds or faults.
                    _AppDeployBus.RollbackUpdateAsync((s2, e2) =>
                    {
                        Status = string.Format("{0} {1}...", UpdateProgressStrings.Uninstalling, e2.Name);
                        ProgressPercentage = e2.Percentage;
                    }).ContinueWith(r2=>{
                        // The closing status names the version taken from the deployment manifest
                        // in the bus context.
                        Status = string.Format("{0} {1}.", UpdateProgressStrings.ErrorOccured, _AppDeployBus.Context.DeploymentManifest.Version);
                        ProgressPercentage = 100;
                        // The flag must be false before RaiseCanExecuteChanged, so that CanViewLog
                        // is re-evaluated to true.
                        HideViewLog = false;
                        _ViewLogCommand.RaiseCanExecuteChanged();
                        
                    });

                } else {
                    Status = UpdateProgressStrings.DownloadComplete;
                    ProgressPercentage = 100;
                    // The one-second pause blocks this continuation's thread so the completion
                    // text stays in place before StartingInstall replaces it.
                    Thread.Sleep(1000);
                    Status = UpdateProgressStrings.StartingInstall;
                    // The bar is reset to zero so that install progress starts fresh rather than
                    // continuing from the completed download.
                    ProgressPercentage = 0;
                    _AppDeployBus.InstallUpdateAsync((s1, e1) =>
                    {
                        Status = string.Format("{0} {1}...",UpdateProgressStrings.Installing, e1.Name);
                        ProgressPercentage = e1.Percentage;
                    }).ContinueWith(r1 =>
                    {
                        // Same check as the download; a false result or a faulted task triggers the
                        // same rollback sequence.
                        if (r1.IsFaulted || !r1.Result.Result)
                        {
                            Title = UpdateProgressStrings.UpdateFailed;
                            Status = UpdateProgressStrings.ErrorOccured +"...";
                            ProgressPercentage = 100;
                            // This rollback mirrors the one in the download branch, so the screen
                            // ends in the same state whichever phase failed.
                            _AppDeployBus.RollbackUpdateAsync((s2, e2) =>
                            {
                                Status = string.Format("{0} {1}...",UpdateProgressStrings.Uninstalling, e2.Name);
                                ProgressPercentage = e2.Percentage;
                            }).ContinueWith(r2 =>
                            {
                                Status = string.Format("{0} {1}.",UpdateProgressStrings.ErrorOccured,_AppDeployBus.Context.DeploymentManifest.Version);
                                ProgressPercentage = 100;
                                HideViewLog = false;
                                ViewLogCommand.RaiseCanExecuteChanged();
                            });
                        }
                        else
                        {
                            Status = UpdateProgressStrings.InstallComplete;
                            ProgressPercentage = 100;
                            Thread.Sleep(1000);
                            // After the one-second pause, the entry point is handed to
                            // LaunchAppEvent subscribers; the view model changes nothing further
                            // on success.
                            _eventAggregator.GetEvent<LaunchAppEvent>().Publish(_AppDeployBus.Context.ApplicationConfiguration.EntryPoint);
                        }
                    });
                }

            });
        }


        public ApplicationManifest ApplicationManifest
        {
            get
            {
                return _ApplicationManifest;
            }
            set
            {
                _ApplicationManifest = value;
                OnPropertyChanged("ApplicationManifest");
            }
        }

        /// <summary>
        /// These setters raise PropertyChanged on every assignment, even when the value is
        /// unchanged, so each progress report refreshes the bindings.
        /// </summary>
        public int ProgressPercentage
        {
            get
            {
                return _ProgressPercentage;
            }
            set
            {
                _ProgressPercentage = value;
                OnPropertyChanged("ProgressPercentage");
            }
        }

        public string Title
        {
            get
            {
                return _Title;
            }
            set
            {
                _Title = value;
                OnPropertyChanged("Title");
            }
        }

        public string Status
        {
            get
            {
                return _Status;
            }
            set
            {
                _Status = value;
                OnPropertyChanged("Status");
            }
        }

        public bool HideViewLog
        {
            get
            {
                return _HideViewLog;

            }
            set
            {
                _HideViewLog = value;
                OnPropertyChanged("HideViewLog");
            }
        }

        private void ViewLog() {
            // Showing the log is left entirely to the install log service.
            _installLogService.DisplayLog();
        }

        private bool CanViewLog() {
            // This reads the field directly, so it tracks HideViewLog but only takes effect after
            // RaiseCanExecuteChanged is called.
            return !_HideViewLog;
        }


        #region Localization
        /// <summary>
        /// This read-only text comes from the string resources and never raises a change
        /// notification.
        /// </summary>
        public string InstallLogText
        {
            get
            {
                return UpdateProgressStrings.ViewInstallLog;
            }
        }        
        #endregion
    }

   
}
