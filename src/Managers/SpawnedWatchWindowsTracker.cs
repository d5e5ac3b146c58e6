/*
 * Tracks whether a watch window has been spawned for each slave id from 1 to 247. It also holds
 * each slave's views for discrete inputs, coils, input and holding registers and their float
 * projections. SpawnableSlaves lists the ids not yet spawned, but it is rebuilt from AllSlaves
 * only when RefreshSpawnableSlaves runs. Code that changes a Spawned flag must therefore call it
 * afterwards, and the SpawnableItemsListChanged event then fires. AttachedWindows is a shared
 * collection of tab items for windows docked as tabs.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using Serial_Wizard.DataClasses;

namespace Serial_Wizard.Managers
{
    public class SpawnedWatchWindowsTracker
    {
        private static SpawnedWatchWindowsTracker? instance;
        public static SpawnedWatchWindowsTracker Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new SpawnedWatchWindowsTracker();
                }
                return instance;
            }
        }

        /// <summary>
        /// Filled in ascending order, so slave n is at index n−1.
        /// </summary>
        public List<SpawnedSlaveTrackerInfo> AllSlaves = new List<SpawnedSlaveTrackerInfo>();
        public ObservableCollection<int> SpawnableSlaves = new ObservableCollection<int>();

        public ObservableCollection<TabItem> AttachedWindows = new ObservableCollection<TabItem>();
        //its a singleton
        
        private SpawnedWatchWindowsTracker()
        {
            for (int i = 1; i <= 247; i++)
            {
                this.AllSlaves.Add(new SpawnedSlaveTrackerInfo(false, i));
            }
            // This first refresh runs before anyone can subscribe, so its event reaches no
            // handler.
            RefreshSpawnableSlaves();
        }

        public event SpawnableItemsListChangedChangedEventHandler? SpawnableItemsListChanged;

        public delegate void SpawnableItemsListChangedChangedEventHandler(object sender, EventArgs e);

        /// <summary>
        /// Clearing and re-adding raises a reset and then one add per free id; with all 247 free
        /// that means 247 add notifications. The event fires only after the rebuild is complete.
        /// </summary>
        public void RefreshSpawnableSlaves()
        {
            SpawnableSlaves.Clear();
            foreach(var item in this.AllSlaves)
            {
                if(!item.Spawned)
                {
                    this.SpawnableSlaves.Add(item.SlaveID);
                }
            }
            SpawnableItemsListChanged?.Invoke(this, new EventArgs());
        }
    }

    public class SpawnedSlaveTrackerInfo
    {
        /// <summary>
        /// The input-register floats wrap a list also kept in floatsInputRegistersList. The
        /// holding-register floats wrap a list that nothing else references.
        /// </summary>
        public SortableObservableCollection<Serial_Wizard.UserControls.FloatDataView> floatsInputRegisters;
        public SortableObservableCollection<Serial_Wizard.UserControls.FloatDataView> floatsHoldingRegisters;
        public int SlaveID;
        /// <summary>
        /// Plain field: changing it has no effect on SpawnableSlaves until the tracker's
        /// RefreshSpawnableSlaves is called.
        /// </summary>
        public bool Spawned;

        public ObservableCollection<UserControls.BitDataView> DiscreteInputs = new ObservableCollection<UserControls.BitDataView>();
        public ObservableCollection<UserControls.BitDataView> Coils = new ObservableCollection<UserControls.BitDataView>();
        public ObservableCollection<UserControls.HoldingRegisterItemView> InputRegisters = new ObservableCollection<UserControls.HoldingRegisterItemView>();
        public ObservableCollection<UserControls.HoldingRegisterItemView> HoldingRegisters = new ObservableCollection<UserControls.HoldingRegisterItemView>();
        
        public SpawnedSlaveTrackerInfo(bool spawned, int slaveID)
        {
            this.Spawned = spawned;
            this.SlaveID = slaveID;
            floatsInputRegistersList = new List<UserControls.FloatDataView>();
            floatsInputRegisters = new SortableObservableCollection<Serial_Wizard.UserControls.FloatDataView>(floatsInputRegistersList);
            floatsHoldingRegisters = new SortableObservableCollection<Serial_Wizard.UserControls.FloatDataView>(new List<UserControls.FloatDataView>());
        }
        List<Serial_Wizard.UserControls.FloatDataView> floatsInputRegistersList;

        /// <summary>
        /// The two update methods differ only in which float view collection they hand to
        /// RegisterProjection.Decode.
        /// </summary>
        public void UpdateInputRegistersFloatValues()
        {
            RegisterProjection.Decode(this.floatsInputRegisters);
        }

        public void UpdateHoldingRegistersFloatValues()
        {
            RegisterProjection.Decode(this.floatsHoldingRegisters);
        }
    }
}
