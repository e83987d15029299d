/*
 * A WPF button that merges a shared resource dictionary into its resources, then builds its XAML
 * content; Label reads and writes the inner label's text.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace SMARTInkToolbar.View.ToolbarMain
{
   public partial class ToolbarMainControl : Button
   {
      #region public constructors

      public ToolbarMainControl()
      {
         ResourceDictionary resourceDictionary = SMARTInkBase.XAMLHelpers.GetDictionary("SMARTInkToolbar", "Toolbar", true);

         // A missing dictionary is skipped, leaving the button without those resources.
         if (resourceDictionary != null)
         {
            Resources.MergedDictionaries.Add(resourceDictionary);
         }

         // Runs after the merge so resource lookups during XAML loading can find the merged
         // entries.
         InitializeComponent();
      }

      #endregion public constructors

      #region public properties

      public String Label
      {
         // Gives null when the label holds non-string content.
         get { return mainTextLabel.Content as String; }
         set { mainTextLabel.Content = value; }
      }

      #endregion public properties
   }
}
