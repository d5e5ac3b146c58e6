/*
 * Keeps the list of serial ports found on the machine, the line settings offered for a port, and
 * the open master port, and binds that list to a port ComboBox with a Hide Bluetooth CheckBox.
 * Port discovery runs on a worker thread and publishes its result on the dispatcher thread the
 * manager was built on, so discovery calls must come from that thread. Only one discovery runs at
 * a time, and callers share its task. Each successful publish raises SerialPortsRevision, which
 * SerialPortPicker.Update compares so that it rebuilds its options only when the list or the
 * connected port changes.
 */
using System.IO.Ports;
using System.Collections.ObjectModel;
using System.Runtime.InteropServices;
using System.Management;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace Serial_Wizard
{
    public class SerialManager
    {
        public static SerialManager? serialManagerInstance;
        private readonly Dispatcher dispatcher;
        private readonly Func<SerialPortItem[]> discover;
        /// <summary>
        /// Non-null only while a discovery is in flight; it is cleared on the dispatcher thread
        /// when that discovery finishes.
        /// </summary>
        private Task? discoveryTask;
        private SerialPort? masterSerialPort;
        /// <summary>
        /// Counts real changes of MasterSerialPort, so a reader can compare two readings to tell
        /// whether the port was swapped in between.
        /// </summary>
        private long masterPortGeneration;

        public static SerialManager GetInstance()
        {
            serialManagerInstance ??= new SerialManager();
            return serialManagerInstance;
        }

        /// <summary>
        /// Captures the dispatcher of the thread that makes the first GetInstance call; every later
        /// discovery call must run on that thread.
        /// </summary>
        private SerialManager() : this(DiscoverSerialPorts, Dispatcher.CurrentDispatcher) { }

        internal SerialManager(Func<SerialPortItem[]> discover, Dispatcher dispatcher)
        {
            this.discover = discover;
            this.dispatcher = dispatcher;
            PopulateSpeedItems();
        }

        public ObservableCollection<SerialPortItem> SerialPortItems { get; set; } = [];

        internal event Action? MasterPortChanged;

        internal long MasterPortGeneration => Interlocked.Read(ref masterPortGeneration);

        public SerialPort? MasterSerialPort
        {
            get => Volatile.Read(ref masterSerialPort);
            set
            {
                // Exchange returns the previous port, so assigning the same object again neither
                // bumps the generation nor raises MasterPortChanged, which runs on the setter's
                // thread.
                if (Interlocked.Exchange(ref masterSerialPort, value) == value) return;
                Interlocked.Increment(ref masterPortGeneration);
                MasterPortChanged?.Invoke();
            }
        }

        public long SerialPortsRevision { get; private set; } = 0;

        public bool HasDiscoveredPorts { get; private set; }
        public bool IsDiscoveringPorts { get; private set; }
        public string? DiscoveryError { get; private set; }

        /// <summary>
        /// Starts a discovery only when none is running and none has succeeded yet;
        /// RefreshSerialPortsAsync is the call that forces a new scan.
        /// </summary>
        public Task EnsureSerialPortsAsync()
        {
            dispatcher.VerifyAccess();
            return discoveryTask
                ?? (HasDiscoveredPorts ? Task.CompletedTask : RefreshSerialPortsAsync());
        }

        public Task RefreshSerialPortsAsync()
        {
            dispatcher.VerifyAccess();
            if (discoveryTask is not null) return discoveryTask;

            // RunContinuationsAsynchronously keeps awaiters from running inline inside SetResult
            // while the dispatcher callback is still resetting state.
            var completion = new TaskCompletionSource(
                TaskCreationOptions.RunContinuationsAsynchronously);
            discoveryTask = completion.Task;
            IsDiscoveringPorts = true;
            DiscoveryError = null;
            // Not awaited; a failed scan is reported through DiscoveryError, and the returned task
            // still completes normally.
            _ = DiscoverAndPublishAsync(completion);
            return completion.Task;
        }

        private async Task DiscoverAndPublishAsync(TaskCompletionSource completion)
        {
            SerialPortItem[]? snapshot = null;
            // Any exception from the scan leaves snapshot null, and ConfigureAwait(false) lets the
            // work continue off the UI thread until InvokeAsync marshals it back.
            try { snapshot = await Task.Run(discover).ConfigureAwait(false); }
            catch (Exception) { }
            try
            {
                // If the dispatcher is shutting down, the queued operation is canceled, and the
                // completion is then canceled so awaiters do not hang.
                await dispatcher.InvokeAsync(() =>
                {
                    try
                    {
                        // A failed scan keeps the previous list, revision and HasDiscoveredPorts
                        // untouched.
                        if (snapshot is not null)
                        {
                            SerialPortItems ??= [];
                            SerialPortItems.Clear();
                            foreach (var item in snapshot) SerialPortItems.Add(item);
                            // Bumped even when the ports are identical, so the picker treats each
                            // successful scan as a new list.
                            SerialPortsRevision++;
                            HasDiscoveredPorts = true;
                        }
                        else DiscoveryError = "Could not refresh serial ports. Try Refresh.";
                    }
                    finally
                    {
                        // Runs in finally, so the in-flight state clears and the task completes
                        // even if a handler of SerialPortItems throws.
                        IsDiscoveringPorts = false;
                        discoveryTask = null;
                        completion.SetResult();
                    }
                });
            }
            catch (TaskCanceledException) when (dispatcher.HasShutdownStarted) { completion.TrySetCanceled(); }
        }

        private static SerialPortItem[] DiscoverSerialPorts()
        {
            var ports = SerialPort.GetPortNames();
            var devices = new List<(string? Caption, string? Pnp)>();
            try
            {
                using var searcher = new ManagementObjectSearcher(
                    "SELECT Caption, PNPDeviceID FROM Win32_PnPEntity WHERE Caption like '%(COM%'");
                using var results = searcher.Get();
                // Each returned management object is disposed as it is read.
                foreach (var device in results) using (device)
                {
                    devices.Add((device["Caption"]?.ToString(), device["PNPDeviceID"]?.ToString()));
                }
            }
            catch (Exception ex) when (ex is ManagementException or UnauthorizedAccessException or COMException) { }
            return [.. ports.Select(portName =>
            {
                // A port can match several devices: the label takes the first match's caption,
                // while the Bluetooth flag is set if any match is Bluetooth. For example, COM3
                // with caption "USB Serial (COM3)" becomes "COM3 - USB Serial (COM3)".
                var match = devices.Where(device => SerialPortPresentation.CaptionMatchesPort(device.Caption, portName)).ToArray();
                var caption = match.FirstOrDefault().Caption;
                var label = string.IsNullOrWhiteSpace(caption) ? portName : portName + " - " + caption;
                return new SerialPortItem(portName, label, match.Any(device => SerialPortPresentation.IsBluetooth(device.Pnp, device.Caption)));
            })];
        }

        public void PopulateSpeedItems()
        {
            // Clearing first means a repeated call rebuilds the eight speeds instead of adding
            // duplicates.
            speedItems.Clear();
            speedItems.Add(new SpeedItem(9600, "9600", 6));
            speedItems.Add(new SpeedItem(14400, "14400", 7));
            speedItems.Add(new SpeedItem(19200, "19200", 8));
            speedItems.Add(new SpeedItem(38400, "38400", 9));
            speedItems.Add(new SpeedItem(57600, "57600", 10));
            speedItems.Add(new SpeedItem(115200, "115200", 11));
            speedItems.Add(new SpeedItem(128000, "128000", 12));
            speedItems.Add(new SpeedItem(256000, "256000", 13));
        }

        /// <summary>
        /// Field initializers run before the constructor body, so this list exists when the
        /// constructor calls PopulateSpeedItems.
        /// </summary>
        public List<SpeedItem> speedItems = new();
        /// <summary>
        /// These arrays list their entries in the same order as the members of the matching enums
        /// below.
        /// </summary>
        public readonly int[] dataBitItems = { 7, 8 };
        public readonly string[] paritySelections = { "None", "Odd", "Even" };
        public readonly string[] stopBitsSelections = { "1", "2", "1.5" };
        public enum AvailableDataBitValues { dataBits_7, dataBits_8 }
        public enum RTUParity { parity_none, parity_odd, parity_even }
        public enum RTUStopBits { stopBits_one, stopBits_two, stopBits_one_and_half }
        public record SerialPortItem(string PortName, string PortDescription, bool IsBluetooth = false)
        {
            public override string ToString() =>
                string.IsNullOrWhiteSpace(PortDescription) ? PortName : PortDescription;

            public string PortLabel => SerialPortPresentation.GetPortLabel(PortName, PortDescription);
        }

        public record SpeedItem(int Speed, string SpeedString, int index)
        {
            public override string ToString() => SpeedString;
        }
    }

    public sealed class SerialPortPicker : IDisposable
    {
        private readonly System.Windows.Controls.ComboBox selector;
        private readonly System.Windows.Controls.CheckBox hideBluetooth;
        private readonly List<SerialManager.SerialPortItem> options = [];
        private readonly System.Windows.Data.ListCollectionView view;
        private SerialManager.SerialPortItem[] discovered = [];
        /// <summary>
        /// preferredPort is the last chosen port, restored after each rebuild; openPort is the
        /// connected port, or null.
        /// </summary>
        private string? preferredPort, openPort;
        /// <summary>
        /// Starts at -1 so the first Update always takes the given port list.
        /// </summary>
        private long revision = -1;
        /// <summary>
        /// Set during Reconcile so the selection changes caused by clearing and refreshing do not
        /// overwrite preferredPort.
        /// </summary>
        private bool updating;

        public SerialPortPicker(System.Windows.Controls.ComboBox selector,
            System.Windows.Controls.CheckBox hideBluetooth)
        {
            (this.selector, this.hideBluetooth) = (selector, hideBluetooth);
            // Set before the Checked handlers are attached, so this default does not trigger a
            // Reconcile.
            hideBluetooth.IsChecked = true;
            // With the box checked, Bluetooth ports are hidden, except the connected port, which
            // stays visible so it can remain selected.
            view = new(options)
            {
                Filter = item => item is SerialManager.SerialPortItem port
                    && (hideBluetooth.IsChecked != true || !port.IsBluetooth
                        || SamePort(port.PortName, openPort)),
            };
            selector.ItemsSource = view;
            selector.SelectionChanged += SelectionChanged;
            hideBluetooth.Checked += FilterChanged;
            hideBluetooth.Unchecked += FilterChanged;
        }

        public bool HasVisiblePorts => !view.IsEmpty;
        public bool CanConnectOrDisconnect => openPort != null || HasVisiblePorts;
        public string EmptyMessage => discovered.Length == 0
            ? "No serial ports found. Connect an adapter and refresh."
            : "No ports shown. Clear Hide Bluetooth to include Bluetooth ports.";

        public void Update(IEnumerable<SerialManager.SerialPortItem> ports,
            long discoveryRevision, string? connectedPort)
        {
            // Rebuilding only on a new scan or a changed connection keeps the user's selection
            // stable on other calls.
            bool reconcile = revision != discoveryRevision
                || !SamePort(openPort, connectedPort);
            if (revision != discoveryRevision)
            {
                // Duplicate port names, compared case-insensitively, collapse to their first
                // entry.
                discovered = [.. ports.GroupBy(port => port.PortName, StringComparer.OrdinalIgnoreCase)
                    .Select(group => group.First())];
                revision = discoveryRevision;
            }
            openPort = connectedPort;
            // The Bluetooth filter is locked while connected, so the visible set cannot hide the
            // open port's neighbours mid-session.
            hideBluetooth.IsEnabled = connectedPort == null;
            if (reconcile) Reconcile();
            selector.IsEnabled = connectedPort == null && HasVisiblePorts;
        }

        private void Reconcile()
        {
            string? desired = openPort ?? preferredPort;
            var existing = selector.SelectedItem as SerialManager.SerialPortItem;
            updating = true;
            try
            {
                options.Clear();
                options.AddRange(discovered);
                // When the connected port is missing from the latest scan, it is kept as an entry,
                // reusing the selected item for that port or else adding one labelled "Connected
                // port".
                if (openPort != null && !options.Any(port => SamePort(port.PortName, openPort)))
                    options.Add(existing is not null && SamePort(existing.PortName, openPort)
                        ? existing
                        : new(openPort, openPort + " - Connected port"));
                view.Refresh();
                // Picks the desired port if it is visible, else the first visible port, else null.
                // If COM5 is preferred but hidden as Bluetooth, the first visible port is chosen.
                selector.SelectedItem = view.Cast<SerialManager.SerialPortItem>()
                    .FirstOrDefault(port => SamePort(port.PortName, desired))
                    ?? view.Cast<SerialManager.SerialPortItem>().FirstOrDefault();
                // Records what was actually selected, so a preferred port hidden by the filter is
                // forgotten.
                if (selector.SelectedItem is SerialManager.SerialPortItem selected)
                    preferredPort = selected.PortName;
            }
            finally { updating = false; }
        }

        private void SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (!updating && selector.SelectedItem is SerialManager.SerialPortItem selected)
                preferredPort = selected.PortName;
        }

        private void FilterChanged(object sender, System.Windows.RoutedEventArgs e)
        {
            Reconcile();
            selector.IsEnabled = openPort == null && HasVisiblePorts;
        }

        /// <summary>
        /// Ignores case so "com3" and "COM3" compare equal; two nulls are equal too.
        /// </summary>
        private static bool SamePort(string? a, string? b) =>
            string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// Removes the handlers attached in the constructor so the controls no longer call into
        /// this picker.
        /// </summary>
        public void Dispose()
        {
            selector.SelectionChanged -= SelectionChanged;
            hideBluetooth.Checked -= FilterChanged;
            hideBluetooth.Unchecked -= FilterChanged;
        }
    }
}
