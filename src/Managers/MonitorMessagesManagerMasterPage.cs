/*
 * Holds the master page's monitor log as a single lazily created observable collection of
 * formatted messages. Each change to the collection sets scrollNow while auto-scroll is allowed,
 * leaving the actual scrolling to whatever reads the flag. The MessageType enum declared here is
 * the one MonitorMessageFormatter takes when it classifies entries.
 */
using System.Collections.ObjectModel;
using System.Windows.Controls;

namespace Serial_Wizard.Managers
{
    //block for master page
    public class MonitorMessagesManagerMasterPage : System.ComponentModel.INotifyPropertyChanged
    {
        private MonitorMessagesManagerMasterPage()
        {
            Messages.CollectionChanged += Messages_CollectionChanged;
            this.AllowAutoScroll = true;
        }

        /// <summary>
        /// Set to true on collection changes; nothing in this class resets it.
        /// </summary>
        public bool scrollNow;
        private void Messages_CollectionChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // With auto-scroll off, changes leave scrollNow as it was, so an earlier true stays
            // set.
            if (!this.AllowAutoScroll)
                return;
            scrollNow = true;            
        }

        public System.Windows.Controls.ListView? masterScreenListview;

        private static MonitorMessagesManagerMasterPage? instance;

        public event System.ComponentModel.PropertyChangedEventHandler? PropertyChanged;
        private void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string? propertyName = null)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
        /// <summary>
        /// Created on first read, and the same object is returned afterwards.
        /// </summary>
        public static MonitorMessagesManagerMasterPage Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new MonitorMessagesManagerMasterPage();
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
        /// Every add, remove or clear on this collection passes through Messages_CollectionChanged.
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
