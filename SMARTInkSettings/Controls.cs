using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SMARTInkSettings
{
    /// <summary>
    /// A settings page that knows whether the user changed it, and applies the changes.
    /// </summary>
    public class ChangeDetectingStackPanel : StackPanel
    {
        public static readonly DependencyProperty IsChangedProperty =
            DependencyProperty.Register("IsChanged", typeof(bool), typeof(ChangeDetectingStackPanel));

        /// <summary>
        /// True while the page holds changes that are not applied; the dialog's Apply follows it.
        /// </summary>
        public bool IsChanged
        {
            get { return (bool)GetValue(IsChangedProperty); }
            set { SetValue(IsChangedProperty, value); }
        }

        internal virtual bool ApplyChanges()
        {
            IsChanged = false;
            return true;
        }
    }

    public class ClickableLabel : Label
    {
        public event EventHandler Click;

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            if (Click != null)
                Click(this, EventArgs.Empty);
        }
    }

    public interface IFileInformation
    {
        bool FileExists(string pathToFile);
        int GetFileMajorPart(string pathToFile);
    }

    public interface ISystemMetric
    {
        int GetWindowsSystemMetrics(int iMetric);
    }
}
