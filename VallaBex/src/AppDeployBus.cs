/*
 * Runs a staged application update: it loads configuration, fetches a deployment manifest,
 * downloads and checks every application file into a fresh directory, renames that directory after
 * the new version, and saves the new version and entry point. All state passes through one
 * DeploymentContext. GetConfiguration fills the configurations, CheckForUpdateAsync the deployment
 * manifest, and DownloadUpdateAsync the application manifest, download directory and the list of
 * executed commands in State. InstallUpdateAsync adds to that list and RollbackUpdateAsync undoes
 * it in reverse, so the calls only work in that order. Each async method runs in its own started
 * task, reports progress through the callback, and returns failures in TaskResult.Error instead of
 * throwing.
 */
using VallaBex.Commands;
using TordalorAppDeployInterfaces;
using TordalorAppDeployModels;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;

namespace VallaBex
{
    public class AppDeployBus : IAppDeployBus
    {
        private IAppDeployService _service;
        private IAppConfigurationRepository _repository;
        /// <summary>
        /// Created once per bus and shared by every step; each method reads what earlier methods
        /// stored here, so one bus instance serves one update run.
        /// </summary>
        private DeploymentContext _context;
        private IInstallLogService _installLogService;
        private ICertificateManager _certificateManager;
        private ICommandLineService _commandLine;
        private IAppDeployConfigurationRepository _appDeployRepository;
        private ILogService _logService;

        public AppDeployBus(IAppDeployService service, IAppConfigurationRepository repository, IInstallLogService installLogService, ICertificateManager certificateManager, ICommandLineService commandLine, IAppDeployConfigurationRepository appDeployRepository,ILogService logService)
        {
            _appDeployRepository = appDeployRepository;
            _service = service;
            _repository = repository;
            _context = new DeploymentContext();
            _installLogService = installLogService;
            _certificateManager = certificateManager;
            _commandLine = commandLine;
            _logService = logService;
        }

        #region IAppDeployBus
        public ICommandLineService CommandLine
        {
            get { return _commandLine; }
        }

        public DeploymentContext Context
        {
            get { return _context; }
        }

        /// <summary>
        /// Unlike the async methods, failures here are logged through _logService and rethrown, so
        /// the caller sees the exception itself.
        /// </summary>
        public void GetConfiguration()
        {
            _logService.WriteEntry($"Reading configuration {_commandLine.ApplicationId}");
            try
            {
                // Must load before the application configuration is used, because RootDirectory
                // below is built from its ApplicationsDirectory.
                _context.AppDeployConfiguration = _appDeployRepository.GetConfiguration();
                _context.ApplicationConfiguration = _repository.GetConfiguration(_commandLine.ApplicationId);
                // The stored signing certificate is replaced by the command-line path, and the
                // certificate manager is opened with that path.
                _context.ApplicationConfiguration.SigningCertificate = _commandLine.CertificatePath;
                _context.ApplicationConfiguration.RootDirectory = Path.Combine(_context.AppDeployConfiguration.ApplicationsDirectory, _context.ApplicationConfiguration.ApplicationId);
                if (_context.ApplicationConfiguration != null)
                    _certificateManager.Open(_context.ApplicationConfiguration.SigningCertificate);
            }
            catch (Exception e)
            {
                _logService.WriteEntry(e.Message);
                throw e;
            }
        }

        /// <summary>
        /// Result is true whenever a deployment manifest for the current version was obtained; it
        /// does not compare versions, so it does not by itself mean a newer version exists.
        /// </summary>
        public Task<TaskResult<bool>> CheckForUpdateAsync(EventHandler<DeploymentProgress> callback)
        {
            // This log line runs on the caller's thread before the task starts; GetConfiguration
            // must already have run or ApplicationConfiguration is null here.
            _installLogService.WriteEntry($"Checking for update {_context.ApplicationConfiguration.CurrentVersion}");
            var task = new Task<TaskResult<bool>>(() =>
            {
                var taskResult = new TaskResult<bool>();
                try
                {
                    _installLogService.WriteEntry($"Downloading deployment manifest...");
                    Thread.Sleep(1000);

                    var progress = new DeploymentProgress();
                    progress.Name = "Deployment Manifest";
                    progress.Percentage = 0;
                    // The callback is invoked on the task's thread, not the caller's.
                    callback(this, progress);

                    _context.DeploymentManifest = _service.GetDeploymentManifest(_context.ApplicationConfiguration.ApplicationId, _context.ApplicationConfiguration.CurrentVersion);
                    if (_context.DeploymentManifest == null)
                        throw new Exception("Unable to download manifest.");
                    _installLogService.WriteEntry($"Current Version {_context.DeploymentManifest.Version}, Minimum Version {_context.DeploymentManifest.MinimumVersion}");
                    taskResult.Result = true;
                }
                catch (Exception e)
                {
                    taskResult.Error = e.Message;
                    _installLogService.WriteEntry(e.Message);
                }
                return taskResult;
            });
            task.Start();
            return task;
        }

