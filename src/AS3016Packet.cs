/*
 * Builds and checks Modbus frames for the autosampler. mergeRead, mergeWrite and
 * mergeWriteMultiple each assemble the id, a function code, big-endian fields and the CRC from
 * ToModbus. DataCheck verifies a reply's exception bit and CRC. Values then cuts out the data
 * bytes, and Value or UValue turns them into a number. The class keeps no state between calls.
 */
using System;
using System.Collections.Generic;

namespace PelteTor.Modules
{
    public class AS3016Packet
    {
        /// <summary>
        /// 把数据段从数据包中分离出来（addr  cmd bl value check1 check2）（直接拿出数据段）
        /// </summary>
        /// <param name="_bt"></param>
        /// <returns></returns>
        public byte[] Values(byte[] _bt)
        {
            // Byte 2 of a read reply is the count of data bytes after the id and function code.
            // For example, 01 03 04 a b c d crc crc yields the four bytes a b c d. A count larger
            // than the bytes actually present makes Array.Copy throw.
            int length = _bt[2];
            byte[] data = new byte[length];
            Array.Copy(_bt, 3, data, 0, length);
            return data;
        }

        /// <summary>
        /// 根据数据长度计算数值型的返回值
        /// </summary>
        /// <param name="_bt"></param>
        /// <returns></returns>
        public object Value(byte[] _bt)
        {
            //字符集：byte[2]  byte[4]
            object value = 0;
            try
            {
                // Only two-byte and four-byte inputs are decoded, giving a boxed short or int. Any
                // other length, and any exception, leaves the boxed int 0.
                if (_bt.Length == 2)
                {
                    // The reversal turns big-endian wire order into the little-endian order
                    // BitConverter reads on common hosts. It works on the passed array itself, so
                    // the caller's buffer stays reversed afterwards.
                    Array.Reverse(_bt);
                    value = BitConverter.ToInt16(_bt, 0);
                }
                else if (_bt.Length == 4)
                {
                    Array.Reverse(_bt);
                    value = BitConverter.ToInt32(_bt, 0);
                }
            }
            catch { }
            return value;
        }

        /// <summary>
        /// Uses the same length rules and in-place reversal as Value, but reads the bytes as
        /// unsigned, so FF FF gives 65535 rather than -1.
        /// </summary>
        public object UValue(byte[] _bt)
        {
            object value = 0;
            try
            {
                if (_bt.Length == 2)
                {
                    Array.Reverse(_bt);
                    value = BitConverter.ToUInt16(_bt, 0);
                }
                else if (_bt.Length == 4)
                {
                    Array.Reverse(_bt);
                    value = BitConverter.ToUInt32(_bt, 0);
                }
            }
            catch { }
            return value;
        }
        /// <summary>
        /// 生成读数据包
        /// </summary>
        /// <returns></returns>
        public byte[] mergeRead(int id, short beginAddress, short length)
        {
            // Function code 3 reads holding registers, and the address and count are sent high
            // byte first. For id 1, address 151 and count 2, the frame is 01 03 00 97 00 02
            // followed by the two CRC bytes. Convert.ToByte throws for an id outside 0 to 255.
            List<byte> data = new List<byte>();
            data.Add(Convert.ToByte(id));
            data.Add(Convert.ToByte(3));
            byte[] _beginAddress = BitConverter.GetBytes(beginAddress);
            Array.Reverse(_beginAddress);
            data.AddRange(_beginAddress);
            byte[] _length = BitConverter.GetBytes(length);
            Array.Reverse(_length);
            data.AddRange(_length);
            byte[] _crc = ToModbus(data.ToArray());
            data.AddRange(_crc);
            return data.ToArray();
        }
        /// <summary>
        /// 生成写数据包一个
        /// </summary>
        /// <param name="id"></param>
        /// <param name="beginAddress"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        public byte[] mergeWrite(int id, short beginAddress, byte[] data)
        {
            // Function code 6 writes one register. The data is appended unchanged, so the caller
            // must supply the value already in big-endian order.
            List<byte> bytes = new List<byte>();
            bytes.Add(Convert.ToByte(id));
            bytes.Add(Convert.ToByte(6));
            byte[] _beginAddress = BitConverter.GetBytes(beginAddress);
            Array.Reverse(_beginAddress);
            bytes.AddRange(_beginAddress);
            bytes.AddRange(data);
            byte[] _crc = ToModbus(bytes.ToArray());
            bytes.AddRange(_crc);
            return bytes.ToArray();
        }
        /// <summary>
        /// 预设多个寄存器
        /// </summary>
        /// <param name="id"></param>
        /// <param name="beginAddress"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        public byte[] mergeWriteMultiple(int id, short beginAddress,int writeLength,int dataLength, byte[] data)
        {
            // Function code 0x10 writes several registers. The frame holds the address, a two-byte
            // register count, a one-byte byte count and then the data. Nothing here checks that
            // dataLength matches data.Length, and a dataLength above 255 makes Convert.ToByte
            // throw.
            List<byte> bytes = new List<byte>();
            bytes.Add(Convert.ToByte(id));
            bytes.Add(Convert.ToByte(0x10));
            //写寄存器起始地址
            byte[] _beginAddress = BitConverter.GetBytes(beginAddress);
            Array.Reverse(_beginAddress);
            bytes.AddRange(_beginAddress);
            //写寄存器个数
            byte[] _writeLength = BitConverter.GetBytes((short)writeLength);
            Array.Reverse(_writeLength);
            bytes.AddRange(_writeLength);
            //写数据长度
            bytes.Add(Convert.ToByte(dataLength));

            bytes.AddRange(data);
            byte[] _crc = ToModbus(bytes.ToArray());
            bytes.AddRange(_crc);
            return bytes.ToArray();
        }

        /// <summary>
        /// 校验数据包是否正确
        /// </summary>
        /// <param name="bt"></param>
        /// <returns></returns>
        public bool DataCheck(byte[] bt)
        {
            // Returns false for frames of two bytes or fewer, for replies whose function byte has
            // the 0x80 exception bit set, and for CRC mismatches. The CRC is recomputed over all
            // but the last two bytes and compared in the byte order ToModbus produces, so frames
            // built by this class pass. A null argument throws.
            if (bt.Length > 2)
            {
                if ((bt[1] & 0x80)==0)
                {
                    byte[] data = new byte[bt.Length - 2];
                    Array.Copy(bt, data, bt.Length - 2);
                    byte[] _crc = ToModbus(data);
                    if (_crc[0] == bt[bt.Length - 2] && _crc[1] == bt[bt.Length - 1])
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// ISO3016的Modbus数据的crc校验算法 
        /// </summary>
        public byte[] ToModbus(byte[] byteData)
        {
            byte[] redata = new byte[2];
            // CRC-16 with initial value 0xFFFF and the reflected polynomial 0xA001, shifting each
            // byte in bit by bit from the low end. An empty input leaves FF FF.
            UInt16 crc = 0xffff;
            for (int i = 0; i < byteData.Length; i++)
            {
                crc ^= Convert.ToUInt16(byteData[i]);
                for (int j = 0; j < 8; j++)
                {
                    if ((crc & 0x01) == 0x01)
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
            // The high CRC byte is placed first, and DataCheck expects received frames in this
            // same order.
            redata[0] = (byte)((crc & 0xff00) >> 8);
            redata[1] = (byte)(crc & 0x00ff);
            return redata;
        }
    }
}
