/*
 * Shows a read-only help window that loads RTF text into the rich text box. The constructor picks
 * the title and the file from the index. DisplayRtfFile looks for the file in the user's roaming
 * application-data folder and then beside the executable, and ShowHelpUnavailable replaces the
 * content with a message whenever no file can be shown.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Documents;

namespace Serial_Wizard.HelpDocuments
{
    /// <summary>
    /// Interaction logic for FloatHelpView.xaml
    /// </summary>
    public partial class FloatHelpView : Window
    {
        public enum FloatHelpViewType { ContinuousFloatRegisters, ContinuousFloatRegistersHelp }

        /// <summary>
        /// Forwards the enum's numeric value, so ContinuousFloatRegisters selects index 0 and
        /// ContinuousFloatRegistersHelp index 1.
        /// </summary>
        public FloatHelpView(FloatHelpViewType helpType) : this((int)helpType) { }

        public FloatHelpView(int HelpIndex)
        {
            InitializeComponent();
            richTextBoxControl.IsReadOnly = true;
            // Any index other than 0 gets the second title, including indexes that have no
            // document.
            Title = HelpIndex == 0 ? "Floating-point values" : "Reserving register pairs";
            string applicationData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            switch (HelpIndex)
            {
                case 0:
                    DisplayRtfFile(applicationData + @"\Modbus RTU Maestro\float.rtf");
                    break;

                case 1:
                    DisplayRtfFile(applicationData + @"\Modbus RTU Maestro\HandlingFloatingPointNumbers.rtf");
                    break;

                default:
                    ShowHelpUnavailable();
                    break;
            }
        }

        private void DisplayRtfFile(string filePath)
        {
            if (!File.Exists(filePath))
            {
                // Falls back to the HelpDocuments folder under the application's base directory,
                // keeping only the file name.
                filePath = Path.Combine(AppContext.BaseDirectory, "HelpDocuments", Path.GetFileName(filePath));
            }

            if (!File.Exists(filePath))
            {
                ShowHelpUnavailable();
                return;
            }

            try
            {
                using FileStream fileStream = File.OpenRead(filePath);
                new TextRange(richTextBoxControl.Document.ContentStart, richTextBoxControl.Document.ContentEnd)
                    .Load(fileStream, DataFormats.Rtf);
            }
            catch (Exception)
            {
                // A file that exists but cannot be opened or parsed as RTF also ends in the
                // unavailable message.
                ShowHelpUnavailable();
            }
        }

        private void ShowHelpUnavailable()
        {
            new TextRange(richTextBoxControl.Document.ContentStart, richTextBoxControl.Document.ContentEnd)
                .Text = "This help document could not be opened. Reinstall the application to restore its help files.";
        }
    }

}
