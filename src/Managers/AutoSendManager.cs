/*
 * Holds the list of auto-send entries shown to the user, along with the running state of sending
 * them. One lazily created instance wraps a plain list in a sortable observable collection. Every
 * change to that collection renumbers the entries from 1 in their current order and raises the
 * AutoScroll flag for the view. IsRunning drives the start/stop button caption through
 * StartButtonText, which notifies bindings. Each AutosendItemData carries the raw bytes to send,
 * plus display strings derived from those bytes and from the slave address.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Windows.Media;
using Serial_Wizard.DataClasses;

namespace Serial_Wizard.Managers
{
    public class AutoSendManager : INotifyPropertyChanged
    {
        /// <summary>
        /// Items should be added and removed through AutosendItemsCollection, because only its
        /// CollectionChanged triggers the renumbering.
        /// </summary>
        List<AutosendItemData> AutosendItems = new List<AutosendItemData>();
        public SortableObservableCollection<AutosendItemData> AutosendItemsCollection;//lets view auto send items

        /// <summary>
        /// The field is public and writable, so GetInstance creates a new manager only when nothing
        /// is stored here.
        /// </summary>
        public static AutoSendManager? Instance;
        /// <summary>
        /// UpdateOrderNo sets this after every collection change, and nothing in this class clears
        /// it.
        /// </summary>
        public bool AutoScroll;
        public bool AutoScrollAllowed = true;

        public event PropertyChangedEventHandler? PropertyChanged;
        void NotifyPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        public Stopwatch stopwatch = new Stopwatch();
        public bool stopWatcCounting;
        private bool isRunning;
        public bool IsRunning
        {
            get { return isRunning;}
            // The setter raises no notification for IsRunning itself; bindings see the change only
            // through the caption in StartButtonText.
            set
            {
                isRunning = value;
                if(isRunning)
                {
                    StartButtonText = " Stop ";
                }
                else
                {
                    StartButtonText = " Start ";
                }
            }
        }
        private string startButtonText;

        public string StartButtonText
        {
            get { return startButtonText; }
            set { 
                startButtonText = value;
                NotifyPropertyChanged();
                }
        }


        /// <summary>
        /// Creates the shared manager on the first call and returns that same object on later
        /// calls.
        /// </summary>
        public static AutoSendManager GetInstance()
        {
            if (Instance == null)
            {
                Instance = new AutoSendManager();
            }
            return Instance;
        }

        private AutoSendManager()
        {
            AutosendItemsCollection = new SortableObservableCollection<AutosendItemData>(AutosendItems);
            // The handler is attached before any item exists, so every later add, remove, move or
            // reset renumbers the list.
            AutosendItemsCollection.CollectionChanged += AutosendItemsCollection_CollectionChanged;

            // Initialize the button text.
            this.StartButtonText = " Start ";
        }

        private void AutosendItemsCollection_CollectionChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            UpdateOrderNo();
        }

        /// <summary>
        /// Order numbers are 1-based positions. After the second of three items is removed, the
        /// remaining two become 1 and 2.
        /// </summary>
        void UpdateOrderNo()
        {
            for(int i = 0; i < this.AutosendItemsCollection.Count; i ++)
            {
                this.AutosendItemsCollection[i].OrderNo = i + 1;
            }
            AutoScroll = true;
        }

    }

    public class AutosendItemData:INotifyPropertyChanged
    {
        /// <summary>
        /// A plain field with no change notification, so bindings won't notice when it changes.
        /// </summary>
        public bool IsSelected;//used in manage execute command button;
        public event PropertyChangedEventHandler? PropertyChanged;
        void NotifyPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        private SolidColorBrush bgColor;
        private int? orderNo;
        public byte[] DataToSend;

        private string byteString;

        public SolidColorBrush BgColor
        {
            get { return bgColor; }
            set
            {
                bgColor = value;
                NotifyPropertyChanged();
            }
        }

        public int? OrderNo
        {
            get { return orderNo; }
            set
            {
                orderNo = value;
                NotifyPropertyChanged();
            }
        }

        public AutosendItemData(byte[] data, string commandName, int slaveAddress)
        {
            this.DataToSend = data;
            // ByteString is computed once, here. Assigning DataToSend later does not refresh the
            // hex text.
            this.ByteString = ByteArrayExtensions.ToHexString(data);
            this.CommandName = commandName;
            this.SlaveAddress = slaveAddress;
            // Every new item starts with the same pale background brush.
            this.BgColor = new SolidColorBrush(Color.FromRgb(255,253,247));
        }


        public string ByteString
        {
            get { return byteString; }
            set {
                byteString = value;
                NotifyPropertyChanged();
            }
        }

        private string commandName;

        public string CommandName
        {
            get { return commandName; }
            set
            {
                commandName = value;
                NotifyPropertyChanged();
            }
        }

        private int slaveAddress;

        public int SlaveAddress
        {
            get { return slaveAddress; }
            set
            {
                // Setting the address also rewrites SlaveAddressString, e.g. 7 gives "007" while
                // 123 stays "123". The string's notification fires before the one for
                // SlaveAddress.
                slaveAddress = value;

                // Pad with zeros up to 3 characters
                this.SlaveAddressString = slaveAddress.ToString().PadLeft(3, '0');
                NotifyPropertyChanged();
            }
        }


        //slave Address String
        private string slaveAddressString;

        public string SlaveAddressString
        {
            get { return slaveAddressString; }
            set
            {
                slaveAddressString = value;
                NotifyPropertyChanged();
            }
        }

    }
}
