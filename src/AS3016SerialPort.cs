/*
 * Owns one serial port for the autosampler described by an AS3016SysCfg. serialPortInit copies the
 * port settings. serialPortRun then loops forever on the calling thread, polling two registers at
 * address 151 and turning the outcome into IsConnect and into module-151 entries in the shared
 * ErrorHandler. Result performs one request and collects its reply under portLock, so callers that
 * go through Result cannot interleave on the wire.
 */
using PelteTor.DataDef;
using System.IO.Ports;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using PelteTor.Logger;
using System.Text.Json.Serialization;

namespace PelteTor.Modules
{
    public class AS3016SerialPort
    {
        public AS3016SysCfg aS3016SysCfg { get; set; }
        /// <summary>
        /// Set true when a poll reply passes DataCheck. Set false only when a later poll fails
        /// after an earlier success. An exception in the loop leaves it unchanged.
        /// </summary>
        public bool IsConnect = false;
		private SerialPort serialPort { get; set; }
        private AS3016Packet aS3016Packet { get; set; } = new AS3016Packet();
        /// <summary>
        /// Held for the whole write-and-read exchange in Result.
        /// </summary>
        private object portLock { get; set; } = new object();
        /// <summary>
        /// SerialPort是否正在运行
        /// </summary>
        public bool IsOpen { get { return serialPort.IsOpen; } }
        /// <summary>
        /// 串口第一次运行需要启动
        /// </summary>
        private bool hasConnected = false;
        public AS3016SerialPort()
        {
            serialPort = new SerialPort();
            aS3016SysCfg = new AS3016SysCfg();
        }


        /// <summary>
        /// Keeps the passed configuration object itself, so serialPortRun sees later changes to its
        /// Enable flag.
        /// </summary>
        public AS3016SerialPort(AS3016SysCfg _aS3016SysCfg)
        {
            serialPort = new SerialPort();
            aS3016SysCfg = _aS3016SysCfg;
        }

        #region 不会执行
        private void SerialPort_DataReceived(object sender, SerialDataReceivedEventArgs e)
		{
			try
			{
				byte[] result = ReadAll();
                Log.Error("接收" + BitConverter.ToString(result).Replace('-', ' '));
			}
			catch (Exception)
			{
			}
		}
		#endregion 不会执行

		/// <summary>
		/// 串口配置初始化
		/// </summary>
		/// <returns></returns>
		public bool serialPortInit()
        {
            // Only copies settings; the port is opened later by serialPortRun. SerialPort refuses
            // a new PortName while the port is open, so this call belongs before the first Open.
            // Always returns true.
            serialPort.PortName = aS3016SysCfg.portName;
            serialPort.BaudRate = aS3016SysCfg.baudRate;
            serialPort.Parity = aS3016SysCfg.parity;
            serialPort.DataBits = aS3016SysCfg.dataBits;
            serialPort.StopBits = aS3016SysCfg.stopBits;
            return true;
        }
        /// <summary>
        /// app级阻止是否开启线程
        /// </summary>
        private bool serialPortRunState { get; set; }
        /// <summary>
        /// 串口连接程序
        /// </summary>
        public void serialPortRun()
        {
            // Once a loop has started, this flag makes a later call return at once. The loop never
            // exits and blocks its thread.
            if (serialPortRunState)
            {
                return;
            }
            serialPortRunState = true;
            while (true)
            {
                // While the device is disabled, errors 104 and 103 of module 151 are cleared and
                // the check repeats every 10 seconds without touching the port.
                if (!aS3016SysCfg.Enable)
                {
                    ErrorPrompt(false, 104);
                    ErrorPrompt(false);
                    Thread.Sleep(10000);
                    continue;
                }
                // The wait before the next poll depends on the outcome. It is 1 s while no valid
                // reply has ever been seen. It is 60 s after a good reply or after losing a
                // connection that once worked. It is 10 minutes after an exception such as a
                // failed Open.
                int sendInterval = 1000;
                try
                {
                    if (!serialPort.IsOpen)
                    {
                        serialPort.Open();
                    }

                    // Polls two registers from 151 using the configured slave ID. Only whether the
                    // reply passes DataCheck matters; its values are not read.
                    byte[] data = aS3016Packet.mergeRead(aS3016SysCfg.ID, 151, 2);
                    byte[] bt = Result(data);

                    if (aS3016Packet.DataCheck(bt))
                    {
                        hasConnected = true;
                        ErrorPrompt(false, 104);
                        IsConnect = true;
                        ErrorPrompt(false);
                        sendInterval = 60000;//发送频率不太能频繁，所以需要间隔1min
                    }
                    else
                    {
                        // hasConnected separates a link that once worked from one never
                        // established. A lost link raises error 103 and clears IsConnect. A
                        // never-established link raises error 104 and leaves IsConnect alone.
                        if (hasConnected)
                        {
                            IsConnect = false;
                            sendInterval = 60000;
                            ErrorPrompt(true);
                        }
                        else
                        {
                            ErrorPrompt(true, 104);
                        }
                    }
                }
                catch (Exception ex)
                {
                    sendInterval = 600000;
                    Log.Error(ex);
                }
                Thread.Sleep(sendInterval);
            }

        }

