/*
 * Lets the user build and edit a slave's coil, discrete-input, input-register and holding-register
 * lists, plus the float pairs reserved over the two register kinds. Every list view is bound to a
 * collection on one shared SpawnedSlaveTrackerInfo, so each add, insert, remove or clear below
 * changes that object directly. Adding goes through a configuration view whose event carries a
 * start address and a count, and the handler creates items only for addresses not yet present.
 * Deletes and float revokes ask for confirmation first. Float reservation passes the selected
 * registers and the byte order from the matching endianness combo box to
 * RegisterProjection.Reserve.
 */
using Serial_Wizard.DataClasses;
using Serial_Wizard.HelpDocuments;
using Serial_Wizard.Managers;
using Serial_Wizard.Views.Modbus_RTU_Views.Modbus_RTU_Subviews;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Media;
using System.Windows;
using System.Windows.Controls;

namespace Serial_Wizard.UserControls
{

    public partial class ReadOnlyDataViewer : UserControl
    {
        private int slaveAddress = 0;
        /// <summary>
        /// Shared tracker whose collections back all six list views; every handler reads or changes
        /// it, so it is assigned in the constructor before any list is bound.
        /// </summary>
        private SpawnedSlaveTrackerInfo data;


        #region Constructor

        /// <summary>
        /// Binds the view to the caller's tracker and fills both endianness combo boxes; only the
        /// object reference is kept, so later changes by other holders of the same tracker show up
        /// here too.
        /// </summary>
        public ReadOnlyDataViewer(ref SpawnedSlaveTrackerInfo data)
        {
            InitializeComponent();

            // Stored before the combo boxes get a selection, so data is already set if a selection
            // handler that reads it runs during construction.
            this.data = data;

            // Each list view shows a tracker collection itself rather than a copy, which is why
            // the add and delete handlers edit data's collections instead of the list views'
            // items.
            this.discreteInputsListView.ItemsSource = data.DiscreteInputs;
            this.floatInputRegistersRegistersListView.ItemsSource = data.floatsInputRegisters;
            this.floatHoldingRegistersListView.ItemsSource = data.floatsHoldingRegisters;
            this.coilsListView.ItemsSource = data.Coils;
            this.inputRegistersListView.ItemsSource = data.InputRegisters;
            this.holdingRegistersListView.ItemsSource = data.HoldingRegisters;

            // The item order fixes the indices 0, 1 and 2 that the selection handlers map by
            // switch and the mark-as-float handlers cast directly to ByteOrder, so the order here
            // must stay in step with both.
            this.endiannessHoldingRegistersComboBox.Items.Add("Big Endian");
            this.endiannessHoldingRegistersComboBox.Items.Add("Little Endian");
            this.endiannessHoldingRegistersComboBox.Items.Add("Mixed Endian");

            // Starts on Big Endian, index 0.
            this.endiannessHoldingRegistersComboBox.SelectedIndex = 0;

            // Same three entries in the same order as the holding-register combo box, because the
            // input-register handlers rely on the same index meanings.
            this.endiannessInputRegistersComboBox.Items.Add("Big Endian");
            this.endiannessInputRegistersComboBox.Items.Add("Little Endian");
            this.endiannessInputRegistersComboBox.Items.Add("Mixed Endian");

            this.endiannessInputRegistersComboBox.SelectedIndex = 0;
        }


        #endregion


        #region DI

        /// <summary>
        /// Opens the discrete-input configuration view, and its event adds the requested address
        /// range.
        /// </summary>
        private void addDiscreteInputsButton_Click(object sender, RoutedEventArgs e)
        {
            ConfigureDiscreteInputs configureDiscreteInputsView = new();

            // Subscribed before the view is shown so the handler is attached by the time the view
            // raises its event.
            configureDiscreteInputsView.ConfigureDiscreteInputssEvent += ConfigureDiscreteInputssInstance_ConfigureDiscreteOutputCoilsEvent;
            EntryWindowPolicy.ShowOnCaller(configureDiscreteInputsView, this);
        }

