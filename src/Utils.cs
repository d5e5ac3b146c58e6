/*
 * Computes the Modbus RTU CRC-16. It starts at 0xFFFF and shifts right once per bit, applying the
 * reflected polynomial 0xA001 whenever the bit shifted out was 1.
 */
using System;

namespace Serial_Wizard
{
    public class Utils
    {
        public static UInt16 CalculateModbusRTUCRC(byte[] data)
        {
            UInt16 crc = 0xFFFF;
            for (int pos = 0; pos < data.Length; pos++)
            {
                crc ^= (UInt16)data[pos];
                for (int i = 0; i < 8; i++)
                {
                    if ((crc & 1) == 1)
                    {
                        crc >>= 1;
                        crc ^= 0xA001;
                    }
                    else
                    {
                        crc >>= 1;
                    }
                }
            }
            return crc;
        }
    }
}
