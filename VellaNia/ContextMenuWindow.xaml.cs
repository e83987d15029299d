using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;

using SMARTInkBase;

namespace VellaNia
{
    /// <summary>
    /// Interaction logic for ContextMenuWindow.xaml
    /// </summary>
    public partial class ContextMenuWindow
    {
        public event ExecuteCommandHandler ExecuteCommand;
        public delegate void ExecuteCommandHandler(string commandId);

        /// <summary>
        /// The Constructor for this Window.
        /// </summary>
        public ContextMenuWindow()
        {
            InitializeComponent();
            // Must follow InitializeComponent, since the named menu items are null until then.
            TranslateContents();
        }

        /// <summary>
        /// Translate the contents of the menu elements.
        /// </summary>
        private void TranslateContents()
        {
            LocalizationUtils localeINST = LocalizationUtils.GetInstance();
            string locale = localeINST.GetLocale();
            // Locales not listed keep the inherited font.
            switch (locale)
            {
                case "zh_TW":
                    FontFamily = new FontFamily("MingLiu");
                    break;
                case "zh_CN":
                    FontFamily = new FontFamily("SimSun");
                    break;
                case "ja":
                    FontFamily = new FontFamily("MS Gothic");
                    break;
                case "ko":
                    FontFamily = new FontFamily("Gulim");
                    break;
                default:
                    break;
            }
            CopyMenuItem.Header = StringConstants.STR_COPY;
            CutMenuItem.Header = StringConstants.STR_CUT;
            DeleteMenuItem.Header = StringConstants.STR_DELETE;
            ConvertToTextMenuItem.Header = StringConstants.STR_CONVERT_TO_TEXT;
            if (localeINST.CheckLangRtoL()) //Check if the language is Right To Left.
            {
                listBoxMenuItems.FlowDirection = System.Windows.FlowDirection.RightToLeft;
            }
            else //Check if the language is Left To Right.
            {
                listBoxMenuItems.FlowDirection = System.Windows.FlowDirection.LeftToRight;
            }
            // Forces a layout pass so SizeToContent measures the translated headers and flow
            // direction before the window is first shown.
            UpdateLayout();
        }

        /// <summary>
        /// Gets the items inside the listbox.
        /// </summary>
        public ItemCollection Items
        {
            // Returns the live list box collection, so callers' changes alter the menu directly.
            get { return listBoxMenuItems.Items; }
        }

        /// <summary>
        /// On Click of each MenuItem, fire it's tag id.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (sender != null && sender is MenuItem && ExecuteCommand != null)
            {
                // The command id is the item's Tag, e.g. "ConvertToText"; a Tag that is not a
                // string arrives as null.
                ExecuteCommand((sender as MenuItem).Tag as string);
            }
            // Hides rather than closes, so the same window can be shown again; this runs even when
            // nobody is subscribed.
            this.Hide();
        }

        /// <summary>
        /// This event handler is to hide the window from toolbar and alttab.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ContextMenu_Loaded(object sender, RoutedEventArgs e)
        {
            IntPtr hWnd = new WindowInteropHelper(this).Handle;
            HandleRef hWndRef = new HandleRef(this, hWnd);

            NativeInteropMethods.SetWindowLongPtr(hWndRef, -21, (IntPtr)1);

            // Adds the tool-window and no-activate styles while keeping the existing extended
            // style bits: tool windows stay out of the taskbar and Alt+Tab, and clicking the menu
            // does not take focus from the window beneath. The handle exists here because Loaded
            // fires after the window is created.
            NativeInteropMethods.SetWindowLong(hWnd, NativeInteropConstants.GWL_EXSTYLE, NativeInteropMethods.GetWindowLong(hWnd, NativeInteropConstants.GWL_EXSTYLE) | NativeInteropConstants.WS_EX_TOOLWINDOW | NativeInteropConstants.WS_EX_NOACTIVATE);
            NativeInteropHelpers.MoveToTopOfZOrder(hWnd);
        }
    }
}
