// Stand-in for the Windows API Code Pack, which no package registry serves: the task dialog, common
// file dialog and taskbar names the client calls. None of them is supported here (IsPlatformSupported
// is false), so the client takes its own fallbacks: message boxes, the Forms folder dialog, no
// taskbar progress.
using System;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
    [Flags]
    public enum TaskDialogStandardButtons { None = 0, Ok = 1, Yes = 2, No = 4, Cancel = 8, Retry = 16, Close = 32 }

    public enum TaskDialogStandardIcon { None, Warning, Error, Information, Shield }

    public enum TaskDialogResult { None, Ok, Yes, No, Cancel, Retry, Close, CustomButtonClicked }

    public enum TaskDialogStartupLocation { CenterScreen, CenterOwner }

    public enum CommonFileDialogResult { None, Ok, Cancel }

    public class TaskDialog : IDisposable
    {
        public static bool IsPlatformSupported
        {
            get { return false; }
        }

        public string Caption { get; set; }
        public string Text { get; set; }
        public string InstructionText { get; set; }
        public TaskDialogStartupLocation StartupLocation { get; set; }
        public IntPtr OwnerWindowHandle { get; set; }
        public TaskDialogStandardButtons StandardButtons { get; set; }
        public TaskDialogStandardIcon Icon { get; set; }

        public TaskDialogResult Show()
        {
            throw new PlatformNotSupportedException();
        }

        public void Dispose()
        {
        }
    }

    public abstract class CommonFileDialog : IDisposable
    {
        public static bool IsPlatformSupported
        {
            get { return false; }
        }

        public string InitialDirectory { get; set; }
        public string FileName { get; protected set; }

        public CommonFileDialogResult ShowDialog()
        {
            throw new PlatformNotSupportedException();
        }

        public void Dispose()
        {
        }
    }

    public class CommonOpenFileDialog : CommonFileDialog
    {
        public bool IsFolderPicker { get; set; }
    }
}

namespace Microsoft.WindowsAPICodePack.Taskbar
{
    public enum TaskbarProgressBarState { NoProgress, Indeterminate, Normal, Error, Paused }

    public class TaskbarManager
    {
        public static bool IsPlatformSupported
        {
            get { return false; }
        }

        public static TaskbarManager Instance
        {
            get { throw new PlatformNotSupportedException(); }
        }

        public void SetProgressState(TaskbarProgressBarState state)
        {
        }

        public void SetProgressValue(int currentValue, int maximumValue)
        {
        }
    }
}
