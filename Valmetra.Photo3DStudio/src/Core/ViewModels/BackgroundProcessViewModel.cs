/*
 * Presents one background process for display and cancellation. The process is registered as a
 * Catel model, and the status, progress and cancellable flag are mapped from it by name, so
 * changes on the process flow into these view-model properties. The cancel command calls the
 * process's own asynchronous cancellation.
 */
using System;
using Catel.Data;
using Catel.MVVM;
using Valmetra.Photo3DStudio.Core.Models;

namespace Valmetra.Photo3DStudio.Core.ViewModels
{
    internal class BackgroundProcessViewModel : ViewModelBase
    {
        #region Constructors
        public BackgroundProcessViewModel(BackgroundProcessBase backgroundProcess)
        {
            BackgroundProcess = backgroundProcess;
            // The delegate is bound to the instance passed in. No can-execute predicate is given,
            // so the command's enablement never consults IsUserCancellable.
            CancelProcess = new TaskCommand(BackgroundProcess.CancelAsync);
        }
        #endregion

        #region Properties
        public TaskCommand CancelProcess { get; }

        /// <summary>
        /// Disabling IEditableObject support stops Catel from calling BeginEdit, EndEdit or
        /// CancelEdit on the process as the view model is initialized, saved or canceled.
        /// </summary>
        [Model(SupportIEditableObject = false)]
        public BackgroundProcessBase BackgroundProcess
        {
            get { return GetValue<BackgroundProcessBase>(BackgroundProcessProperty); }
            private set { SetValue(BackgroundProcessProperty, value); }
        }

        /// <summary>Register the BackgroundProcess property so it is known in the class.</summary>
        public static readonly PropertyData BackgroundProcessProperty = RegisterProperty(nameof(BackgroundProcess), typeof(BackgroundProcessBase));

        /// <summary>
        /// Kept in sync with the property of the same name on BackgroundProcess for as long as that
        /// model is set.
        /// </summary>
        [ViewModelToModel(nameof(BackgroundProcess), nameof(BackgroundProcessBase.CurrentStatus))]
        public string CurrentStatus
        {
            get { return GetValue<string>(CurrentStatusProperty); }
            set { SetValue(CurrentStatusProperty, value); }
        }

        /// <summary>Register the CurrentStatus property so it is known in the class.</summary>
        public static readonly PropertyData CurrentStatusProperty = RegisterProperty(nameof(CurrentStatus), typeof(string));

        /// <summary>
        /// Mirrors the process's progress value as reported; no scaling or clamping happens here.
        /// </summary>
        [ViewModelToModel(nameof(BackgroundProcess), nameof(BackgroundProcessBase.Progress))]
        public double Progress
        {
            get { return GetValue<double>(ProgressProperty); }
            set { SetValue(ProgressProperty, value); }
        }

        /// <summary>Register the Progress property so it is known in the class.</summary>
        public static readonly PropertyData ProgressProperty = RegisterProperty(nameof(Progress), typeof(double));

        [ViewModelToModel(nameof(BackgroundProcess), nameof(BackgroundProcessBase.IsUserCancellable))]
        public bool IsUserCancellable
        {
            get { return GetValue<bool>(IsUserCancellableProperty); }
            set { SetValue(IsUserCancellableProperty, value); }
        }

        public static readonly PropertyData IsUserCancellableProperty = RegisterProperty(nameof(IsUserCancellable), typeof(bool));
        #endregion
    }
}
