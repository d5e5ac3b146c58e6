/*
 * Holds the slave page's monitor log as its own lazily created observable collection of formatted
 * messages, separate from the master page's log. Collection changes set scrollNow only while
 * AllowAutoScroll is true. The MessageType enum here is a separate type, while
 * MonitorMessageFormatter takes the master page's enum, so slave entries are classified with the
 * master page's values.
 */
using System.Collections.ObjectModel;
using System.Windows.Controls;

namespace Serial_Wizard.Managers
{
    //block for slave page
    public class MonitorMessagesManagerSlavePage : System.ComponentModel.INotifyPropertyChanged
    {
        private MonitorMessagesManagerSlavePage()
        {
            Messages.CollectionChanged += Messages_CollectionChanged;
            this.AllowAutoScroll = true;
        }

        public bool scrollNow;
        private void Messages_CollectionChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (!this.AllowAutoScroll)
                return;
            // Nothing in this class clears the flag once it is set.
            scrollNow = true;

        }

        /// <summary>
        /// Unlike the master page, this field is public, so outside code can replace or clear it;
        /// the getter then creates a fresh manager with an empty log.
        /// </summary>
        public static MonitorMessagesManagerSlavePage? instance;

        public event System.ComponentModel.PropertyChangedEventHandler? PropertyChanged;
        private void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string? propertyName = null)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
        public static MonitorMessagesManagerSlavePage Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new MonitorMessagesManagerSlavePage();
                }
                return instance;
            }
        }

        public enum MessageType
        {
            Info,
            Warning,
            Error
        }



        /// <summary>
        /// Subscribed in the constructor, so every change to the log is seen by
        /// Messages_CollectionChanged.
        /// </summary>
        public ObservableCollection<MonitorMessageFormatter> Messages = new ObservableCollection<MonitorMessageFormatter>();

        private bool allowAutoScroll;
        public bool AllowAutoScroll
        {
            get { return allowAutoScroll; }
            set
            {
                this.allowAutoScroll = value;
                NotifyPropertyChanged();
            }
        }
    }
}
