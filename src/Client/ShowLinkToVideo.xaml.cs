/*
 * Shows a finished video's file name as a hyperlink and opens the file when the link is clicked.
 * The caller sets FileName and FilePath before showing the window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace SyvaNex.Client
{
    /// <summary>
    /// Interaction logic for ShowLinkToVideo.xaml
    /// </summary>
    public partial class ShowLinkToVideo : Window
    {
        internal string FilePath { get; set; }
        internal string FileName { get; set; }

        public ShowLinkToVideo()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Replaces the hyperlink's placeholder text with the file name only; the full path
            // stays hidden in FilePath.
            hypFile.Inlines.Clear();
            hypFile.Inlines.Add(new Run(FileName));
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
        }

        private void hypFile_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!string.IsNullOrEmpty(FilePath))
                {
                    // Shell execution opens the file in whatever application the system associates
                    // with its type. An empty path does nothing, and a failure to launch is shown
                    // in an error box instead of propagating.
                    System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
                    {
                        FileName = FilePath,
                        UseShellExecute = true
                    });
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Failed to open the file: " + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
