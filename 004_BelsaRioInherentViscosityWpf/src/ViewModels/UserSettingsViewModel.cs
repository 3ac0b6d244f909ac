/*
 * Settings-screen view model that loads setting groups, users, autosampler vial positions and
 * solvents from services into observable collections, and exposes Prism commands to add or remove
 * users, solvents and positions, export or import settings, and pick a results folder. A full load
 * runs when the view model is built and again whenever the current user changes. The setting
 * groups are rebuilt on their own when EmbeddedCmdMethodsUpdated or SolventsUpdated is raised.
 * While the groups load, method-keyed settings get the embedded command methods as options and the
 * SolventBeingUsed setting gets the solvents, and groups for the inactive Peltier/HTL mode are
 * flagged hidden. Solvent and position changes are published through the event aggregator, and
 * this class also listens for SolventsUpdated, so its own solvent edits rebuild its setting
 * groups.
 */
using BelsaRio.InherentViscosity.Core.Constants;
using BelsaRio.InherentViscosity.Core.Models;
using BelsaRio.InherentViscosity.Core.Providers;
using BelsaRio.InherentViscosity.Core.Services;
using BelsaRio.InherentViscosity.Wpf.ViewModels.BindableEntities;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Input;
using Application = System.Windows.Application;
using SaveFileDialog = Microsoft.Win32.SaveFileDialog;
using OpenFileDialog = Microsoft.Win32.OpenFileDialog;
using BelsaRio.InherentViscosity.Wpf.PubSubEvents;
using Prism.Commands;
using Prism.Events;

namespace BelsaRio.InherentViscosity.Wpf.ViewModels
{
    /// <summary>
    /// Passes the user provider, the setting notifier and the setting service to BaseViewModel, and
    /// overrides SetLocalUserSettingValue to switch which cooling-mode group is visible.
    /// </summary>
    public class UserSettingsViewModel : BaseViewModel
    {
        private readonly ISolventService solventService;
        private readonly ICurrentUserProvider currentUserProvider;
        private readonly IUserService userService;
        private readonly IUserSettingGroupService userSettingGroupService;
        private readonly IUserSettingService userSettingService;
        private readonly IEmbeddedCommandMethodService embeddedCommandMethodService;
        private readonly IEventAggregator eventAggregator;
        private readonly IExportImportService exportService;
        private readonly IAutoSamplerVialPositionService autoSamplerVialPositionService;
        private readonly IEmbeddedCommandParameterService embeddedCommandParameterService;
        /// <summary>
        /// Backing fields for the delete-enable flags. They are written only by the selection
        /// setters, never by the commands themselves.
        /// </summary>
        private bool deleteSelectedPositionEnable;
        private bool deleteSelectedSolventEnable;

        /// <summary>
        /// Each command is built once in SetupCommandDelegates without a CanExecute predicate, so
        /// any gating rests on the separate *Enable properties.
        /// </summary>
        public DelegateCommand AddNewUser { get; set; }
        public DelegateCommand DeleteUser { get; set; }
        public DelegateCommand ImportSettings { get; set; }
        public DelegateCommand ExportSettings { get; set; }
        public DelegateCommand ShowSampleResultsPathDialogue { get; set; }
        public DelegateCommand AddNewSolvent { get; set; }
        public DelegateCommand RemoveSelectedSolvent { get; set; }
        public DelegateCommand AddNewPosition { get; set; }
        public DelegateCommand RemoveSelectedPosition { get; set; }

        /// <summary>
        /// Recomputed only when SelectedAutoSamplerPosition is assigned. If the current user
        /// changes while the same position stays selected, the flag keeps its earlier value until
        /// the selection changes.
        /// </summary>
        public bool DeleteSelectedPositionEnable
        {
            get { return deleteSelectedPositionEnable; }
            set { SetProperty(ref deleteSelectedPositionEnable, value); }
        }
        public bool DeleteSelectedSolventEnable
        {
            get { return deleteSelectedSolventEnable; }
            set { SetProperty(ref deleteSelectedSolventEnable, value); }
        }