        public Task<TaskResult<bool>> DownloadUpdateAsync(EventHandler<DeploymentProgress> callback)
        {
            _installLogService.WriteEntry($"Downloading update...");

            var cmds = new List<ICommand>();
            // The command list goes into the context before any work starts, so a failed download
            // still leaves a list of whatever steps ran for RollbackUpdateAsync to undo.
            _context.State = cmds;

            var task = new Task<TaskResult<bool>>(() =>
            {
                var taskResult = new TaskResult<bool>();
                try
                {
                    Thread.Sleep(1000);

                    _installLogService.WriteEntry($"Downloading application manifest...");
                    _context.ApplicationManifest = _service.GetApplicationManifest(_context.ApplicationConfiguration.ApplicationId);
                    if (_context.ApplicationManifest == null)
                        throw new Exception("Unable to download application manifest.");
                    _installLogService.WriteEntry($"Downloaded application manifest");

                    // A new GUID-named directory under the application root keeps each download
                    // apart from installed versions and from earlier downloads.
                    var downloadDir = Path.Combine(_context.ApplicationConfiguration.RootDirectory, Guid.NewGuid().ToString());
                    _installLogService.WriteEntry($"Creating temporary download directory [{downloadDir}]...");
                    var cmd = new CreateDirectoryCommand(downloadDir);
                    cmd.Execute();
                    // Commands are recorded only after Execute returns, so a step that threw is
                    // never undone.
                    cmds.Add(cmd);
                    _installLogService.WriteEntry($"Created temporary download directory [{downloadDir}]");

                    // All directories are created before any file is downloaded. Each missing
                    // level is created and recorded separately so rollback can delete them deepest
                    // first.
                    foreach (var af in _context.ApplicationManifest.Files)
                    {
                        var fileName = GetFilePathInside(downloadDir, af.DestinationPath, af.Name);
                        if (!Directory.Exists(Path.GetDirectoryName(fileName)))
                        {
                            var dirName = Path.GetDirectoryName(fileName);
                            // Assumes the resolved file path starts with downloadDir as written.
                            // Example: downloadDir D and file bin\x64\a.dll give D\bin\x64, then
                            // bin\x64, then parts bin and x64, creating D\bin and then D\bin\x64.
                            dirName = dirName.Substring(downloadDir.Length);
                            dirName = dirName.TrimStart(Path.DirectorySeparatorChar);
                            var dirSplit = dirName.Split(Path.DirectorySeparatorChar);
                            var directory = downloadDir;
                            foreach (var part in dirSplit)
                            {
                                directory = Path.Combine(directory, part);
                                if (!Directory.Exists(directory))
                                {
                                    _installLogService.WriteEntry($"Creating directory [{directory}]...");
                                    var mkDir = new CreateDirectoryCommand(directory);
                                    mkDir.Execute();
                                    cmds.Add(mkDir);
                                }
                            }
                        }
                    }

                    // Example: 4 files give a step of 25, so the callback reports 25, 50, 75 and
                    // 100. Progress is reported before each file is fetched, so 100 appears before
                    // the last download.
                    var step = 100.0 / _context.ApplicationManifest.Files.Count;
                    var percentage = 0.0;

                    _installLogService.WriteEntry($"Downloading {_context.ApplicationManifest.Files.Count} files...");
                    foreach (var f in _context.ApplicationManifest.Files)
                    {
                        percentage = percentage + step;
                        var progress = new DeploymentProgress();
                        progress.Name = f.Name;
                        progress.Percentage = (int)percentage;
                        callback(this, progress);

                        byte[] data = null;
                        _installLogService.WriteEntry($"Downloading file [{Path.Combine(f.DestinationPath, f.Name)}]...");
                        // The manifest decides how files are fetched: the legacy path asks by
                        // application id and file id, the other by manifest, destination path and
                        // name.
                        if (_context.DeploymentManifest.UseLegacyService)
                        {
                            data = _service.GetFile(_context.ApplicationConfiguration.ApplicationId, f.Id);
                        } else
                        {
                            data = _service.GetFileDirectly(_context.DeploymentManifest, f.DestinationPath, f.Name);
                        }
                        if (data == null)
                            throw new Exception($"Unable to download file [{f.Name}].");

                        _installLogService.WriteEntry($"Validating file [{f.Name}]...");
                        // The digest is checked before anything is written, so a file that fails
                        // the check never reaches disk and the whole download stops.
                        if (!_certificateManager.IsValidDigest(data,f.Digest))
                            throw new Exception($"Invalid digest for file [{f.Name}].");

                        var destinationPath = GetFilePathInside(downloadDir, f.DestinationPath, f.Name);
                        _installLogService.WriteEntry($"Writing file [{f.Name}]...");
                        var createFile = new CreateFileCommand(destinationPath, data);
                        createFile.Execute();
                        cmds.Add(createFile);

                    }
                    _installLogService.WriteEntry($"Download complete");
                    // Set only after every file is written; InstallUpdateAsync renames this
                    // directory.
                    _context.DownloadDirectory = downloadDir;
                    taskResult.Result = true;
                }
                catch (Exception e)
                {
                    _installLogService.WriteEntry(e.Message);
                    taskResult.Error = e.Message;
                }
                return taskResult;
            });
            task.Start();
            return task;
        }

