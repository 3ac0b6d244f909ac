/*
 * Drives a WPF screen for building embedded-command methods: a list of methods, each holding
 * ordered steps, backed by method, step and step-parameter services. The constructor fills the
 * method list and then starts loading the available embedded commands. Create, delete, duplicate
 * and drop run their service calls inside Task.Run. They then apply collection changes and the new
 * selection through the UI dispatcher and publish EmbeddedCmdMethodsUpdated for other subscribers.
 * Adding or deleting a step edits the selected method's step collection. Import and export pass a
 * file path chosen in a dialog to the export service.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Controls;
using Microsoft.Win32;
using System.Timers;

using Prism.Commands;
using Prism.Events;
using MahApps.Metro.Controls.Dialogs;
using GongSolutions.Wpf.DragDrop;

using BelsaRio.InherentViscosity.Core.Models;
using BelsaRio.InherentViscosity.Core.Services;
using BelsaRio.InherentViscosity.Core.Providers;
using BelsaRio.InherentViscosity.Wpf.ViewModels.BindableEntities;
using BelsaRio.InherentViscosity.Wpf.PubSubEvents;
using System.Reflection;
using System.IO;
using MahApps.Metro.Controls;


namespace BelsaRio.InherentViscosity.Wpf.ViewModels
{
    /// <summary>
    /// Serves as both the screen's view model and the drop handler for step reordering. The
    /// selected method and step drive which buttons are enabled and which panels are visible.
    /// </summary>
    public class MethodBuilderViewModel : BaseViewModel, IDropTarget
    {
        #region Properties
        /// <summary>
        /// All seven commands are created in SetupCommandDelegates with an async lambda and no
        /// can-execute predicate. Button enabling is tracked by the separate boolean properties
        /// below, not by the commands.
        /// </summary>
        public DelegateCommand CreateNewEmbeddedCmdMethod { get; set; }
        public DelegateCommand DeleteEmbeddedCmdMethod { get; set; }
        public DelegateCommand DuplicateEmbeddedCmdMethod { get; set; }
        public DelegateCommand AddNewEmbeddedCmdStep { get; set; }
        public DelegateCommand DeleteEmbeddedCmdStep { get; set; }
        public DelegateCommand ImportMethods { get; set; }
        public DelegateCommand ExportMethods { get; set; }

        //UI Elements
        private Visibility embeddedCmdMethodTbl = Visibility.Collapsed;
        /// <summary>
        /// Starts Collapsed, so the step table takes no layout space until a method with a name is
        /// selected.
        /// </summary>
        public Visibility EmbeddedCmdMethodTbl
        {
            get => embeddedCmdMethodTbl;
            set
            {
                SetProperty(ref embeddedCmdMethodTbl, value);
            }
        }

        private Visibility embeddedCmdNameTxtBox = Visibility.Collapsed;
        public Visibility EmbeddedCmdNameTxtBox
        {
            get => embeddedCmdNameTxtBox;
            set
            {
                SetProperty(ref embeddedCmdNameTxtBox, value);
            }
        }

        /// <summary>
        /// Starts true, and the only assignment in this class sets it to true again, after a
        /// delete.
        /// </summary>
        private bool createNewBtnEnable = true;
        public bool CreateNewBtnEnable
        {
            get => createNewBtnEnable;
            set
            {
                SetProperty(ref createNewBtnEnable, value);
            }
        }

        private bool deleteBtnEnable;
        public bool DeleteBtnEnable
        {
            get => deleteBtnEnable;
            set
            {
                SetProperty(ref deleteBtnEnable, value);
            }
        }

        private bool duplicateBtnEnable;
        public bool DuplicateBtnEnable
        {
            get => duplicateBtnEnable;
            set
            {
                SetProperty(ref duplicateBtnEnable, value);
            }
        }

        private string commandMethodNameTxtBox;
        public string CommandMethodNameTxtBox
        {
            get => commandMethodNameTxtBox;
            set
            {
                SetProperty(ref commandMethodNameTxtBox, value);
            }
        }

        /// <summary>
        /// Follows whether a step is selected. The step setter keeps it in sync, and deleting a
        /// step clears it.
        /// </summary>
        private bool selectedEmbeddedCmdEnable;
        public bool SelectedEmbeddedCmdEnable
        {
            get => selectedEmbeddedCmdEnable;
            set
            {
                SetProperty(ref selectedEmbeddedCmdEnable, value);
            }
        }

        //Embedded Commands
        public ObservableCollection<EmbeddedCommand> EmbeddedCmds { get; set; }

        //Embedded Command Methods
        public ObservableCollection<BindableEmbeddedCommandMethod> EmbeddedCmdMethods { get; set; }

        //Embedded Command Steps
        private BindableEmbeddedCommandStep selectedEmbeddedCmdStep;
        public BindableEmbeddedCommandStep SelectedEmbeddedCmdStep
        {
            get => selectedEmbeddedCmdStep;
            set
            {
                SetProperty(ref selectedEmbeddedCmdStep, value);

                // Recomputed after every assignment, so passing null, for example, disables the
                // step controls.
                SelectedEmbeddedCmdEnable = selectedEmbeddedCmdStep != null;

            }
        }

        //selected embedded command method stuff

        private BindableEmbeddedCommandMethod selectedEmbeddedCmdMethod;
        public BindableEmbeddedCommandMethod SelectedEmbeddedCmdMethod
        {
            get => selectedEmbeddedCmdMethod;
            set
            {
                // The callback runs only when the value actually changes. Choosing a method shows
                // the name box, but the delete/duplicate buttons and the step table only appear
                // while the method has a non-empty name. Clearing the selection disables both
                // buttons and hides both panels without collapsing them.
                SetProperty(ref selectedEmbeddedCmdMethod, value, () =>
                {
                    if (value != null)
                    {
                        EmbeddedCmdNameTxtBox = Visibility.Visible;

                        if (!string.IsNullOrEmpty(selectedEmbeddedCmdMethod.EmbeddedCommandMethod.Name))
                        {
                            DeleteBtnEnable = true;
                            DuplicateBtnEnable = true;
                            EmbeddedCmdMethodTbl = Visibility.Visible;
                        }
                        else
                        {
                            DeleteBtnEnable = false;
                            DuplicateBtnEnable = false;
                            EmbeddedCmdMethodTbl = Visibility.Hidden;
                        }
                    }
                    else
                    {
                        DeleteBtnEnable = false;
                        DuplicateBtnEnable = false;
                        EmbeddedCmdNameTxtBox = Visibility.Hidden;
                        EmbeddedCmdMethodTbl = Visibility.Hidden;
                    }

                });
            }
        }

        /// <summary>
        /// These service instances are stored so that every bindable wrapper created here receives
        /// the same ones.
        /// </summary>
        private readonly IExportImportService exportService;
        private readonly IEmbeddedCommandService embeddedCmdService;
        private readonly IEmbeddedCommandMethodService embeddedCmdMethodService;
        private readonly IEmbeddedCommandStepService embeddedCmdStepService;
        private readonly IEmbeddedCommandStepParameterValueService embeddedCmdStepParamValueService;
        private readonly IEventAggregator eventAggregator;
        private readonly IDialogCoordinator dialogCoordinator;
        #endregion

        /// <summary>
        /// The last three parameters are only passed on to the base class.
        /// </summary>
        public MethodBuilderViewModel(
            IExportImportService exportService,
            IDialogCoordinator dialogCoordinator,
            IEmbeddedCommandService embeddedCmdService,
            IEmbeddedCommandMethodService embeddedCmdMethodService,
            IEmbeddedCommandStepService embeddedCmdStepService,
            IEmbeddedCommandStepParameterValueService embeddedCmdStepParamValueService,
            IEventAggregator eventAggregator,

            IUserSettingNotifier userSettingNotifier,
            IUserSettingService userSettingService,
            ICurrentUserProvider currentUserProvider) : base(currentUserProvider, userSettingNotifier, userSettingService)
        {
            this.exportService = exportService;
            this.embeddedCmdService = embeddedCmdService;
            this.embeddedCmdMethodService = embeddedCmdMethodService;
            this.embeddedCmdStepService = embeddedCmdStepService;
            this.embeddedCmdStepParamValueService = embeddedCmdStepParamValueService;
            this.eventAggregator = eventAggregator;
            this.dialogCoordinator = dialogCoordinator;

            // SetupProperties is async void and returns at its first await, so the commands are
            // wired while the embedded-command load may still be running. The collections already
            // exist by then.
            SetupProperties();
            SetupCommandDelegates();
        }

        #region Private Methods
        /// <summary>
        /// The method list is filled synchronously. Only the embedded-command load is awaited.
        /// </summary>
        private async void SetupProperties()
        {
            EmbeddedCmdMethods = new ObservableCollection<BindableEmbeddedCommandMethod>();
            EmbeddedCmds = new ObservableCollection<EmbeddedCommand>();

            PopulateEmbeddedCmdMethods();
            await PopulateEmbeddedCommands();
        }

        /// <summary>
        /// Rebuilds the whole method list from the service and wraps each model in a new bindable
        /// object. Clearing the selection first, the default, runs the selection setter, which
        /// disables delete and duplicate and hides both panels. The service call runs on the
        /// caller's thread. The collection edits go through the dispatcher, so worker threads can
        /// call this method too.
        /// </summary>
        private void PopulateEmbeddedCmdMethods(bool shouldClearCurrentSelection = true)
        {
            if (shouldClearCurrentSelection)
            {
                SelectedEmbeddedCmdMethod = null;
            }

            List<EmbeddedCommandMethod> embeddedCmdMethods = embeddedCmdMethodService.GetEmbeddedCommandMethods();

            Application.Current.Dispatcher.Invoke(() =>
            {
                EmbeddedCmdMethods.Clear();

                embeddedCmdMethods.ForEach(x =>
                {
                    EmbeddedCmdMethods.Add(new BindableEmbeddedCommandMethod(x, embeddedCmdMethodService, embeddedCmdStepService, embeddedCmdStepParamValueService, eventAggregator));
                });
            });
        }

        /// <summary>
        /// Replaces the list of available commands with the service's result. EmbeddedCmds is
        /// changed directly, with no dispatcher call.
        /// </summary>
        private async Task PopulateEmbeddedCommands()
        {
            List<EmbeddedCommand> embeddedCmds = await embeddedCmdService.GetEmbeddedCommands();

            EmbeddedCmds.Clear();

            embeddedCmds.ForEach(x =>
            {
                EmbeddedCmds.Add(x);
            });
        }

        private void SetupCommandDelegates()
        {
            // Each command runs its handler through an async lambda.
            CreateNewEmbeddedCmdMethod = new DelegateCommand(async () => await OnCreateNewEmbeddedCmdMethod());
            DeleteEmbeddedCmdMethod = new DelegateCommand(async () => await OnDeleteEmbeddedCmdMethod());
            DuplicateEmbeddedCmdMethod = new DelegateCommand(async () => await OnDuplicateEmbeddedCmdMethod());
            AddNewEmbeddedCmdStep = new DelegateCommand(async () => await OnAddNewEmbeddedCmdStep());
            DeleteEmbeddedCmdStep = new DelegateCommand(async () => await OnDeleteEmbeddedCmdStep());
            ExportMethods = new DelegateCommand(async () => await OnExportMethods());
            ImportMethods = new DelegateCommand(async () => await OnImportMethods());
        }

        /// <summary>
        /// The service creates a method named "(new)". Its wrapper is then added and selected on
        /// the UI thread, and because that name is not empty, the setter enables delete and
        /// duplicate and shows the step table. Dispatcher.Invoke is synchronous, so the update
        /// event is published only after the list already contains the new method.
        /// </summary>
        private async Task OnCreateNewEmbeddedCmdMethod()
        {
            await Task.Run(async () =>
            {
                EmbeddedCommandMethod newEmbeddedCm = await embeddedCmdMethodService.CreateEmbeddedCommandMethod("(new)");

                BindableEmbeddedCommandMethod newBindableEmbeddedCmdMethod = new BindableEmbeddedCommandMethod(newEmbeddedCm, embeddedCmdMethodService, embeddedCmdStepService, embeddedCmdStepParamValueService, eventAggregator);

                Application.Current?.Dispatcher.Invoke(() =>
                {
                    EmbeddedCmdMethods.Add(newBindableEmbeddedCmdMethod);
                    SelectedEmbeddedCmdMethod = newBindableEmbeddedCmdMethod;
                });

                eventAggregator.GetEvent<EmbeddedCmdMethodsUpdated>().Publish();
            });
        }

        private async Task OnDeleteEmbeddedCmdMethod()
        {
            await Task.Run(async () =>
            {
                // The id is captured before the selection is cleared below, because the service
                // delete still needs it after SelectedEmbeddedCmdMethod becomes null.
                int embeddedCmdMethodId = SelectedEmbeddedCmdMethod.Id;

                Application.Current?.Dispatcher.Invoke(() =>
                {
                    DeleteBtnEnable = false;
                    DuplicateBtnEnable = false;
                    CreateNewBtnEnable = true;
                    // Setting the selection to null a few lines later runs the setter callback,
                    // which switches both panels to Hidden, so they end Hidden rather than
                    // Collapsed.
                    EmbeddedCmdMethodTbl = Visibility.Collapsed;
                    EmbeddedCmdNameTxtBox = Visibility.Collapsed;
                    // This runs before the selection is cleared, so SelectedEmbeddedCmdMethod is
                    // still set here. If no item matches, Remove receives null and returns false.
                    EmbeddedCmdMethods.Remove(EmbeddedCmdMethods.Where(x => x.Id == SelectedEmbeddedCmdMethod.Id).FirstOrDefault());

                    SelectedEmbeddedCmdMethod = null;

                  
                });
                // The entry has already left the visible list before the stored method is deleted.
                await embeddedCmdMethodService.DeleteEmbeddedCommandMethod(embeddedCmdMethodId);

                eventAggregator.GetEvent<EmbeddedCmdMethodsUpdated>().Publish();

            });

        }

        /// <summary>
        /// Duplicates the selected method by its model id. The copy is then wrapped, added,
        /// selected and announced, the same way create does it.
        /// </summary>
        private async Task OnDuplicateEmbeddedCmdMethod()
        {
            await Task.Run(async () =>
            {
                EmbeddedCommandMethod duplicatedEmbeddedCm = await embeddedCmdMethodService.DuplicateEmbeddedCommandMethod(SelectedEmbeddedCmdMethod.EmbeddedCommandMethod.Id);
                BindableEmbeddedCommandMethod newBindableEmbeddedCmdMethod = new BindableEmbeddedCommandMethod(duplicatedEmbeddedCm, embeddedCmdMethodService, embeddedCmdStepService, embeddedCmdStepParamValueService, eventAggregator);

                Application.Current?.Dispatcher.Invoke(() =>
                {
                    EmbeddedCmdMethods.Add(newBindableEmbeddedCmdMethod);
                    SelectedEmbeddedCmdMethod = newBindableEmbeddedCmdMethod;
                });

                eventAggregator.GetEvent<EmbeddedCmdMethodsUpdated>().Publish();
            });
        }

        private async Task OnAddNewEmbeddedCmdStep()
        {
            // The new step's sequence value is the current step count plus one. For example, a
            // method with 3 steps gets a step with sequence 4. This handler uses no Task.Run and
            // no dispatcher.
            EmbeddedCommandStep newCommandStep = await embeddedCmdStepService.CreateEmbeddedCommandStep(SelectedEmbeddedCmdMethod.Id, SelectedEmbeddedCmdMethod.EmbeddedCommandSteps.Count + 1);
            SelectedEmbeddedCmdMethod.EmbeddedCommandSteps.Add(new BindableEmbeddedCommandStep(newCommandStep, embeddedCmdStepService, embeddedCmdStepParamValueService, eventAggregator));
        }

        private async Task OnDeleteEmbeddedCmdStep()
        {
            if (SelectedEmbeddedCmdStep != null)
            {
                // The service returns a list of steps, and the step collection is rebuilt from
                // that list rather than having one entry removed. The table therefore shows
                // exactly the steps and values the service returned.
                var result = await embeddedCmdStepService.DeleteEmbeddedCommandStep(SelectedEmbeddedCmdStep.EmbeddedCommandStep.Id);
                SelectedEmbeddedCmdMethod.EmbeddedCommandSteps.Clear();

                result.ForEach(x =>
                {
                    SelectedEmbeddedCmdMethod.EmbeddedCommandSteps.Add(new BindableEmbeddedCommandStep(x, embeddedCmdStepService, embeddedCmdStepParamValueService, eventAggregator));
                });


                // SelectedEmbeddedCmdStep itself is not reset here, so the step controls are
                // disabled directly.
                SelectedEmbeddedCmdEnable = false;

            }
        }

        private async Task OnExportMethods()
        {
            string path = "C:\\HaikuFlow\\Exports";

            // Makes sure the folder exists, so the dialog can open in it.
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }

            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.InitialDirectory = path;
            // Builds a name from the current time as two-digit month, day and year, then 24-hour
            // hour, minute and second. For example, saving at 14:05:09 gives a name ending in
            // _140509.txt.
            saveFileDialog.FileName = string.Format("ExportedMethods_{0:MMddyy}_{0:HHmmss}.txt", DateTime.Now);
            saveFileDialog.CheckPathExists = true;
            saveFileDialog.DefaultExt = ".txt";
            saveFileDialog.Filter = "Text Document(*.txt)|*.txt|All Files(*.*)|*.*";

            // ShowDialog returns a nullable bool. The `is true` check treats both null and false
            // as a cancel.
            if (saveFileDialog.ShowDialog() is true && !string.IsNullOrEmpty(saveFileDialog.FileName))
            {
                await exportService.ExportMethodBuilder(saveFileDialog.FileName);
            }

        }

        private async Task OnImportMethods()
        {
            // The selection is cleared before the dialog opens, so it stays cleared even if the
            // user cancels.
            SelectedEmbeddedCmdMethod = null;

            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.CheckPathExists = true;
            openFileDialog.CheckFileExists = true;
            openFileDialog.DefaultExt = ".txt";
            openFileDialog.Filter = "Text Document(*.txt)|*.txt|All Files(*.*)|*.*";

            if (openFileDialog.ShowDialog() is true && !string.IsNullOrEmpty(openFileDialog.FileName))
            {
                await exportService.ImportMethodBuilder(openFileDialog.FileName);
                // Reloads every method after the import and clears the selection again.
                PopulateEmbeddedCmdMethods();
            }
        }
        #endregion

        #region DragDrop Events
        void IDropTarget.DragOver(IDropInfo dropInfo)
        {
            // The casts yield null for anything that is not a step, and that null case skips the
            // effect below.
            var sourceItem = dropInfo.Data as BindableEmbeddedCommandStep;
            var targetItem = dropInfo.TargetItem as BindableEmbeddedCommandStep;

            if (sourceItem != null && targetItem != null)
            {
                // A highlight adorner and Copy effect are set only when both the dragged data
                // and the item under the pointer are steps. Otherwise Effects is left as it
                // is. They are set before returning, because the drag library reads them then.
                dropInfo.DropTargetAdorner = DropTargetAdorners.Highlight;
                dropInfo.Effects = DragDropEffects.Copy;
            }
        }
        /// <summary>
        /// Drop mirrors the casts in DragOver. The service moves the dragged step from its own
        /// sequence value to the target's and returns the whole owning method. For example,
        /// dropping the step at sequence 1 onto the step at sequence 3 passes (step, 1, 3).
        /// </summary>
        async void IDropTarget.Drop(IDropInfo dropInfo)
        {
            await Task.Run(async () =>
            {
                var sourceItem = dropInfo.Data as BindableEmbeddedCommandStep;
                var targetItem = dropInfo.TargetItem as BindableEmbeddedCommandStep;

                EmbeddedCommandMethod embeddedCmdMethod = await embeddedCmdStepService.UpdateSequenceOrder(sourceItem.EmbeddedCommandStep, sourceItem.EmbeddedCommandStep.SequenceValue, targetItem.EmbeddedCommandStep.SequenceValue);

                // The returned method is found by Id, and its index is read on the worker thread,
                // before the dispatcher call.
                var methodToUpdate = EmbeddedCmdMethods.Where(x => x.Id == embeddedCmdMethod.Id).FirstOrDefault();
                var methodToUpdateIndex = EmbeddedCmdMethods.IndexOf(methodToUpdate);

                var newBindableMethod = new BindableEmbeddedCommandMethod(embeddedCmdMethod, embeddedCmdMethodService, embeddedCmdStepService, embeddedCmdStepParamValueService, eventAggregator);

                Application.Current.Dispatcher.Invoke(() =>
                {
                    // Assigning through the indexer replaces the item in place, so the method
                    // keeps its position in the list. Selecting the fresh wrapper shows the
                    // reordered steps.
                    EmbeddedCmdMethods[methodToUpdateIndex] = newBindableMethod;
                    SelectedEmbeddedCmdMethod = newBindableMethod;
                });

                // Published after the synchronous Invoke, so subscribers see the updated list.
                eventAggregator.GetEvent<EmbeddedCmdMethodsUpdated>().Publish();

            });
        }

        /// <summary>
        /// DragEnter and DragLeave are required by IDropTarget and do nothing here.
        /// </summary>
        void IDropTarget.DragEnter(IDropInfo dropInfo)
        {
        }

        void IDropTarget.DragLeave(IDropInfo dropInfo)
        {
        }
        #endregion
    }
}