        private ObservableCollection<BindableSolvent> solvents = new ObservableCollection<BindableSolvent>();
        public ObservableCollection<BindableSolvent> Solvents
        {
            get { return solvents; }
            set { SetProperty(ref solvents, value); }
        }

        private BindableSolvent selectedSolvent;
        public BindableSolvent SelectedSolvent
        {
            get { return selectedSolvent; }
            // Prism's SetProperty runs the callback only when the stored value actually changes.
            // The `is true` test turns a null current user into false, so selecting a solvent with
            // nobody logged in leaves deletion disabled.
            set { SetProperty(ref selectedSolvent, value, () => { DeleteSelectedSolventEnable = selectedSolvent != null && currentUserProvider.GetCurrentUser()?.IsAdvancedUser is true; }); }
        }

        private ObservableCollection<BindableAutoSamplerPosition> autoSamplerPositions = new ObservableCollection<BindableAutoSamplerPosition>();
        public ObservableCollection<BindableAutoSamplerPosition> AutoSamplerPositions
        {
            get { return autoSamplerPositions; }
            set { SetProperty(ref autoSamplerPositions, value); }
        }
        private BindableAutoSamplerPosition selectedAutoSamplerPosition;

        public BindableAutoSamplerPosition SelectedAutoSamplerPosition
        {
            get { return selectedAutoSamplerPosition; }
            // Same rule as solvents: both a selection and an advanced current user are needed, and
            // a null user counts as not advanced.
            set { SetProperty(ref selectedAutoSamplerPosition, value, () => { DeleteSelectedPositionEnable = selectedAutoSamplerPosition != null && currentUserProvider.GetCurrentUser()?.IsAdvancedUser is true; }); }
        }

        private bool deleteSelectedUserEnable;
        public bool DeleteSelectedUserEnable
        {
            get { return deleteSelectedUserEnable; }
            set { SetProperty(ref deleteSelectedUserEnable, value); }
        }
        private bool addNewUserEnable;
        /// <summary>
        /// Starts false and is set only in CurrentUserProvider_UserChange, so adding users stays
        /// disabled until a user change is reported.
        /// </summary>
        public bool AddNewUserEnable
        {
            get { return addNewUserEnable; }
            set { SetProperty(ref addNewUserEnable, value); }
        }

        private ObservableCollection<BindableUserSettingGroup> userSettingGroups = new ObservableCollection<BindableUserSettingGroup>();
        public ObservableCollection<BindableUserSettingGroup> UserSettingGroups
        {
            get { return userSettingGroups; }
            set { SetProperty(ref userSettingGroups, value); }
        }
        private ObservableCollection<BindableUser> users = new ObservableCollection<BindableUser>();
        public ObservableCollection<BindableUser> Users
        {
            get { return users; }
            set { SetProperty(ref users, value); }
        }
        private BindableUser selectedUser;
        public BindableUser SelectedUser
        {
            get { return selectedUser; }
            // Deleting a user needs the same as a solvent or vial position: a selection plus an
            // advanced current user.
            set { SetProperty(ref selectedUser, value, () => { DeleteSelectedUserEnable = selectedUser != null && currentUserProvider.GetCurrentUser()?.IsAdvancedUser is true; }); }
        }
        /// <summary>
        /// Holds only "User" until the first user change replaces the whole collection with the
        /// roles the new user may assign.
        /// </summary>
        private ObservableCollection<string> roles = new ObservableCollection<string> { "User" };
        public ObservableCollection<string> Roles
        {
            get { return roles; }
            set { SetProperty(ref roles, value); }
        }

        /// <summary>
        /// userSettingNotifier is used only by the base class. SetupProperties returns a Task that
        /// is not awaited, so loading carries on after the constructor returns and any failure in
        /// it is not observed here.
        /// </summary>
        public UserSettingsViewModel(ISolventService solventService, IExportImportService exportService,
            ICurrentUserProvider currentUserProvider, IUserService userService,
            IUserSettingGroupService userSettingGroupService, IUserSettingService userSettingService,
            IUserSettingNotifier userSettingNotifier, IEmbeddedCommandMethodService embeddedCommandMethodService,
            IEventAggregator eventAggregator, IAutoSamplerVialPositionService autoSamplerVialPositionService, IEmbeddedCommandParameterService embeddedCommandParameterService) :
            base(currentUserProvider, userSettingNotifier, userSettingService)
        {
            this.solventService = solventService;
            this.exportService = exportService;
            this.currentUserProvider = currentUserProvider;
            this.userService = userService;
            this.userSettingGroupService = userSettingGroupService;
            this.userSettingService = userSettingService;
            this.eventAggregator = eventAggregator;
            this.embeddedCommandMethodService = embeddedCommandMethodService;
            this.autoSamplerVialPositionService = autoSamplerVialPositionService;
            this.embeddedCommandParameterService = embeddedCommandParameterService;
            SetupProperties();
            SetupCommandDelegates();
            SetupEvents();
        }