        /// <summary>
        /// Adds a discrete input for each address in [start, start + count) that the collection
        /// does not already hold; existing addresses are skipped, so repeating a range adds
        /// nothing.
        /// </summary>
        private void ConfigureDiscreteInputssInstance_ConfigureDiscreteOutputCoilsEvent(object? sender, ConfigureDiscreteOutputCoilsEventArgs e)
        {
            // A count of zero or below gives an empty range and leaves the collection unchanged.
            if (e.CoilCount > 0)
            {
                // The bound is recomputed from the event args on each pass; for start 4 and count
                // 3 the loop visits addresses 4, 5 and 6.
                for (int i = e.CoilStartAddress; i < e.CoilStartAddress + e.CoilCount; i++)
                {
                    // Matching is by DataAddress, not by list position, so an address already
                    // present is never duplicated.
                    var existingCoil = data.DiscreteInputs.FirstOrDefault(x => x.data.DataAddress == i);

                    if (existingCoil == null)
                    {
                        // Position i equals address i only while every lower address is present.
                        // For example, with addresses 0, 1 and 5 (Count 3) and a request for start
                        // 2, count 2: address 2 is inserted at index 2, giving 0, 1, 2, 5, and
                        // then address 3 at index 3, giving 0, 1, 2, 3, 5.
                        if (i >= this.data.DiscreteInputs.Count)
                        {
                            // The number shown to the user is one-based, so address 0 becomes
                            // number 1.
                            this.data.DiscreteInputs.Add(new BitDataView(
                                new BitRegisterDataHolder
                                {
                                    CoilNumber = i + 1,
                                    DataAddress = (ushort)i,
                                },
                                false, BitDataView.BitType.DiscreteInput));
                        }
                        else
                        {
                            data.DiscreteInputs.Insert(i,
                                new BitDataView(
                                    new BitRegisterDataHolder
                                    {
                                        CoilNumber = i + 1,
                                        DataAddress = (ushort)i
                                    },
                                    false, BitDataView.BitType.DiscreteInput));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Opens the coil configuration view, and its event feeds
        /// ConfigureCoilsInstance_ConfigureCoilsEvent.
        /// </summary>
        private void addCoilsButton_Click(object sender, RoutedEventArgs e)
        {
            ConfigureCoilsView configureCoilsView = new();

            configureCoilsView.ConfigureCoilsEvent += ConfigureCoilsInstance_ConfigureCoilsEvent;
            EntryWindowPolicy.ShowOnCaller(configureCoilsView, this);
        }
        #endregion


        #region IR

        /// <summary>
        /// Opens the input-register configuration view and hooks its event before showing it.
        /// </summary>
        private void addInputRegistersButton_Click(object sender, RoutedEventArgs e)
        {
            ConfigureInputRegistersView configureInputRegistersView = new();

            configureInputRegistersView.configureInputRegistersEventHandler += ConfigureInputRegistersInstance_configureInputRegistersEventHandler;
            EntryWindowPolicy.ShowOnCaller(configureInputRegistersView, this);
        }

        /// <summary>
        /// Adds an input register for each address in [start, start + count) not already present,
        /// using the same append-or-insert-at-index rule as the coil and discrete-input handlers.
        /// </summary>
        private void ConfigureInputRegistersInstance_configureInputRegistersEventHandler(object? sender, ConfigureInputRegistersEventArgs e)
        {
            if (e.RegisterCount > 0)
            {
                for (int i = e.RegisterStartAddress; i < e.RegisterStartAddress + e.RegisterCount; i++)
                {
                    // A DataAddress already in the list means that register is kept as it is,
                    // values included, and is not recreated.
                    var existingRegister = data.InputRegisters.FirstOrDefault(x => x.data.DataAddress == i);

                    if (existingRegister == null)
                    {
                        if (i >= this.data.InputRegisters.Count)
                        {
                            // Input registers use the holding-register item view with the
                            // InputRegister type, so both register kinds share one item class.
                            this.data.InputRegisters.Add(new HoldingRegisterItemView(
                                new UshortRegisterDataHolder
                                {
                                    RegisterNumber = i + 1,
                                    DataAddress = (ushort)i,
                                },
                                true,
                                HoldingRegisterItemView.RegisterType.InputRegister));
                        }
                        else
                        {
                            data.InputRegisters.Insert(i,
                                new HoldingRegisterItemView(
                                    new UshortRegisterDataHolder
                                    {
                                        RegisterNumber = i + 1,
                                        DataAddress = (ushort)i
                                    },
                                    true,
                                    HoldingRegisterItemView.RegisterType.InputRegister));
                        }
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Adds a coil for each address in [start, start + count) not already present; it works
        /// like the discrete-input handler but creates Coil items in data.Coils.
        /// </summary>
        private void ConfigureCoilsInstance_ConfigureCoilsEvent(object? sender, ConfigureCoilsEventArgs e)
        {
            if (e.CoilCount > 0)
            {
                for (int i = e.CoilStartAddress; i < e.CoilStartAddress + e.CoilCount; i++)
                {
                    var existingCoil = data.Coils.FirstOrDefault(x => x.data.DataAddress == i);

                    if (existingCoil == null)
                    {
                        if (i >= this.data.Coils.Count)
                        {
                            this.data.Coils.Add(new BitDataView(
                                new BitRegisterDataHolder
                                {
                                    CoilNumber = i + 1,
                                    DataAddress = (ushort)i,
                                },
                                false, BitDataView.BitType.Coil));
                        }
                        else
                        {
                            data.Coils.Insert(i,
                                new BitDataView(
                                    new BitRegisterDataHolder
                                    {
                                        CoilNumber = i + 1,
                                        DataAddress = (ushort)i
                                    },
                                    false, BitDataView.BitType.Coil));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Removes the selected coils after confirmation; nothing happens when nothing is selected.
        /// </summary>
        private void deleteSelectedCoilsButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.coilsListView.SelectedItems.Count == 0)
            {
                return;
            }

            // The prompt states the selection count; any answer other than No goes on to delete.
            var result = WorkspaceMessageBox.Show(Window.GetWindow(this),
                $"Are you sure you want to delete the selected items? {this.coilsListView.SelectedItems.Count} items will be deleted !",
                "Delete Selected Items", MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (result == MessageBoxResult.No)
            {
                return;
            }
            else
            {
                // The selection is copied first because removing an item from the bound collection
                // also changes SelectedItems, and enumerating SelectedItems while it changes would
                // fail.
                List<BitDataView> dataViews = new List<BitDataView>();

                foreach (BitDataView dataView in this.coilsListView.SelectedItems)
                {
                    dataViews.Add(dataView);
                }

                foreach (var dataView in dataViews)
                {
                    // Remove matches the item instance taken from the selection, so each selected
                    // entry leaves the collection exactly once.
                    data.Coils.Remove(dataView);

                }
            }

        }

        /// <summary>
        /// Removes the selected discrete inputs after confirmation, using the same copy-then-remove
        /// pattern as the coil delete.
        /// </summary>
        private void deleteSelectedDiscreteInputsButton_Click(object sender,
            RoutedEventArgs e)
        {
            if (this.discreteInputsListView.SelectedItems.Count == 0)
            {
                return;
            }

            var result = WorkspaceMessageBox.Show(Window.GetWindow(this),
                $"Are you sure you want to delete the selected items? {this.discreteInputsListView.SelectedItems.Count} items will be deleted !",
                "Delete Selected Items", MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (result == MessageBoxResult.No)
            {
                return;
            }
            else
            {
                // A snapshot of the selection, taken so the removals below don't change the
                // collection being iterated.
                List<BitDataView> dataViews = new List<BitDataView>();

                foreach (BitDataView dataView in this.discreteInputsListView.SelectedItems)
                {
                    dataViews.Add(dataView);
                }

                foreach (var dataView in dataViews)
                {
                    data.DiscreteInputs.Remove(dataView);
                }
            }
        }

        /// <summary>
        /// Clears every coil after confirmation; an empty collection returns before any prompt is
        /// shown.
        /// </summary>
        private void deleteAllCoilsButton_Click(object sender, RoutedEventArgs e)
        {
            if (data.Coils.Count == 0)
            {
                return;
            }

            var result = WorkspaceMessageBox.Show(Window.GetWindow(this),
                $"Are you sure you want to delete all items? {data.Coils.Count} items will be deleted !",
                "Delete All Items", MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (result == MessageBoxResult.No)
            {
                return;
            }
            else
            {
                data.Coils.Clear();
            }
        }

        /// <summary>
        /// Clears every discrete input after confirmation, with the same empty check as the coil
        /// version.
        /// </summary>
        private void deleteAllDiscreteInputsButton_Click(object sender, RoutedEventArgs e)
        {
            if (data.DiscreteInputs.Count == 0)
            {
                return;
            }

            var result = WorkspaceMessageBox.Show(Window.GetWindow(this),
                $"Are you sure you want to delete all items? {data.DiscreteInputs.Count} items will be deleted !",
                "Delete All Items", MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (result == MessageBoxResult.No)
            {
                return;
            }
            else
            {
                data.DiscreteInputs.Clear();
            }
        }

        /// <summary>
        /// Removes the selected input registers after confirmation. Float pairs in
        /// floatsInputRegisters are left as they are, even when one of their registers is removed.
        /// </summary>
        private void deleteSelectedInputRegistersButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.inputRegistersListView.SelectedItems.Count == 0)
            {
                return;
            }

            var result = WorkspaceMessageBox.Show(Window.GetWindow(this),
                $"Are you sure you want to delete the selected items? {this.inputRegistersListView.SelectedItems.Count} items will be deleted !",
                "Delete Selected Items", MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (result == MessageBoxResult.No)
            {
                return;
            }
            else
            {
                // Copied out of SelectedItems before removal so the selection can't change during
                // the loop.
                List<HoldingRegisterItemView> dataViews = new List<HoldingRegisterItemView>();

                foreach (HoldingRegisterItemView dataView in this.inputRegistersListView.SelectedItems)
                {
                    dataViews.Add(dataView);
                }

                foreach (var dataView in dataViews)
                {
                    data.InputRegisters.Remove(dataView);
                }
            }
        }

        /// <summary>
        /// Clears all input registers and also every input-register float pair, since those pairs
        /// refer to registers through Register1 and Register2 and would otherwise outlive them.
        /// </summary>
        private void deleteAllInputRegistersButton_Click(object sender, RoutedEventArgs e)
        {
            if (data.InputRegisters.Count == 0)

            {
                return;
            }

            var result = WorkspaceMessageBox.Show(Window.GetWindow(this),
                $"Are you sure you want to delete all items? {data.InputRegisters.Count} items will be deleted !",
                "Delete All Items", MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (result == MessageBoxResult.No)
            {
                return;
            }
            else
            {
                data.InputRegisters.Clear();

                // Cleared together with the registers so the float list never shows pairs over
                // registers that are gone.
                data.floatsInputRegisters.Clear();

            }
        }

        /// <summary>
        /// Opens the holding-register configuration view and hooks its event before showing it.
        /// </summary>
        private void addHoldingRegistersButton_Click(object sender, RoutedEventArgs e)
        {
            ConfigureHoldingRegistersView configureHoldingRegistersView = new();

            configureHoldingRegistersView.configureHoldingRegistersEvent += ConfigureHoldingRegistersInstance_configureHoldingRegistersEventHandler;
            EntryWindowPolicy.ShowOnCaller(configureHoldingRegistersView, this);
        }

        /// <summary>
        /// Adds a holding register for each address in [start, start + count) not already present,
        /// appending past the end and inserting at index i otherwise, as in the other add handlers.
        /// </summary>
        private void ConfigureHoldingRegistersInstance_configureHoldingRegistersEventHandler(object? sender, ConfigureHoldingRegistersEventArgs e)
        {
            if (e.RegisterCount > 0)
            {
                for (int i = e.RegisterStartAddress; i < e.RegisterStartAddress + e.RegisterCount; i++)
                {
                    // Existing addresses are skipped, so overlapping ranges keep the registers
                    // already configured.
                    var existingRegister = data.HoldingRegisters.FirstOrDefault(x => x.data.DataAddress == i);

                    if (existingRegister == null)
                    {
                        if (i >= this.data.HoldingRegisters.Count)
                        {
                            this.data.HoldingRegisters.Add(new HoldingRegisterItemView(
                                new UshortRegisterDataHolder
                                {
                                    RegisterNumber = i + 1,
                                    DataAddress = (ushort)i,
                                },
                                true, HoldingRegisterItemView.RegisterType.HoldingRegister));
                        }
                        else
                        {
                            data.HoldingRegisters.Insert(i,
                                new HoldingRegisterItemView(
                                    new UshortRegisterDataHolder
                                    {
                                        RegisterNumber = i + 1,
                                        DataAddress = (ushort)i
                                    },
                                    true,
                                    HoldingRegisterItemView.RegisterType.HoldingRegister));
                        }
                    }

                }
            }
        }

        /// <summary>
        /// Removes the selected holding registers after confirmation; their float pairs, if any,
        /// stay in floatsHoldingRegisters.
        /// </summary>
        private void deleteSelectedHoldingRegistersButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.holdingRegistersListView.SelectedItems.Count == 0)
            {
                return;
            }

            var result = WorkspaceMessageBox.Show(Window.GetWindow(this),
                $"Are you sure you want to delete the selected items? {this.holdingRegistersListView.SelectedItems.Count} items will be deleted !",
                "Delete Selected Items", MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (result == MessageBoxResult.No)
            {
                return;
            }
            else
            {
                // A snapshot of the selection so each Remove below doesn't change what is being
                // enumerated.
                List<HoldingRegisterItemView> dataViews = new List<HoldingRegisterItemView>();

                foreach (HoldingRegisterItemView dataView in this.holdingRegistersListView.SelectedItems)
                {
                    dataViews.Add(dataView);
                }

                foreach (var dataView in dataViews)
                {
                    data.HoldingRegisters.Remove(dataView);
                }
            }
        }

        /// <summary>
        /// Clears all holding registers together with all holding-register float pairs, for the
        /// same reason as the input-register clear-all.
        /// </summary>
        private void deleteAllHoldingRegistersButton_Click(object sender, RoutedEventArgs e)
        {
            if (data.HoldingRegisters.Count == 0)

            {
                return;
            }

            var result = WorkspaceMessageBox.Show(Window.GetWindow(this),
                $"Are you sure you want to delete all items? {data.HoldingRegisters.Count} items will be deleted !",
                "Delete All Items",
                MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (result == MessageBoxResult.No)
            {
                return;
            }
            else
            {
                data.HoldingRegisters.Clear();

                data.floatsHoldingRegisters.Clear();
            }
        }

        /// <summary>
        /// Applies the holding-register combo's byte order to every holding-register float pair and
        /// then recomputes their float values; with no pairs nothing is recomputed.
        /// </summary>
        private void endiannessComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (data.floatsHoldingRegisters.Count > 0)
            {
                foreach (var item in data.floatsHoldingRegisters)
                {
                    // The index is read for each item. Index 0 gives BigEndian, 1 LittleEndian and
                    // 2 MixedEndian, and any other index, such as -1 with no selection, leaves
                    // that item's order unchanged.
                    switch (this.endiannessHoldingRegistersComboBox.SelectedIndex)
                    {
                        case 0:
                            item.data.endiannessDataHolder.ByteOrderEnum = EndiannnessDataHolder.ByteOrder.BigEndian;
                            break;
                        case 1:
                            item.data.endiannessDataHolder.ByteOrderEnum = EndiannnessDataHolder.ByteOrder.LittleEndian;
                            break;
                        case 2:
                            item.data.endiannessDataHolder.ByteOrderEnum = EndiannnessDataHolder.ByteOrder.MixedEndian;
                            break;
                    }
                }

                // Called once after every pair has its new byte order, so each value is recomputed
                // a single time from the updated settings.
                data.UpdateHoldingRegistersFloatValues();
            }
        }

        /// <summary>
        /// Shows the float help page for continuous float registers.
        /// </summary>
        private void viewFloatHelpButton_Click(object sender, RoutedEventArgs e)
        {
            EntryWindowPolicy.ShowOnCaller(new FloatHelpView(FloatHelpView.FloatHelpViewType.ContinuousFloatRegisters), this);
        }

        /// <summary>
        /// Reserves the selected input registers as float pairs in the input-register combo's byte
        /// order and shows them read-only in the float list.
        /// </summary>
        private void markSelectedInputRegistersAsFloatButton_Click(object sender, RoutedEventArgs e)
        {
            Window owner = Window.GetWindow(this);
            // ConfigurationRange.Commit runs only when there is an owner window and a selection,
            // because || stops at the first true test; a false result from Commit also ends the
            // handler.
            if (owner == null || this.inputRegistersListView.SelectedItems.Count == 0
                || !ConfigurationRange.Commit(owner))
            {
                return;
            }

            // Selected items are passed as register views in selection order; how they are paired
            // is left to Reserve.
            IEnumerable<HoldingRegisterItemView> registers = this.inputRegistersListView.SelectedItems
                .Cast<HoldingRegisterItemView>();

            // The combo index is cast straight to the enum, so it must line up with the ByteOrder
            // values that the switch-based handlers assign for 0, 1 and 2.
            FloatDataView[] reserved = RegisterProjection.Reserve(registers,
                (EndiannnessDataHolder.ByteOrder)this.endiannessInputRegistersComboBox.SelectedIndex);
            // A null result means no reservation was made, and the user is told which selection
            // the reservation expects.
            if (reserved == null)
            {
                WorkspaceMessageBox.Show(owner,
                        "Select an even number of unreserved registers, with consecutive addresses in each pair.",
                        "Float reservation", MessageBoxButton.OK, MessageBoxImage.None);
                return;
            }

            foreach (FloatDataView pair in reserved)
            {
                // Pairs in the float list are display-only here: the text box can't be edited and
                // has no spin buttons.
                pair.floatTextBox.IsReadOnly = true;
                pair.floatTextBox.ShowSpinButton = false;
                data.floatsInputRegisters.Add(pair);
            }

            // Sorted ascending by the first register's address so pairs appear in address order
            // whatever order they were reserved in; a new pair at address 10 added after one at 20
            // ends up first.
            data.floatsInputRegisters.Sort(pair => pair.data.Register1.DataAddress, ListSortDirection.Ascending);
        }

        /// <summary>
        /// Ends the float reservation of the selected input-register pairs after confirmation, so
        /// their registers go back to being plain registers.
        /// </summary>
        private void revokeInputRegisterFloatButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.floatInputRegistersRegistersListView.SelectedItems.Count == 0)
            {
                return;
            }

            var result = WorkspaceMessageBox.Show(Window.GetWindow(this),
                "Are you sure you want to revoke floating point reservation of the selected register pair?",
                "Revoke Floating Point Reservation", MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (result == MessageBoxResult.No)
            {
                return;
            }

            // ToList snapshots the selection because removing pairs from the bound collection
            // changes SelectedItems.
            foreach (FloatDataView? item in this.floatInputRegistersRegistersListView.SelectedItems.Cast<FloatDataView?>().ToList())
            {
                // The pair is looked up by its first register's address, so the entry removed is
                // the one in the collection that starts at that address.
                var existingFloatInRegister = data.floatsInputRegisters.FirstOrDefault(x => x.data.Register1.DataAddress == item.data.Register1.DataAddress);
                if (existingFloatInRegister != null)
                {
                    // Taken out of the list first; the reference kept in existingFloatInRegister
                    // is then used to reset both registers.
                    data.floatsInputRegisters.Remove(existingFloatInRegister);

                    // Clearing IsFloat on both halves marks the registers as unreserved again, so
                    // they can be picked for a new reservation.
                    existingFloatInRegister.data.Register1.IsFloat = false;
                    existingFloatInRegister.data.Register2.IsFloat = false;
                    // Both register values are reset to zero rather than kept from the float's
                    // bytes.
                    existingFloatInRegister.data.Register1.RegisterValue = 0;
                    existingFloatInRegister.data.Register2.RegisterValue = 0;
                }
            }
        }

        /// <summary>
        /// Applies the input-register combo's byte order to every input-register float pair and
        /// recomputes them once afterwards; an empty pair list skips the recompute.
        /// </summary>
        private void endiannessInputRegistersComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (data.floatsInputRegisters.Count > 0)
            {
                foreach (var item in data.floatsInputRegisters)
                {
                    // The same index mapping as for holding registers: 0 Big, 1 Little, 2 Mixed,
                    // and anything else leaves the item unchanged.
                    switch (this.endiannessInputRegistersComboBox.SelectedIndex)
                    {
                        case 0:
                            item.data.endiannessDataHolder.ByteOrderEnum = EndiannnessDataHolder.ByteOrder.BigEndian;
                            break;
                        case 1:
                            item.data.endiannessDataHolder.ByteOrderEnum = EndiannnessDataHolder.ByteOrder.LittleEndian;
                            break;
                        case 2:
                            item.data.endiannessDataHolder.ByteOrderEnum = EndiannnessDataHolder.ByteOrder.MixedEndian;
                            break;
                    }
                }

                data.UpdateInputRegistersFloatValues();
            }
        }

        /// <summary>
        /// Both entry help buttons open the same continuous float registers help page.
        /// </summary>
        private void viewInputRegistersEntryFloatHelpButton_Click(object sender, RoutedEventArgs e)
        {
            EntryWindowPolicy.ShowOnCaller(new FloatHelpView(FloatHelpView.FloatHelpViewType.ContinuousFloatRegistersHelp), this);
        }

        private void viewHoldingRegistersEntryFloatHelpButton_Click(object sender, RoutedEventArgs e)
        {
            EntryWindowPolicy.ShowOnCaller(new FloatHelpView(FloatHelpView.FloatHelpViewType.ContinuousFloatRegistersHelp), this);
        }

        /// <summary>
        /// Reserves the selected holding registers as float pairs in the holding-register combo's
        /// byte order; the steps match the input-register version.
        /// </summary>
        private void markSelectedHoldingRegistersAsFloatButton_Click(object sender, RoutedEventArgs e)
        {
            Window owner = Window.GetWindow(this);
            // Returns without doing anything when there is no owner window, no selection, or
            // Commit fails; Commit is not called in the first two cases.
            if (owner == null || this.holdingRegistersListView.SelectedItems.Count == 0
                || !ConfigurationRange.Commit(owner))
            {
                return;
            }

            IEnumerable<HoldingRegisterItemView> registers = this.holdingRegistersListView.SelectedItems
                .Cast<HoldingRegisterItemView>();

            // A direct index-to-enum cast, so the holding combo's item order must match ByteOrder.
            FloatDataView[] reserved = RegisterProjection.Reserve(registers,
                (EndiannnessDataHolder.ByteOrder)this.endiannessHoldingRegistersComboBox.SelectedIndex);
            // On a null result nothing is added and the user gets the expected selection rules.
            if (reserved == null)
            {
                WorkspaceMessageBox.Show(owner,
                        "Select an even number of unreserved registers, with consecutive addresses in each pair.",
                        "Float reservation", MessageBoxButton.OK, MessageBoxImage.None);
                return;
            }

            foreach (FloatDataView pair in reserved)
            {
                // Each reserved pair is shown read-only, without spin buttons, before it joins the
                // bound float list.
                pair.floatTextBox.IsReadOnly = true;
                pair.floatTextBox.ShowSpinButton = false;
                data.floatsHoldingRegisters.Add(pair);
            }

            // Keeps the holding-register float list ordered by each pair's first register address
            // after the additions.
            data.floatsHoldingRegisters.Sort(pair => pair.data.Register1.DataAddress, ListSortDirection.Ascending);
        }

        /// <summary>
        /// Ends the float reservation of the selected holding-register pairs after confirmation,
        /// clearing the reserved flag and the value on both registers.
        /// </summary>
        private void revokeHoldingRegistersFloatButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.floatHoldingRegistersListView.SelectedItems.Count == 0)
            {
                return;
            }

            var result = WorkspaceMessageBox.Show(Window.GetWindow(this),
                "Are you sure you want to revoke floating point reservation of the selected register pair?",
                "Revoke Floating Point Reservation", MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (result == MessageBoxResult.No)
            {
                return;
            }

            // Snapshot of the selected pairs, since the removals below update SelectedItems.
            foreach (FloatDataView? item in this.floatHoldingRegistersListView.SelectedItems.Cast<FloatDataView?>().ToList())
            {
                // Found by Register1's address; a selected pair that is no longer in the
                // collection is skipped.
                var existingFloatInRegister = data.floatsHoldingRegisters.FirstOrDefault(x => x.data.Register1.DataAddress == item.data.Register1.DataAddress);
                if (existingFloatInRegister != null)
                {
                    data.floatsHoldingRegisters.Remove(existingFloatInRegister);

                    // Both registers lose their float flag, which returns them to the pool of
                    // unreserved registers for later reservations.
                    existingFloatInRegister.data.Register1.IsFloat = false;
                    existingFloatInRegister.data.Register2.IsFloat = false;
                    // Both halves are zeroed so no bytes from the old float stay in the registers.
                    existingFloatInRegister.data.Register1.RegisterValue = 0;
                    existingFloatInRegister.data.Register2.RegisterValue = 0;
                }
            }
        }
    }
}