        public Task<TaskResult<bool>> InstallUpdateAsync(EventHandler<DeploymentProgress> callback)
        {
            _installLogService.WriteEntry("Installing update");
            // Taken from the list DownloadUpdateAsync stored, so the rename below joins the same
            // rollback history as the download.
            var cmds = (_context.State as List<ICommand>);

            var task = new Task<TaskResult<bool>>(() =>
            {
                var taskResult = new TaskResult<bool>();
                try
                {
                    Thread.Sleep(1000);
                    
                    // Only one step is added below. Example: 10 files report 0 and then 10.
                    var step = 100.0 / _context.ApplicationManifest.Files.Count;
                    var percentage = 0.0;

                    var progress = new DeploymentProgress();
                    progress.Name = _context.DownloadDirectory;
                    progress.Percentage = (int)percentage;
                    callback(this, progress);

                    var dirInfo = new DirectoryInfo(_context.DownloadDirectory);
                    var versionDirectory = Path.Combine(dirInfo.Parent.FullName, _context.DeploymentManifest.Version);
                    var suffix = 0;
                    var candidateDirectory = versionDirectory;
                    // Picks the first unused name. Example: if 1.2.0 and 1.2.0_0 both exist,
                    // 1.2.0_1 is used. The search stops after 999 suffixes.
                    while(Directory.Exists(candidateDirectory) && suffix < 999)
                    {
                        _installLogService.WriteEntry($"Directory [{candidateDirectory}] already exists");
                        candidateDirectory = $"{versionDirectory}_{suffix}";
                        suffix++;
                    }
                    versionDirectory = candidateDirectory;
                    _installLogService.WriteEntry($"Renaming directory [{_context.DownloadDirectory}] to [{versionDirectory}]");
                    var cmd = new RenameDirectoryCommand(_context.DownloadDirectory, versionDirectory);
                    cmd.Execute();
                    // Rollback undoes this rename first, because it is the last command in the
                    // list, and the files move back under the download directory before they are
                    // deleted.
                    cmds.Add(cmd);
                    _installLogService.WriteEntry($"Renamed directory [{_context.DownloadDirectory}] to [{versionDirectory}]");

                    percentage = percentage + step;
                    progress = new DeploymentProgress();
                    progress.Name = versionDirectory;
                    progress.Percentage = (int)percentage;
                    callback(this, progress);


                    // An empty string is stored when the manifest names no entry point. Otherwise
                    // the file must exist inside the renamed directory or the install fails before
                    // the configuration is saved.
                    var entryPoint = "";
                    if (!String.IsNullOrEmpty(_context.DeploymentManifest.EntryPoint))
                    {
                        entryPoint = Path.Combine(versionDirectory, _context.DeploymentManifest.EntryPoint);
                        if (!File.Exists(entryPoint))
                            throw new Exception("Unable to locate entry point.");
                    }

                    // The new version is saved only after the files are in place, so a failure
                    // above keeps the old CurrentVersion in the repository.
                    _context.ApplicationConfiguration.CurrentVersion = _context.DeploymentManifest.Version;
                    _context.ApplicationConfiguration.EntryPoint = entryPoint;
                    _installLogService.WriteEntry("Updating application configuration...");
                    _repository.UpdateConfiguration(_context.ApplicationConfiguration);
                    _installLogService.WriteEntry("Updatied application configuration");
                    _installLogService.WriteEntry("Install complete");

                    taskResult.Result = true;
                }
                catch (Exception e)
                {
                    _installLogService.WriteEntry(e.Message);
                    taskResult.Error = e.Message;
                }

                return taskResult;
            });
            task.Start();
            return task;
        }

