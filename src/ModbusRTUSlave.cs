/*
 * Simulates a Modbus RTU slave. A background thread polls the current port and assembles request
 * frames. For each frame with a valid CRC it builds a snapshot of coils, discrete inputs and
 * registers on the UI thread and runs SlaveRequest.Execute. It then writes the changed coils and
 * holding registers back and sends the reply from the worker thread. Each assignment to serialPort
 * bumps a generation counter, so bytes and frames captured under an older port are discarded.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using Serial_Wizard.DataClasses;
using Serial_Wizard.UserControls;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.IO.Ports;
using System.Threading;

namespace Serial_Wizard
{
	/// <summary>
	/// Slave or server object.
	/// </summary>
	internal class ModbusRTUSlave : IDisposable, INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Every assignment increments generation, even of the same port or null, so the worker
		/// clears its partial frame and UI work queued under the old number does nothing.
		/// </summary>
		public SerialPort serialPort { get => Volatile.Read(ref port); set { Interlocked.Exchange(ref port, value); Interlocked.Increment(ref generation); } }
		public int SlaveAddress
		{
			get => slaveAddress;
			set
			{ slaveAddress = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("SlaveAddress")); }
		}

		public ObservableCollection<BitDataView> coils = new ObservableCollection<BitDataView>();
		public ObservableCollection<BitDataView> discreteInputs = new ObservableCollection<BitDataView>();
		public ObservableCollection<HoldingRegisterItemView> inputRegisters = new ObservableCollection<HoldingRegisterItemView>();
		public ObservableCollection<HoldingRegisterItemView> holdingRegisters = new ObservableCollection<HoldingRegisterItemView>();
		public List<FloatDataView> floatInputList = new List<FloatDataView>();
		public List<FloatDataView> floatHoldingList = new List<FloatDataView>();
		public SortableObservableCollection<FloatDataView> floatInputRegisters;
		public SortableObservableCollection<FloatDataView> floatHoldingRegisters;
		public EndiannnessDataHolder endiannnessDataHolderInputRegisters = new EndiannnessDataHolder();
		public EndiannnessDataHolder endiannnessDataHolderHoldingRegisters = new EndiannnessDataHolder();
		private int slaveAddress;

		public Guid SlaveGuid = Guid.NewGuid();
		/// <summary>
		/// Static, so setting it ends the loop of every slave worker at its next pass.
		/// </summary>
		public static volatile bool CancelSerialThreadRequest = false;

		volatile bool disposed;
		SerialPort port;
		long generation;
		public ModbusRTUSlave()
		{
			floatInputRegisters = new SortableObservableCollection<FloatDataView>(floatInputList);
			floatHoldingRegisters = new SortableObservableCollection<FloatDataView>(floatHoldingList);
			new Thread(Run) { IsBackground = true, Name = "Modbus slave serial owner" }.Start();
		}

		public void UpdateInputRegistersFloatValues()
		{
			RegisterProjection.Decode(floatInputRegisters);
		}

		/// <summary>
		/// The field is nulled before disposing, which bumps the generation. A worker still reading
		/// the old port then fails the catch's currency check and reports no failure.
		/// </summary>
		public void Disconnect()
		{
			var old = serialPort;
			serialPort = null;
			old?.Dispose();
		}

		/// <summary>
		/// disposed is set first so the loop ends and pending UI callbacks skip their work.
		/// </summary>
		public void Dispose()
		{
			disposed = true;
			Disconnect();
		}

		// This worker polls the port and hands each complete Modbus frame to
		// ProcessSlaveFrame, where CRC, state mutation and response generation happen.
		void Run()
		{
			var receiver = new RtuReceiver(requests: true);
			// Starts at -1 while generation starts at 0, so the first pass always clears the
			// receiver.
			long observedGeneration = -1;
			while (!disposed && !CancelSerialThreadRequest)
			{
				var activePort = serialPort;
				var current = Volatile.Read(ref generation);
				if (current != observedGeneration)
				{
					observedGeneration = current;
					receiver.Clear();
				}
				try
				{
					// continue skips the poll sleep at the bottom, so an idle slave waits 25 ms
					// per pass.
					if (activePort == null || !activePort.IsOpen) { Thread.Sleep(25); continue; }
					// The idle gap is 3.5 character times with a 40 ms floor. For example, 9600
					// baud 8N1 gives 10 bits, so 3500·10/9600 ≈ 3.65, which rounds up to 40.
					foreach (var frame in receiver.Observe(SerialIo.ReadAvailable(activePort), Environment.TickCount64, SerialIo.HostIdleMilliseconds(activePort)))
						ProcessSlaveFrame(frame, current, activePort);
				}
				catch (Exception ex) when (ex is IOException or InvalidOperationException or TimeoutException or UnauthorizedAccessException)
				{
					receiver.Clear();
					// Reports only when the failing port is still current; Disconnect then bumps
					// the generation.
					if (!disposed && current == Volatile.Read(ref generation) && activePort == serialPort)
					{
						Disconnect();
						SerialIo.Log(true, "Serial communication failed. Reconnect the selected port to resume simulation.", true);
					}
				}
				Thread.Sleep(SerialIo.PollMilliseconds);
			}
		}
		void ProcessSlaveFrame(byte[] frame, long current, SerialPort activePort)
		{
			if (!RtuProtocol.ValidCrc(frame))
			{
				SerialIo.Log(true, "Received invalid frame (CRC mismatch); discarded => " + frame.ToHexString(), true);
				return;
			}
			// Stays Ignore when the UI callback returns early or never runs.
			SlaveTransaction transaction = SlaveTransaction.Ignore;
			// WPF's ObservableCollection is UI-thread-affine: snapshot here rather than
			// enumerating coils/registers from the serial worker, then complete all data
			// mutation on the UI thread before returning the immutable response bytes.
			SerialIo.OnUi(() =>
			{
				if (disposed || current != Volatile.Read(ref generation) || activePort != serialPort)
					return;
				SerialIo.Log(true, "RECEIVED => " + frame.ToHexString());
				// The checked casts throw for addresses outside 0–65535, and ToDictionary throws
				// on duplicate addresses within one collection.
				var snapshot = new SlaveSnapshot(
					coils.ToDictionary(c => checked((ushort)c.data.DataAddress), c => c.data.CoilValue != 0),
					discreteInputs.ToDictionary(c => checked((ushort)c.data.DataAddress), c => c.data.CoilValue != 0),
					RegisterProjection.Snapshot(holdingRegisters, floatHoldingRegisters),
					RegisterProjection.Snapshot(inputRegisters, floatInputRegisters));
				transaction = SlaveRequest.Execute((byte)SlaveAddress, frame, snapshot);
				// Only coils named in the transaction change; discrete inputs and input registers
				// are never written here.
				foreach (var coil in coils)
					if (transaction.Coils.TryGetValue(checked((ushort)coil.data.DataAddress), out var value))
						coil.data.CoilValue = value ? 1 : 0;
				if (transaction.Holding.Count > 0)
					RegisterProjection.Apply(holdingRegisters, floatHoldingRegisters, transaction.Holding);
			});
			// Dispatcher.Invoke is synchronous, so transaction is final here.
			var reply = transaction.Reply;
			// Rechecked because the port may have been replaced during the UI work.
			if (reply != null && !disposed && current == Volatile.Read(ref generation))
			{
				activePort.Write(reply, 0, reply.Length);
				// Bit 0x80 of the function code marks an exception reply, whose byte 2 is the
				// exception code.
				var exception = (reply[1] & 0x80) != 0;
				SerialIo.Log(true, exception ? "Sent exception response (" + SerialIo.ExceptionName(reply[2]) + ") => " + reply.ToHexString() : "SENT => " + reply.ToHexString(), exception);
			}
		}
	}
}
