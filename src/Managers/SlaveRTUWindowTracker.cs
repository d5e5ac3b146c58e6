/*
 * Keeps one shared table of slave addresses 1 to 247, each with an optional owner id, together
 * with a count of open RTU slave windows. The constructor fills the table in ascending order with
 * no owners and zero-padded labels. OpenWindowCount keeps SlaveCountSTR in step, and both raise
 * change notifications. Entries raise their own notifications when the owner, address or label
 * changes.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Serial_Wizard.Managers
{
    public class SlaveRTUWindowTracker : INotifyPropertyChanged
    {
        private SlaveRTUWindowTracker()
        {
            // Going through the property also sets SlaveCountSTR to "000". The loop after it runs
            // i from 1 to 247, so address n sits at index n−1 unless the collection is reordered,
            // and labels read "005" or "247".
            this.OpenWindowCount = 0;
            //populate all slave addresses
            for(int i = 1; i < 248; i++)
            {
                //create slave address info;
                slaveAdressCollection.Add(new SlaveAddressInfo(i, null, (i.ToString().PadLeft(3, '0'))));
            }
        }

        /// <summary>
        /// A null Owner marks an address that no window has claimed; the constructor starts every
        /// entry that way.
        /// </summary>
        public ObservableCollection<SlaveAddressInfo> slaveAdressCollection = new ObservableCollection<SlaveAddressInfo>();

        private static SlaveRTUWindowTracker? instance;
        public static SlaveRTUWindowTracker Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new SlaveRTUWindowTracker();
                }
                return instance;
            }
        }

        public class SlaveAddressInfo : INotifyPropertyChanged
        {
            int slaveAddress;

            public int SlaveAddress
            {
                get { return slaveAddress; }
                set
                {
                    slaveAddress = value;
                    this.NotifyPropertyChanged();
                }
            }

            Guid? owner;

            /// <summary>
            /// Setting the owner raises PropertyChanged, so bound lists can show when an address is
            /// taken or freed.
            /// </summary>
            public Guid? Owner
            {
                get { return owner; }
                set
                {
                    owner = value;
                    NotifyPropertyChanged();
                }
            }

            /// <summary>
            /// Values go through the property setters, so each raises PropertyChanged, though no
            /// handler is attached yet during construction.
            /// </summary>
            public SlaveAddressInfo(int slaveAddress, Guid? owner, string addressString)
            {
                SlaveAddress = slaveAddress;
                Owner = owner;
                AddressString = addressString;
            }

            string addressString;
            public string AddressString
            {
                get { return addressString; }
                set
                {
                    addressString = value;
                    NotifyPropertyChanged();
                }
            }
            public event PropertyChangedEventHandler? PropertyChanged;
            void NotifyPropertyChanged([CallerMemberName] string? propertyName = null)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        //count of currently open rtu slave windows;
        private int openWindowCount;
        public event PropertyChangedEventHandler? PropertyChanged;
        void NotifyPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        public int OpenWindowCount
        {
            get { return openWindowCount; }
            set
            {
                openWindowCount = value;
                // The count is padded to three digits: 3 gives "003", and 1000 stays "1000".
                this.SlaveCountSTR = openWindowCount.ToString().PadLeft(3, '0');
                NotifyPropertyChanged();
            }
        }

        private string slaveCountSTR;

        public string SlaveCountSTR
        {
            get { return slaveCountSTR; }
            set { 
                slaveCountSTR = value;
                NotifyPropertyChanged();
                }
        }

    }
}