        public Task<TaskResult<bool>> RollbackUpdateAsync(EventHandler<DeploymentProgress> callback)
        {
            _installLogService.WriteEntry("Rolling back update...");

            var task = new Task<TaskResult<bool>>(() =>
            {
                var taskResult = new TaskResult<bool>();
                try
                {
                    Thread.Sleep(1000);

                    // Copied to an array and walked from the end, so later steps are undone first:
                    // the rename, then files, then directories, deepest first. The directory
                    // deletes only work on empty directories.
                    var cmds = (_context.State as List<ICommand>).ToArray();

                    // Example: 5 commands give a step of 20. The reported item index counts down
                    // from 4 while the percentage rises to 100.
                    var step = (100.0 / cmds.Count());
                    var percentage = 0.0;

                    var progress = new DeploymentProgress();
                    progress.Name = $"{cmds.Length} item(s)";
                    progress.Percentage = (int)percentage;
                    callback(this, progress);

                    Thread.Sleep(1000);


                    _installLogService.WriteEntry($"Rolling back {cmds.Length} item(s)...");
                    for (int i = (cmds.Length - 1); i >= 0; i--)
                    {
                        var cmd = cmds[i];

                        percentage = percentage + step;
                        progress = new DeploymentProgress();
                        progress.Name = $"Item {i}";
                        progress.Percentage = (int)percentage;
                        callback(this, progress);

                        _installLogService.WriteEntry($"Rolling back item [{cmd.Description}]...");
                        cmd.Undo();
                        _installLogService.WriteEntry($"Rolled back item [{cmd.Description}]");
                    }

                    Thread.Sleep(1000);
                    _installLogService.WriteEntry("Rolled back update ");

                    taskResult.Result = true;
                }
                catch (Exception e)
                {
                    _installLogService.WriteEntry(e.Message);
                    taskResult.Error = e.Message;
                }

                return taskResult;
            });
            task.Start();
            return task;
        }

        public void RegisterApplication()
        {
            var cfg = _appDeployRepository.GetConfiguration();


            var ac = new ApplicationConfiguration()
            {
                ApplicationId = _commandLine.ApplicationId,
                CurrentVersion = "0.0.0.0",
                RootDirectory = $"{cfg.InstallationDirectory}\\{_commandLine.ApplicationId}",
                SigningCertificate = Convert.ToBase64String(File.ReadAllBytes(_commandLine.CertificatePath)),
                EntryPoint = "",
                IsInstalledForAllUsers = true
            };
            _repository.UpdateConfiguration(ac);
        }

        /// <summary>
        /// Returns true when the current Windows identity is not in the Administrators role.
        /// </summary>
        public bool GetUACRequirement()
        {
            _installLogService.WriteEntry("Get UAC", true);
            WindowsIdentity identity = WindowsIdentity.GetCurrent();
            WindowsPrincipal principal = new WindowsPrincipal(identity);
            return !principal.IsInRole(WindowsBuiltInRole.Administrator);
        }

        /// <summary>
        /// Resolves a manifest path to a full path and refuses any result outside baseDirectory.
        /// Example: base C:\apps\g with bin and a.dll gives C:\apps\g\bin\a.dll, which is accepted;
        /// ..\.. with x.exe resolves to C:\x.exe and throws.
        /// </summary>
        private static string GetFilePathInside(string baseDirectory, string relativeDirectory, string fileName)
        {
            // The trailing separator stops a sibling such as C:\apps\g2 from matching the root
            // C:\apps\g. The comparison ignores case.
            var root = Path.GetFullPath(baseDirectory).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            var fullName = Path.GetFullPath(Path.Combine(Path.GetFullPath(Path.Combine(baseDirectory, relativeDirectory)), fileName));
            if (!fullName.StartsWith(root, StringComparison.OrdinalIgnoreCase))
                throw new Exception($"Invalid file path [{Path.Combine(relativeDirectory, fileName)}].");
            return fullName;
        }

        #endregion
    }
}