        private void SetupEvents()
        {
            // Removing the handler before adding it means a repeated call would not attach it
            // twice.
            currentUserProvider.UserChange -= CurrentUserProvider_UserChange;
            currentUserProvider.UserChange += CurrentUserProvider_UserChange;
            // Both events lead to a full group rebuild because the groups carry the method and
            // solvent option lists. The SolventsUpdated payload is ignored, and the solvents are
            // read again from the service.
            eventAggregator.GetEvent<EmbeddedCmdMethodsUpdated>().Subscribe(async () => await PopulateUserSettingGroups(), ThreadOption.UIThread);
            eventAggregator.GetEvent<SolventsUpdated>().Subscribe(async x => await PopulateUserSettingGroups(), ThreadOption.UIThread);
        }

        /// <summary>
        /// Runs as async void, so exceptions from the reload are not returned to the provider.
        /// Every list is reloaded first, then the add flag and roles follow the new user. For
        /// example, an Admin who is not a Superuser gets "User" and "Admin", and a null user gets
        /// just "User".
        /// </summary>
        private async void CurrentUserProvider_UserChange(object sender, User user)
        {
            await SetupProperties();
            AddNewUserEnable = user?.IsAdvancedUser is true;
            if (user?.IsSuperuser is true)
                Roles = new ObservableCollection<string> { "User", "Admin", "Superuser" };
            else if (user?.IsAdmin is true)
                Roles = new ObservableCollection<string> { "User", "Admin" };
            else
                Roles = new ObservableCollection<string> { "User" };
        }

        private void SetupCommandDelegates()
        {
            // DelegateCommand takes an Action, so each async lambda becomes async void. The
            // command returns at the first await, and exceptions surface on the dispatcher rather
            // than to the caller.
            AddNewUser = new DelegateCommand(async () => await OnAddNewUser());
            DeleteUser = new DelegateCommand(async () => await OnDeleteUser());
            ExportSettings = new DelegateCommand(async () => await OnExportSettings());
            ImportSettings = new DelegateCommand(async () => await OnImportSettings());
            ShowSampleResultsPathDialogue = new DelegateCommand(() => OnShowSampleResultsPathDialogue());
            AddNewSolvent = new DelegateCommand(async () => await OnAddNewSolvent());
            RemoveSelectedSolvent = new DelegateCommand(async () => await OnRemoveSelectedSolvent());
            AddNewPosition = new DelegateCommand(async () => await OnAddNewPosition());
            RemoveSelectedPosition = new DelegateCommand(async () => await OnRemoveSelectedPosition());
        }

        /// <summary>
        /// The four loads start together and are awaited as one. Solvents go through Task.Run
        /// because GetSolvents is synchronous. PopulateSolvents marshals its own collection edits,
        /// while users and positions edit their collections after an await on the calling context.
        /// </summary>
        private async Task SetupProperties()
        {
            var t1 = PopulateUserSettingGroups();
            var t2 = PopulateUsers();
            var t3 = PopulateAutoSamplerPositions();
            var t4 = Task.Run(() => PopulateSolvents());
            await Task.WhenAll(t1, t2, t3, t4);
        }

        private async Task PopulateAutoSamplerPositions()
        {
            // The old list is cleared only after the fetch returns, so it is empty only briefly.
            // Every item is wrapped anew, so a previously selected wrapper is no longer in the
            // list.
            var positions = await autoSamplerVialPositionService.GetAutoSamplerPositions();
            AutoSamplerPositions.Clear();
            positions.ForEach(x => AutoSamplerPositions.Add(new BindableAutoSamplerPosition(x, autoSamplerVialPositionService, eventAggregator)));
        }

