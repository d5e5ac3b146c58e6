/*
 * Shows the license agreement as rich text in a window and records the user's acceptance in the
 * user settings. The constructor builds a path under the roaming application data folder and hands
 * it to DisplayRtfFile, which falls back to the copy beside the program and closes the window if
 * neither file exists. Accepting stores the flag and closes the window. Rejecting shows a message
 * and ends the process with exit code 0.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Serial_Wizard.Properties;

namespace Serial_Wizard.HelpDocuments
{
    /// <summary>
    /// Interaction logic for EULAView.xaml
    /// </summary>
    public partial class EULAView : Window
    {
        public EULAView()
        {
            InitializeComponent();
            // Reads the agreement from a fixed subfolder of the user's roaming application data, or
            // else from the copy installed with the program.
            string filePath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Modbus RTU Maestro\\EULA.rtf";
            DisplayRtfFile(filePath);
        }

        private void DisplayRtfFile(string filePath)
        {
            if (!File.Exists(filePath))
            {
                // The fallback keeps only the file name of the first path, so it looks for
                // EULA.rtf in a HelpDocuments folder under the program's base directory.
                filePath = Path.Combine(AppContext.BaseDirectory, "HelpDocuments", Path.GetFileName(filePath));
            }

            // If the file is missing there too, the path is reported and the window is closed
            // without loading anything.
            if (!File.Exists(filePath))
            {
                EnglishMessageBox.Show(this, $"File not found: {filePath}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                this.Close();
                return;
            }

            try
            {
                using (FileStream fileStream = new FileStream(filePath, FileMode.Open))
                {
                    // The range covers the whole document, so Load replaces the box's content
                    // instead of appending to it.
                    TextRange textRange = new TextRange(richTextBoxControl.Document.ContentStart, richTextBoxControl.Document.ContentEnd);
                    textRange.Load(fileStream, DataFormats.Rtf);
                }
            }
            catch (Exception ex)
            {
                // A load failure only shows the message; the window stays open with whatever the
                // box already held.
                EnglishMessageBox.Show(this, $"Error loading RTF file: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void acceptButton_Click(object sender, RoutedEventArgs e)
        {
            Settings.Default.EULAAccepted = true;
            // Save persists the user-scoped setting, so the acceptance survives later runs;
            // without it the flag would last only for this process.
            Settings.Default.Save();
            this.Close();

        }

        private void rejectButton_Click(object sender, RoutedEventArgs e)
        {
            EnglishMessageBox.Show(this, "You must accept the EULA to use this software.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            System.Environment.Exit(0);
        }
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }
    }
}
