/*
 * Holds shared master request state in one lazily created instance: slave address, coil and
 * register ranges, last command bytes, and a state that ModbusRTUMaster's worker sets to
 * WAITING_FOR_RESPONSE on send and back to IDLE on drop.
 */
using System.Collections.Generic;
using Serial_Wizard.Managers;
namespace Serial_Wizard
{
	public class MasterStateManager
	{
		public static MasterStateManager masterStateManagerInstance;

		public byte currentSlaveAddress;

		public ushort coilStartAddress;

		public ushort coilCount;

		public ushort firstRegisterAddress;

		public ushort registerCount;

		public State_t State;

		public List<byte> lastCommandBytes = new List<byte>();

		/// <summary>
		/// Creates the instance on the first call; later calls return that same object.
		/// </summary>
		public static MasterStateManager GetInstance()
		{
			if (masterStateManagerInstance == null)
			{
				masterStateManagerInstance = new MasterStateManager();
			}
			return masterStateManagerInstance;
		}

		private MasterStateManager()
		{
		}

		public void StartTimer()
		{
		}

		public enum State_t
		{
			IDLE,
			WAITING_FOR_RESPONSE,
			RESPONSE_RECEIVED
		}
	}
}