        private void PopulateSolvents()
        {
            // When run through Task.Run this executes off the UI thread. Dispatcher.Invoke blocks
            // until the UI thread has cleared and refilled the collection.
            var newSolvents = solventService.GetSolvents();
            Application.Current.Dispatcher.Invoke(() =>
            {
                Solvents.Clear();
                newSolvents.ForEach(x => Solvents.Add(new BindableSolvent(x, solventService, eventAggregator)));
            });
        }

        private async Task PopulateUsers()
        {
            // This local shadows the users field; the collection is changed only through the Users
            // property.
            var users = await userService.GetUsers();
            Users.Clear();
            users.ForEach(x => Users.Add(new BindableUser(x, userService)));
        }

        private async Task PopulateUserSettingGroups()
        {
            await Task.Run(async () =>
            {
                // The groups are fetched on a worker thread, and their settings are changed in
                // place before being wrapped for display.
                var userSettingGroups = await userSettingGroupService.GetUserSettingGroups();
                var methodKeys = new List<string>
                {
                    nameof(UserSettingKey.FirstLoadingMethod),
                    nameof(UserSettingKey.SecondLoadingMethod),
                    nameof(UserSettingKey.PreInjectionMethod),
                    nameof(UserSettingKey.PostInjectionMethod),
                    nameof(UserSettingKey.WashMethod),
                    nameof(UserSettingKey.SamplePrepInitMethod),
                    nameof(UserSettingKey.SamplePrepMethod),
                    nameof(UserSettingKey.SamplePrepCompletedMethod),
                    nameof(UserSettingKey.PrepareSystemForUseMethod),
                    nameof(UserSettingKey.QuickPrepMethod)
                };
                // Collects every setting, across all groups, whose key is one of the ten method
                // keys. With three embedded methods, each matching setting gets three options
                // appended below.
                var userSettingMethods = userSettingGroups.SelectMany(x => x.UserSettings).Where(x => methodKeys.Contains(x.Key)).ToList();
                embeddedCommandMethodService.GetEmbeddedCommandMethods().ForEach(x =>
                {
                    // The same option instance is added to every method setting. Its Key holds the
                    // method name and its Value holds the Id as text.
                    var optionValue = new UserSettingOptionValue { Key = x.Name, Value = x.Id.ToString() };
                    userSettingMethods.ForEach(method => method.UserSettingOptionValues.Add(optionValue));
                });
                var solventOptions = solventService.GetSolvents().Select(x => new UserSettingOptionValue { Key = x.Name, Value = x.Id.ToString() }).ToList();
                // This expects exactly one setting keyed SolventBeingUsed across all groups. If
                // none exists, FirstOrDefault returns null and the call throws inside the background
                // task, before the groups are shown.
                userSettingGroups.SelectMany(x => x.UserSettings).FirstOrDefault(y => y.Key == nameof(UserSettingKey.SolventBeingUsed)).UserSettingOptionValues.AddRange(solventOptions);

                // The groups are shown only once their method and solvent options are filled in
                // above. The clear and all the adds are made in one dispatcher call, so a reload
                // that overlaps this one cannot interleave with them. Application.Current can be
                // null, for example during shutdown. In that case the list is left as it is.
                Application.Current?.Dispatcher.Invoke(() =>
                {
                    UserSettingGroups.Clear();
                    userSettingGroups.ForEach(x =>
                    {
                        // GetPeltierOrHtlSetting is read for each group. In HTL mode, groups whose
                        // name contains "peltier" (any case) are hidden, and in Peltier mode,
                        // groups containing "htl" are hidden. Every other group is shown, so a
                        // group named "HTL Options" is hidden in Peltier mode.
                        if ((userSettingService.GetPeltierOrHtlSetting() == PeltierHtl.HTL && x.Name.ToLower().Contains(PeltierHtl.Peltier.ToString().ToLower())) ||
                            (userSettingService.GetPeltierOrHtlSetting() == PeltierHtl.Peltier && x.Name.ToLower().Contains(PeltierHtl.HTL.ToString().ToLower())))
                        {
                            x.IsHidden = true;
                        }
                        else
                        {
                            x.IsHidden = false;
                        }
                        // Load-time hiding uses IsHidden on the model, whereas
                        // SetLocalUserSettingValue later toggles IsVisible on these wrappers; the
                        // two are separate properties.
                        UserSettingGroups.Add(new BindableUserSettingGroup(x, userSettingService, currentUserProvider));
                    });
                });
            });
        }