        /// <summary>
        /// 错误提示
        /// </summary>
        /// <param name="showerror"></param>
        private void ErrorPrompt(bool showerror)
        {
            // Looks in Status before calling UpdateError, so error 103 of module 151 is added only
            // when absent and removed only when present. This keeps the repeated polls from
            // issuing the same update again and again.
            if (!showerror)
            {
                //错误提示
                if (PelteTor.DataDef.ErrorHandler.GetInstance().Status.Any(x => x.Cfg.ModuleId == 151 && x.Cfg.ErrorId == 103))
                {
                    PelteTor.DataDef.ErrorHandler.GetInstance().UpdateError(151,103, false);
                }
            }
            else
            {
                //错误提示
				if (!PelteTor.DataDef.ErrorHandler.GetInstance().Status.Any(x => x.Cfg.ModuleId == 151 && x.Cfg.ErrorId == 103))
				{
                    PelteTor.DataDef.ErrorHandler.GetInstance().UpdateError(151, 103, true);
				}
			}
        }
        /// <summary>
        /// Applies the same add-if-absent and remove-if-present rule to any error id of module 151;
        /// serialPortRun uses it with 104.
        /// </summary>
        private void ErrorPrompt(bool showerror,uint id)
        {
            if (!showerror)
            {
                //错误提示
                if (PelteTor.DataDef.ErrorHandler.GetInstance().Status.Any(x => x.Cfg.ModuleId == 151 && x.Cfg.ErrorId == id))
                {
                    PelteTor.DataDef.ErrorHandler.GetInstance().UpdateError(151, id, false);
                }
            }
            else
            {
                //错误提示
                if (!PelteTor.DataDef.ErrorHandler.GetInstance().Status.Any(x => x.Cfg.ModuleId == 151 && x.Cfg.ErrorId == id))
                {
                    PelteTor.DataDef.ErrorHandler.GetInstance().UpdateError(151, id, true);
                }
            }
        }
        private bool Send(byte[] bt)
        {
            serialPort.Write(bt, 0, bt.Length);

            return true;
        }

        private byte[] Read()
        {
            List<byte> bytes = new List<byte>();
            int recv = 0;
            while (recv != -1)
            {
                recv = serialPort.ReadByte();
                if (recv != -1)
                {
                    bytes.Add((byte)recv);
                }
            }
            return bytes.ToArray();
        }

        private byte[] ReadAll()
        {
            List<byte> bytes = new List<byte>();
            while (serialPort.BytesToRead > 0)
            {
                byte[] buff = new byte[serialPort.BytesToRead];
                serialPort.Read(buff, 0, buff.Length);
                bytes.AddRange(buff);
            }
            return bytes.ToArray();
        }

        /// <summary>
        /// 返回命令回应的结果
        /// </summary>
        /// <param name="_bt"></param>
        /// <returns></returns>
        public byte[] Result(byte[] _bt)
        {
            List<byte> bytes = new List<byte>();
            int i = 0;
            lock (portLock)
            {
                // Discards bytes left from an earlier exchange so they are not taken as part of
                // this reply.
                if (serialPort.BytesToRead > 0)
                {
                    int stale = serialPort.BytesToRead;
                    serialPort.Read(new byte[stale],0, stale);
                }
                serialPort.Write(_bt, 0, _bt.Length);
                // Waits for the first reply byte with sleeps of 10, 20 and so on up to 90 ms, at
                // most 450 ms in total. It stops as soon as anything is buffered.
                while (i < 9)
                {
                    i++;
                    if (serialPort.BytesToRead > 0)
                    {
                        break;
                    }
                    Thread.Sleep(10 * i);
                }
                // Keeps reading until 30 ms pass with no new byte and treats that gap as the end
                // of the frame. With no reply at all, one empty read happens and an empty array is
                // returned, which DataCheck rejects.
                do
                {
                    int leng = serialPort.BytesToRead;
                    byte[] data = new byte[leng];
                    serialPort.Read(data, 0, leng);
                    bytes.AddRange(data);
                    Thread.Sleep(30);
                } while (serialPort.BytesToRead > 0);
            }
            return bytes.ToArray();
        }

        /// <summary>
        /// 发送预备数据进行数据筛选
        /// </summary>
        /// <param name="_bt"></param>
        /// <returns></returns>
        public bool verificationData(byte[] _bt)
        {

            return false;
        }
    }
}
