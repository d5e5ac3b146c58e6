using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using Serial_Wizard.Managers;

namespace Serial_Wizard
{
	internal partial class ModbusRTUMaster : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		public static ModbusRTUMaster GetInstance()
		{
			return modbusRTUMasterInstance ??= new ModbusRTUMaster();
		}

		public bool EnableAutoScroll
		{
			get { return enableAutoScroll; }
			set
			{ enableAutoScroll = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("EnableAutoScroll")); }
		}
		public Queue<byte[]> messageQueue = new Queue<byte[]>();
		/// <summary>Mutex guarding messageQueue.</summary>
		public static readonly Mutex mut = new();
		bool enableAutoScroll = true;
		public static ModbusRTUMaster modbusRTUMasterInstance;
		public static volatile bool CancelSerialThreadRequest = false;
		ModbusRTUMaster()
		{
			SerialManager.GetInstance().MasterPortChanged += ClearQueue;
			new Thread(Run) { IsBackground = true, Name = "Modbus master serial owner" }.Start();
		}
		// Selecting another port empties the queue so requests meant for
		// the previous bus are not sent on the new one.
		internal void ClearQueue()
		{
			mut.WaitOne();
			try { messageQueue.Clear(); }
			finally { mut.ReleaseMutex(); }
		}
		byte[] TakeNext()
		{
			// Does not wait for the mutex; if it is busy, the caller just sees no request this
			// time.
			if (!mut.WaitOne(0)) return null;
			// Returns a copy, so later changes to the queued array do not affect the frame being
			// sent.
			try { return messageQueue.Count == 0 ? null : messageQueue.Dequeue().ToArray(); }
			finally { mut.ReleaseMutex(); }
		}
		// Reflect a confirmed read reply (functions 1-4) in the open watch window
		// of the addressed slave. Other functions leave it untouched.
		static void UpdateWatch(byte[] request, byte[] reply)
		{
			var watch = SpawnedWatchWindowsTracker.Instance.AllSlaves.FirstOrDefault(w => w.SlaveID == request[0] && w.Spawned);
			// Only functions 1 to 4 with an open watch window for this slave id are updated.
			if (watch == null || request[1] is < 1 or > 4) return;
			int start = RtuProtocol.Word(request, 2), quantity = RtuProtocol.Word(request, 4);
			if (request[1] is 1 or 2)
				foreach (var coil in request[1] == 1 ? watch.Coils : watch.DiscreteInputs)
				{
					// Position of this item within the requested range; items outside it keep
					// their values.
					var i = coil.data.DataAddress - start;
					// Bit i sits in data byte i/8 at bit i%8, after the 3-byte header, e.g. i=10
					// is bit 2 of reply[4].
					if (i >= 0 && i < quantity) coil.data.CoilValue = (reply[3 + (i / 8)] >> (i % 8)) & 1;
				}
			else
				RegisterProjection.Apply(request[1] is 3 ? watch.HoldingRegisters : watch.InputRegisters, request[1] is 3 ? watch.floatsHoldingRegisters : watch.floatsInputRegisters, Enumerable.Range(0, quantity).ToDictionary(i => (ushort)(start + i), i => RtuProtocol.Word(reply, 3 + i * 2)));
		}
		// This worker owns the master port: it sends one queued request at a time and hands
		// every complete reply to ProcessMasterFrame, or drops the request after its timeout.
		void Run()
		{
			var receiver = new RtuReceiver(requests: false);
			var manager = SerialManager.GetInstance();
			var context = new MasterReceiveContext { manager = manager, deadline = new Stopwatch(), state = MasterStateManager.GetInstance() };
			while (!CancelSerialThreadRequest)
			{
				var activePort = manager.MasterSerialPort;
				var current = manager.MasterPortGeneration;
				if (current != context.generation)
				{
					// A reply on a new port can never answer a request sent on the old one.
					receiver.Clear();
					context.Drop();
					context.generation = current;
				}
				try
				{
					if (activePort == null || !activePort.IsOpen) { Thread.Sleep(25); continue; }
					foreach (var frame in receiver.Observe(SerialIo.ReadAvailable(activePort), Environment.TickCount64, SerialIo.HostIdleMilliseconds(activePort)))
						ProcessMasterFrame(activePort, context, frame);
					// Checked after receiving, so a reply that completes in this pass wins.
					if (context.pending != null && context.deadline.ElapsedMilliseconds >= activePort.ReadTimeout)
					{
						SerialIo.Log(false, "No reply within " + activePort.ReadTimeout + " ms; request discarded => " + context.pending.ToHexString(), true);
						context.Drop();
						receiver.Clear();
					}
					if (context.pending == null && TakeNext() is { } request)
					{
						// Bytes left from an earlier reply must not join the reply to this request.
						receiver.Clear();
						activePort.Write(request, 0, request.Length);
						SerialIo.Log(false, "Sent => " + request.ToHexString());
						context.pending = request;
						context.state.State = MasterStateManager.State_t.WAITING_FOR_RESPONSE;
						context.deadline.Restart();
					}
				}
				catch (Exception ex) when (ex is IOException or InvalidOperationException or TimeoutException or UnauthorizedAccessException)
				{
					receiver.Clear();
					context.Drop();
					// Only a port that is still current is released; one swapped in meanwhile is left
					// alone. The view's timer then shows Disconnected and stops auto send.
					if (current == manager.MasterPortGeneration && activePort == manager.MasterSerialPort)
					{
						manager.MasterSerialPort = null;
						activePort.Dispose();
						SerialIo.Log(false, "Serial communication failed. Reconnect the selected port to resume sending.", true);
					}
				}
				Thread.Sleep(SerialIo.PollMilliseconds);
			}
		}
		/// <summary>State of the outstanding request shared by the receive loop and frame handling.</summary>
		sealed class MasterReceiveContext
		{
			public byte[] pending;
			public long generation;
			public SerialManager manager;
			public Stopwatch deadline;
			public MasterStateManager state;
			/// <summary>Forgets the outstanding request, so the next one may be sent.</summary>
			public void Drop()
			{
				pending = null;
				deadline.Reset();
				state.State = MasterStateManager.State_t.IDLE;
			}
		}
		/// <summary>
		/// Complete CRC validation and request matching. The port and generation captured
		/// before the receive wait stop a late event from updating a replacement connection.
		/// </summary>
		void ProcessMasterFrame(SerialPort port, MasterReceiveContext context, byte[] frame)
		{
			if (context.pending == null || !RtuProtocol.Matches(context.pending, frame)) { SerialIo.Log(false, "Received invalid or unmatched reply; discarded => " + frame.ToHexString(), true); return; }
			var request = context.pending;
			SerialIo.OnUi(() =>
			{
				// Drops the UI update when the port was replaced or reopened after the request was
				// captured.
				if (context.generation != context.manager.MasterPortGeneration || port != context.manager.MasterSerialPort) return;
				if ((frame[1] & 0x80) != 0)
					SerialIo.Log(false, "The slave replied with an exception code: " + SerialIo.ExceptionName(frame[2]) + " => " + frame.ToHexString(), true);
				else
				{
					SerialIo.Log(false, "Received => " + frame.ToHexString());
					UpdateWatch(request, frame);
				}
			});
			// These resets run on the serial thread without waiting for the UI callback above.
			context.Drop();
		}
	}
}