        private async Task OnAddNewUser()
        {
            // Each new account starts active with the "User" role and a random password that nobody
            // knows, so it cannot be logged into until an advanced user types a password for it in
            // the grid. It is then listed after a full reload.
            await userService.CreateUser(new User { IsActive = true, Password = Guid.NewGuid().ToString("N"), Role = "User", UserName = "new user" });
            await PopulateUsers();
        }

        private async Task OnDeleteUser()
        {
            // Expects SelectedUser to be set; DeleteSelectedUserEnable tracks that same condition.
            // The list is reloaded from the service rather than edited locally.
            await userService.DeleteUser(this.SelectedUser.UserId);
            await PopulateUsers();
        }

        private async Task OnExportSettings()
        {
            // The export folder is created if absent so the dialog can open in it.
            string directoryPath = @"C:\HaikuFlow\Exports";
            if (!Directory.Exists(directoryPath))
                Directory.CreateDirectory(directoryPath);
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.InitialDirectory = directoryPath;
            // The name is stamped with month, day and two-digit year, then the 24-hour time, which
            // keeps exports made in different seconds from colliding.
            saveFileDialog.FileName = $"ExportedSettings_{DateTime.Now.ToString("MMddyy")}_{DateTime.Now.ToString("HHmmss")}.txt";
            saveFileDialog.CheckPathExists = true;
            saveFileDialog.DefaultExt = ".txt";
            saveFileDialog.Filter = "Text Document(*.txt)|*.txt|All Files(*.*)|*.*";

            // ShowDialog returns a nullable bool, and comparing it with true treats cancel and
            // null as no export.
            if (saveFileDialog.ShowDialog() == true && !string.IsNullOrEmpty(saveFileDialog.FileName))
                await exportService.ExportAppSettings(saveFileDialog.FileName);
        }

        private async Task OnImportSettings()
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.CheckPathExists = true;
            openFileDialog.CheckFileExists = true;
            openFileDialog.DefaultExt = ".txt";
            openFileDialog.Filter = "Text Document(*.txt)|*.txt|All Files(*.*)|*.*";

            if (openFileDialog.ShowDialog() == true && !string.IsNullOrEmpty(openFileDialog.FileName))
            {
                // After the import only the setting groups and the positions are reloaded, one
                // after the other. Users and solvents stay as already loaded.
                await exportService.ImportAppSettings(openFileDialog.FileName);
                await PopulateUserSettingGroups();
                await PopulateAutoSamplerPositions();
            }
        }

        private void OnShowSampleResultsPathDialogue()
        {
            FolderBrowserDialog dialog = new FolderBrowserDialog();
            // Both the SampleExecutionSettings group and its SampleCSVResultsPath setting must
            // exist, because each FirstOrDefault result is used directly. Only the bound setting's
            // Value is assigned here; no service is called.
            if (dialog.ShowDialog() == DialogResult.OK && !string.IsNullOrWhiteSpace(dialog.SelectedPath))
                UserSettingGroups.Where(x => x.Name == Core.Constants.UserSettingGroups.SampleExecutionSettings).FirstOrDefault().UserSettings
                    .Where(x => x.Key == nameof(UserSettingKey.SampleCSVResultsPath)).FirstOrDefault().Value = dialog.SelectedPath;
        }

        private async Task OnRemoveSelectedSolvent()
        {
            // The field and the property hold the same value; the null check guards deletion when
            // nothing is selected.
            if (selectedSolvent != null)
            {
                // Deletion is awaited before the local list changes. The published list is reread
                // from the service, and this class's own SolventsUpdated subscription then
                // rebuilds the groups without the removed solvent.
                await solventService.DeleteSolvent(selectedSolvent.Solvent);
                this.Solvents.Remove(this.SelectedSolvent);
                eventAggregator.GetEvent<SolventsUpdated>().Publish(solventService.GetSolvents());
            }
        }

