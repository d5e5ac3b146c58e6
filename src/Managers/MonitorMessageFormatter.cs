/*
 * Turns one monitor log line into a display row: a timestamp, the text, a direction label, and
 * frozen brushes for the text, the LED and the row background. The constructor classifies the
 * message by its message type and by case-insensitive prefixes of its text. From that
 * classification it picks the label and the colours. The label and row background are fixed at
 * construction; the time, text and colour properties can be replaced later and raise change
 * notifications.
 */
using System;
using System.Windows.Media;

namespace Serial_Wizard.Managers
{
    public class MonitorMessageFormatter : System.ComponentModel.INotifyPropertyChanged
    {
        public MonitorMessageFormatter(string message, MonitorMessagesManagerMasterPage.MessageType messageType)
        {
            // Creation time to the millisecond on a 24-hour clock, e.g. "14:05:09.123", with no
            // date part.
            this.DateTimeInfo = DateTime.Now.ToString("HH:mm:ss.fff");
            this.Message = message;

            bool isProblem = messageType == MonitorMessagesManagerMasterPage.MessageType.Warning
                          || messageType == MonitorMessagesManagerMasterPage.MessageType.Error;
            // The prefix tests ignore case, so "received => " also counts as received.
            bool isRx = message.StartsWith("Received => ", StringComparison.OrdinalIgnoreCase)
                     || message.StartsWith("Received FC: ", StringComparison.OrdinalIgnoreCase)
                     || message.StartsWith("WRITE SUCCESS! Received => ", StringComparison.OrdinalIgnoreCase);
            bool isTx = message.StartsWith("Sent => ", StringComparison.OrdinalIgnoreCase);
            bool isSlaveException = message.StartsWith("Sent exception response (", StringComparison.OrdinalIgnoreCase);
            bool isMasterException = message.StartsWith("Received invalid ", StringComparison.OrdinalIgnoreCase)
                                  || message.StartsWith("The slave replied with an exception code: ", StringComparison.OrdinalIgnoreCase);

            // The order of the tests sets precedence. Exception prefixes win over a Warning or
            // Error type, so a slave exception logged as Error still reads "↑ TX". For other
            // messages, a problem type wins over the RX and TX prefixes.
            this.DirectionLabel = isSlaveException ? "\u2191 TX"
                : isMasterException ? "\u2193 RX"
                : isProblem ? "! Problem"
                : isRx ? "\u2193 RX"
                : isTx ? "\u2191 TX"
                : "Info";

            // Colour precedence differs from the label: any Warning or Error message is red even
            // when its label says TX or RX. Exception prefixes alone do not change the colour.
            System.Windows.Media.Color textColor = isProblem ? System.Windows.Media.Color.FromRgb(165, 43, 55)
                : isRx ? System.Windows.Media.Color.FromRgb(54, 107, 41)
                : isTx ? System.Windows.Media.Color.FromRgb(0, 107, 145)
                : System.Windows.Media.Color.FromRgb(40, 60, 55);

            this.TextFillColor = new System.Windows.Media.SolidColorBrush(textColor);
            // A frozen brush is read-only and can be used from threads other than the one that
            // created it.
            this.TextFillColor.Freeze();
            // The LED and the text share this one frozen brush instance.
            this.LedFillColor = this.TextFillColor;

            // Only problem rows get a tinted background; the others are transparent so the list's
            // own background shows through.
            System.Windows.Media.Color rowBg = isProblem ? System.Windows.Media.Color.FromRgb(250, 232, 230)
                                                            : System.Windows.Media.Colors.Transparent;
            System.Windows.Media.SolidColorBrush bg = new System.Windows.Media.SolidColorBrush(rowBg);
            bg.Freeze();
            this.RowBackground = bg;
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }

        string dateTimeInfo;

        public string DateTimeInfo
        {
            get { return this.dateTimeInfo; }
            set
            {
                this.dateTimeInfo = value;
                NotifyPropertyChanged("DateTimeInfo");
            }
        }

        string message;

        public string Message
        {
            get { return this.message; }
            set
            {
                this.message = value;
                NotifyPropertyChanged("Message");
            }
        }

        SolidColorBrush ledFillColor;

        public SolidColorBrush LedFillColor
        {
            get { return this.ledFillColor; }
            set
            {
                this.ledFillColor = value;
                NotifyPropertyChanged("LedFillColor");
            }
        }

        SolidColorBrush textFillColor;

        public SolidColorBrush TextFillColor
        {
            get { return this.textFillColor; }
            set
            {
                this.textFillColor = value;
                NotifyPropertyChanged("TextFillColor");
            }
        }

        public string DirectionLabel { get; }

        public System.Windows.Media.Brush RowBackground { get; }
    }
}