        private async Task OnAddNewSolvent()
        {
            // CreateSolvent may return null, in which case nothing is added or published.
            var newSolvent = await solventService.CreateSolvent();
            if (newSolvent != null)
            {
                this.Solvents.Add(new BindableSolvent(newSolvent, solventService, eventAggregator));
                eventAggregator.GetEvent<SolventsUpdated>().Publish(solventService.GetSolvents());
            }
        }

        private async Task OnAddNewPosition()
        {
            // create a new sampler position
            var newAutoSamplerPosition = await autoSamplerVialPositionService.CreateAutoSamplerPosition();
            // bind the new sampler position (so the property updates are reflected through the bindings)
            this.AutoSamplerPositions.Add(new BindableAutoSamplerPosition(newAutoSamplerPosition, autoSamplerVialPositionService, eventAggregator));
            // update embedded command parameters with the new updated list of sampler positions
            await this.embeddedCommandParameterService.UpdateAutoSamplerPositionParameter(autoSamplerPositions.ToList().Select(x => x.AutoSamplerPosition).ToList());
            // Subscribers get the positions reread from the service, not the local wrapper list.
            AutoSamplerPositionsUpdated valueUpdates = eventAggregator.GetEvent<AutoSamplerPositionsUpdated>();
            var updatedPositions = await autoSamplerVialPositionService.GetAutoSamplerPositions();
            valueUpdates.Publish(updatedPositions);
        }

        private async Task OnRemoveSelectedPosition()
        {
            if (this.SelectedAutoSamplerPosition != null)
            {
                // remove the selected sampler position
                await autoSamplerVialPositionService.DeleteAutoSamplerPosition(SelectedAutoSamplerPosition.AutoSamplerPosition.Id);
                // The local list is updated before the parameter update so that update sees the
                // list without the deleted position.
                this.AutoSamplerPositions.Remove(this.SelectedAutoSamplerPosition);
                // update the embedded command parameters with the updated list of sampler positions
                await this.embeddedCommandParameterService.UpdateAutoSamplerPositionParameter(autoSamplerPositions.ToList().Select(x => x.AutoSamplerPosition).ToList());
                AutoSamplerPositionsUpdated valueUpdates = eventAggregator.GetEvent<AutoSamplerPositionsUpdated>();
                var updatedPositions = await autoSamplerVialPositionService.GetAutoSamplerPositions();
                valueUpdates.Publish(updatedPositions);
            }
        }

        /// <summary>
        /// Changing PeltierOrHtl shows only the group matching the new mode and hides the other.
        /// This only happens after groups have loaded and when the value parses as a PeltierHtl.
        /// </summary>
        public override void SetLocalUserSettingValue(string key, string value, bool hasOptionValues, UserSettingOptionValue optionValue)
        {
            // Runs only for the PeltierOrHtl key, a value that Enum.TryParse accepts, and groups
            // already loaded. Enum.TryParse is case-sensitive here and also accepts numeric
            // strings.
            if (Enum.TryParse(key, out UserSettingKey userSettingKey) && userSettingKey == UserSettingKey.PeltierOrHtl &&
                Enum.TryParse(value, out PeltierHtl peltierHtl) && UserSettingGroups.Any())
            {
                // Assumes one group name contains "peltier" and another contains "htl"; either
                // lookup returning null would fail on the assignments below.
                var peltierOptions = UserSettingGroups.Where(x => x.Name.ToLower().Contains(PeltierHtl.Peltier.ToString().ToLower())).FirstOrDefault();
                var htlOptions = UserSettingGroups.Where(x => x.Name.ToLower().Contains(PeltierHtl.HTL.ToString().ToLower())).FirstOrDefault();
                if (peltierHtl == PeltierHtl.Peltier)
                {
                    htlOptions.IsVisible = false;
                    peltierOptions.IsVisible = true;
                }
                else
                {
                    peltierOptions.IsVisible = false;
                    htlOptions.IsVisible = true;
                }
            }
        }
    }
}
