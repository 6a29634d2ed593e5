/*
 * Drives an autosampler and its companion bottle disc by reading and writing single registers.
 * AS3016Packet frames each request with an ID, AS3016SerialPort.Result exchanges it, and DataCheck
 * validates the reply, with retry loops wrapping both directions. The init overloads load system
 * and user configuration and build the register list, method items and view bindings. run then
 * attaches a serial port shared by port name and starts a background register refresh, so init
 * must precede run and run must precede register access, because they set aS3016Configs and
 * aS3016SerialPort. SetMtdValue turns method-editor entries into register writes; when the tray
 * specification register reads 1 it first moves bottle MV onto the sampler through the disc and,
 * after Run, queues SpecimenDiscReturn to carry it back. StopWait, MV, IsSpecimenDiscReturn and
 * solventDetectionCount are the state these paths share across threads.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using static System.Convert;

using PelteTor.DataDef;
using PelteTor.Common;
using PelteTor.Logger;

namespace PelteTor.Modules
{
    public class AS3016Control
    {
        /// <summary>
        /// Ports shared with other controllers. run reuses the entry whose portName matches this
        /// sampler's configuration and appends a newly opened port when none does, so controllers
        /// built on the same list share one port per name.
        /// </summary>
        List<AS3016SerialPort> aS3016SerialPorts;
        /// <summary>
        /// Counts commands accepted through the parameterless path of SetMtdValue. While it is
        /// above zero, each ByteSignalUpdate also runs ResetAS3016Solvent, which sets it back to 0
        /// once no solvent-low or waste-high reading remains.
        /// </summary>
        private int solventDetectionCount;
        public AS3016Packet aS3016Packet { get; set; } = new AS3016Packet();
        /// <summary>
        /// Passed as the ID argument of the ID-taking SetValue, ReadOnSignal and Read overloads.
        /// Disc registers such as 30, 31, 70, 80 and 81 are therefore framed with this ID while
        /// travelling over the same aS3016SerialPort as the sampler's own registers.
        /// </summary>
        public int AS3016SpecimenDiscSerialPortID { get; set; } = 3;
        /// <summary>
        /// Method number used to build every AS3016Method here; it is also written to register 121
        /// before each Run.
        /// </summary>
        private int _MethodID = 1;
        //当前移动的瓶位(D120)
        private int MV = -1;
        /// <summary>
        /// Filled only by the dynamic SetMtdValue overload, which adds one entry per description
        /// and address name pair.
        /// </summary>
        private MtdValues mtdValues = new MtdValues();
        
        //定义任务工厂
        private static readonly TaskFactory mvTaskFactory = new(new MVTaskScheduler());

        /// <summary>
        /// 实现task:限制顺序进行,确保先转化成功了样品盘在执行进样器动作.
        /// 实现方法:用私有属性来实现.
        /// </summary>
        private static object bottleLock = new object();

        /// <summary>
        /// 需要显示进方法编辑界面的属性.
        /// </summary>
        public static string[] strMethods = [
                  "溶剂A进样前清洗次数",
                  "溶剂A进样后清洗次数",
                  "溶剂A使用量",
                  "溶剂B进样前清洗次数",
                  "溶剂B进样后清洗次数",
                  "溶剂B使用量",
                  "样品进样前清洗次数",
                  "样品清洗使用量",
                  "泵样次数",
                  "气隙量",
                            "L2进样量",
                            "L3进样量"
            ];

        /// <summary>
        /// 需要显示事件的参数.
        /// </summary>
        public static string[] strEvents = [
                  "样品瓶",
                  "进样量"
        ];
        /// <summary>
        /// Keeps the shared port list for run and rewrites the static strMethods from a fresh
        /// AS3016Method's descriptions, leaving out three entries. Because the array is static,
        /// every construction replaces the list that InitMtdItems and InitMtdView of all instances
        /// filter by.
        /// </summary>
        public AS3016Control(List<AS3016SerialPort> _aS3016SerialPorts)
        {
            aS3016SerialPorts = _aS3016SerialPorts;

            var arr = new List<string>();
            new AS3016Method(_MethodID).Method.ForEach(x =>
            {
                // The exclusion list is rebuilt for every element. A description equal to one of
                // its three strings is skipped, so those registers get no method item and no view
                // entry.
                if (!new List<string> { "气隙量", "L2进样量", "L3进样量" }.Contains(x.Description))
                {
                    arr.Add(x.Description);
                }
            });
            strMethods = arr.ToArray();
        }

        /// <summary>
        /// 可适用于 GetStatus 获取状态里 需要强制停止
        /// </summary>
        public bool StopWait { get; set; } = false;

        /// <summary>
        /// 停止运行进样器
        /// </summary>
        public bool StopRun()
        {
            //增加短接线连接判断.
            if (!aS3016SerialPort.IsConnect)
            {
                // Without a connected port nothing is sent and the stop counts as successful.
                return true;
            }
            // Stops in stages. It halts the sampler when register 2 is non-zero and settles the
            // disc when tray specification register 22 reads 1. It then sends Reset to register
            // 150, unless register 3 reads 0 with register 4 at 5, or a bottle return is still
            // running. Each signal starts at -1 because ReadOnSignal leaves Value untouched when a
            // read fails, so -1 afterwards means no valid reply.
            Log.Info("停止运行进样器");
            var item = new ByteSignal { address = 2, Value = -1 };
            var D3_value = new ByteSignal { address = 3, Value = -1 };
            var standard_value = new ByteSignal { address = 4, Value = -1 };
            var position_value = new ByteSignal { address = 5, Value = -1 };
            var bottle_status = new ByteSignal { address = 30, Value = -1 };


            ReadOnSignal(item);
            // A failed read leaves -1 here, which is non-zero and so also takes the stop branch.
            int D2 = ToInt32(item.Value);

            //判断D2非正常状态进行归位操作.
            int settledCount = 0;//确认到位的次数

            if (D2 != 0)
            {
                //先归位进样器
                SetValue(150, (int)AS3016CmdID.Stop, 5);
                settledCount = 0;

                // Polls once per second for up to ten seconds. settledCount needs three
                // consecutive reads with registers 2 and 5 both at 0, and any other reading
                // restarts the count. Example: readings 0,0,1,0,0,0 break on the sixth poll.
                // Running out of polls simply continues to the disc step.
                for (int i = 0; i < 10; i++)
                {
                    //复位需要时间
                    Thread.Sleep(1000);
                    ReadOnSignal(item);
                    ReadOnSignal(position_value);
                    if (item.Value.ToString() == "0" && position_value.Value.ToString() == "0")
                    {
                        //避免一次读取,归位状态是中间状态.
                        if (++settledCount > 2)
                        {
                            break;

                        }
                    }
                    else
                    {
                        settledCount = 0;
                    }
                }
            }

            //再归位百位盘.
            var sample_format = new ByteSignal { Description = "样品盘规格", address = 22, Value = -1 };
            ReadOnSignal(sample_format);
            // No reply for the tray specification ends the stop with false, before any disc or
            // reset step.
            if (sample_format.Value.ToString() == "-1")
            {
                return false;
            }

            if (sample_format.Value.ToString() == "1")
            {
                settledCount = 0;
                // The disc wait mirrors the one above: it breaks after three consecutive reads of
                // disc register 30 other than 1, restarts the count whenever 1 is read, and gives
                // up after ten one-second polls.
                for (int i = 0; i < 10; i++)
                {
                    //复位需要时间
                    Thread.Sleep(1000);
                    ReadOnSignal(bottle_status, AS3016SpecimenDiscSerialPortID);
                    if (ToInt32(bottle_status.Value) != 1)
                    {
                        //避免一次读取,归位状态是中间状态.
                        if (++settledCount > 2)
                        {
                            break;

                        }
                    }
                    else
                    {
                        settledCount = 0;
                    }
                }

                // Only a final disc status of 2 leads to writing 1 to disc register 70; status 0,
                // or 1 left after the polls ran out, skips it. A rejected write aborts before the
                // sampler reset.
                if (ToInt32(bottle_status.Value) == 2 && !SetValue(AS3016SpecimenDiscSerialPortID, 70, 1, 5))
                {
                    Log.Info("百位盘复位失败!");
                    return false;
                }
            }

            ReadOnSignal(D3_value);
            ReadOnSignal(standard_value);
            // With register 3 at 0 and register 4 at 5, no reset is sent and the method reports
            // false.
            if (D3_value.Value.ToString() == "0" && standard_value.Value.ToString() == "5")
            {
                //如果是静息状态.
                return false;
            }
            else
            {
                //正在归还瓶子时不归位进样器.
                if (IsSpecimenDiscReturn)
                {
                    // IsSpecimenDiscReturn stays true from the accepted Run write until
                    // SpecimenDiscReturn finishes, so a stop during that window skips the reset
                    // and returns false.
                    return false;
                }
                // 1:进样器复位
                return SetValue(150, (int)AS3016CmdID.Reset, 5);
            }
        }

        /// <summary>
        /// 下发样品瓶抓取等待结束
        /// </summary>
        /// <returns></returns>
        private bool WaitToStopSampleBottle()
        {

            // Polls disc register 30 once per second. 0 returns true, and 2 logs disc register 31
            // and returns false. Any other value keeps waiting until the sixteenth poll, about 16
            // s, then gives up with false. A set StopWait or an exception also ends with false.
            try
            {
                int waitnum = 0;
                // D30  瓶位确认信号  0:完成瓶位操作
                var commandAttribute = new ByteSignal { address = 30, Value = -1 };
                while (!StopWait)
                {
                    waitnum++;
                    Thread.Sleep(1000);
                    ReadOnSignal(commandAttribute, AS3016SpecimenDiscSerialPortID);
                    if (ToInt32(commandAttribute.Value) == 0) { return true; }
                    else if (ToInt32(commandAttribute.Value) == 2)
                    {
                        var commandAttribute31 = new ByteSignal { address = 31, Value = -1 };
                        ReadOnSignal(commandAttribute31, AS3016SpecimenDiscSerialPortID);
                        Log.Error($"移动瓶位报错!(D31:{commandAttribute31.Value})");
                        return false;
                    }
                    else if (waitnum > 15)
                    {
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }

            return false;
        }
        /// <summary>
        /// Moves one bottle on the disc from position before to position after. The lock is a
        /// static object, so within the process only one move runs at a time across all instances,
        /// from the first register 30 wait to the final confirmation. Steps: wait for disc register
        /// 30 to read 0, write the source to 80 and the target to 81 (the ID overload reads both
        /// back), write 2 to 70, then wait for 30 to return to 0.
        /// </summary>
        private bool SampleBottle(int before, int after)
        {
            lock (bottleLock)
            {
                //确保进样器和百位盘不是在复位.
                // D30  瓶位确认信号  0:完成瓶位操作
                var commandAttribute = new ByteSignal { address = 30, Value = -1 };

                // This wait has no time limit apart from StopWait. A reading of 2 logs disc
                // register 31 and aborts before any position is written; other non-zero values
                // keep polling every 200 ms.
                while (!StopWait)
                {
                    Thread.Sleep(200);
                    ReadOnSignal(commandAttribute, AS3016SpecimenDiscSerialPortID);
                    if (ToInt32(commandAttribute.Value) == 0) { break; }
                    else if (ToInt32(commandAttribute.Value) == 2)
                    {
                        var commandAttribute31 = new ByteSignal { address = 31, Value = -1 };
                        ReadOnSignal(commandAttribute31, AS3016SpecimenDiscSerialPortID);
                        Log.Error($"移动瓶位报错!(D31:{commandAttribute31.Value})");
                        return false;
                    }
                }

                //设置参数.
                //1.况且百位盘转动的编号.不会影响缓冲液.
                //2.移动前的位号
                if (!SetValue(AS3016SpecimenDiscSerialPortID, 80, before, 5))
                {
                    Log.Error("设置移动前的瓶位错误!");
                    return false;
                }
                //3.移动后的位号
                if (!SetValue(AS3016SpecimenDiscSerialPortID, 81, after, 5))
                {
                    Log.Error("设置移动后的瓶位错误!");
                    return false;
                }
                //4.执行移动
                //D70 瓶位操作控制  1:复位,2:移动
                if (!SetValue(AS3016SpecimenDiscSerialPortID, 70, 2, 5))
                {
                    Log.Error("设置开始执行移动错误!");
                    return false;
                }
                // Without this pause the first confirmation poll could still see the 0 read before
                // the move began and report success early.
                Thread.Sleep(3000);
                //确认移动

                // D30  瓶位确认信号  0:完成瓶位操作
                commandAttribute.Value = -1;
                // Value was reset to -1 just before, so a failed read is not taken as completion.
                // 0 returns true, 2 logs register 31 and returns false, and a set StopWait ends
                // the wait with false.
                while (!StopWait)
                {
                    Thread.Sleep(200);
                    ReadOnSignal(commandAttribute, AS3016SpecimenDiscSerialPortID);
                    if (ToInt32(commandAttribute.Value) == 0)
                    {
                        return true;
                    }
                    else if (ToInt32(commandAttribute.Value) == 2)
                    {
                        var commandAttribute31 = new ByteSignal { address = 31, Value = -1 };
                        ReadOnSignal(commandAttribute31, AS3016SpecimenDiscSerialPortID);
                        Log.Error($"检测到移动瓶位报错!(D31:{commandAttribute31.Value})");
                        return false;
                    }

                }
            }
            return false;
        }


        /// <summary>
        /// 等待停止,等待进样器完成Stopped
        /// </summary>
        /// <param name="attempt">间隔2.8秒,attempt调用的次数</param>
        /// <returns></returns>
        private bool WaitStop(int attempt = 5)
        {
            // Polls registers 2 and 5 every 2.8 s; both at 0 means stopped. Both values are reset
            // to -1 before each read, so a failed read of register 2 shows as -1 and aborts at
            // once. From the third try on, the current values are logged. Example: attempt 5 waits
            // at most 5 × 2.8 = 14 s before returning false.
            ByteSignal commandAttribute = new ByteSignal();
            commandAttribute.address = 2;
            ByteSignal commandAttributeUp = new ByteSignal();
            commandAttributeUp.address = 5;
            int count = 0;
            do
            {
                Thread.Sleep(2800);
                count++;
                commandAttribute.Value = -1;
                commandAttributeUp.Value = -1;
                ReadOnSignal(commandAttribute);
                ReadOnSignal(commandAttributeUp);
                if (ToInt32(commandAttribute.Value) == 0 && ToInt32(commandAttributeUp.Value) == 0)
                {
                    //执行成功后就退出，可以执行下一步操作
                    return true;
                }
                else if (ToInt32(commandAttribute.Value) == -1)
                {
                    Log.Error("读取D2状态错误!");
                    return false;
                }
                else if (count > 2)
                {
                    Log.Error($"第{count}次等待停止状态!当前地址:{commandAttribute.address},当前值{commandAttribute.Value}.当前地址:{commandAttributeUp.address},当前值{commandAttributeUp.Value}");

                }
            } while (count < attempt);
            return false;
        }
        /// <summary>
        /// 等待进样器,瓶位检测信号状态.
        /// </summary>
        /// <returns></returns>
        private int WaitBottlePositionDetectionStatus(int _value, int attempt = 3)
        {
            // With detection turned off in the system configuration, the caller's expected value
            // comes back unchanged. SpecimenDisc passes 0 before fetching and 1 after delivering,
            // so the disc sequence proceeds as if the tray slot were first empty and then
            // occupied.
            if (aS3016Configs.aS3016SysCfg.IsBottlePositionDetectionStatus)
            {
                ByteSignal commandAttribute = new ByteSignal();
                commandAttribute.address = 10;

                int count = 0;
                // Reads register 10 every 500 ms and returns the first valid reading, whatever its
                // value. Failed reads are logged and retried until attempt tries are spent, after
                // which -1 remains and is returned.
                do
                {
                    Thread.Sleep(500);
                    count++;
                    commandAttribute.Value = -1;
                    ReadOnSignal(commandAttribute);
                    int number = ToInt32(commandAttribute.Value);
                    if (number != -1)
                    {
                        return number;
                    }
                    else if (number == -1)
                    {
                        Log.Error("读取D2状态错误!");
                    }
                    else if (count > 1)
                    {
                        Log.Error($"定位样品盘的瓶位检测状态,检测不到,尝试重新检测!第{count}次等待停止状态!当前地址:{commandAttribute.address},当前值{number.ToString()}.");
                    }
                } while (count < attempt);
                return ToInt32(commandAttribute.Value);
            }
            else
            {
                return _value;
            }
        }
        /// <summary>
        /// Brings bottle MV onto the sampler tray. The tray is positioned with Location, then
        /// register 10 is checked for a bottle already on the slot. An occupied slot (1) sends that
        /// bottle from LocationID to the next UnknownLocationID and repeats the check. An empty
        /// slot (0) moves MV to LocationID, repositions the tray and requires the check to read 1.
        /// Any failed step, or a detection value other than 0 or 1, ends with false; exceptions are
        /// logged and give false.
        /// </summary>
        private bool SpecimenDisc()
        {
            try
            {
                int _value;
                // Loops until the slot is not occupied; each pass waits for the stopped state both
                // before and after the Location command.
                while (true)
                {
                    if (!WaitStop())
                    {
                        Log.Error("当前进样器运行状态不是停止状态,不能定位样品盘!");
                        return false;
                    }
                    if (!SetValue(150, (int)AS3016CmdID.Location, 5))
                    {
                        return false;
                    }
                    if (!WaitStop())
                    {
                        Log.Error("定位样品盘后,当前进样器运行状态不是停止状态,不能移动样品瓶!");
                        return false;
                    }
                    _value = WaitBottlePositionDetectionStatus(0);
                    if (_value == -1)
                    {
                        Log.Error("定位样品盘的瓶位检测状态错误!");
                        return false;
                    }
                    // Each read of UnknownLocationID advances its counter, so bottles cleared on
                    // repeated passes go to successive positions 151, 152 and so on.
                    if (_value == 1)
                    {
                        //当前样品瓶存在这操作:进样器的在机械手上的瓶子取回.
                        Log.Error("样品瓶存在,将进样器的样品瓶取回!");
                        //进行替换操作
                        //进样器的样品瓶在机械手上,我们进行退出操作LocationID <=> UnknownLocationID [需求更新]:不能替换未知的瓶位,啥的料都不加进去.
                        if (!SampleBottle(LocationID, UnknownLocationID))
                        {
                            Log.Error("进样器的样品瓶取回失败!");
                            return false;
                        }
                        Log.Error("重新定位样品盘的瓶位检测状态!");
                        Thread.Sleep(50);

                    }
                    else
                    {

                        break;
                    }

                }

                // A value other than 0 here, such as 2, skips this block and returns false.
                if (_value == 0)
                {

                    //定位样品盘后取回.
                    //百位盘机械手上的瓶子运送到进样器上.

                    //获取当前瓶位信息MV,然后变化该瓶位到进样器瓶位取瓶
                    if (!SampleBottle(MV, LocationID))
                    {
                        Log.Error("抓取运送瓶子到进样器失败!");
                        return false;
                    }


                    // After delivery the tray is stopped, positioned again and checked; only a
                    // detection reading of 1 confirms the bottle arrived.
                    if (!WaitStop())
                    {
                        Log.Error("从百位盘抓取样品瓶到样品盘后,当前进样器运行状态不是停止状态,不能定位样品盘!");
                        return false;
                    }

                    if (!SetValue(150, (int)AS3016CmdID.Location, 5))
                    {
                        Log.Error("发送定位样品盘到百位盘抓瓶位置指令失败!");
                        return false;
                    }

                    if (!WaitStop())
                    {
                        Log.Error("运送样品瓶,定位样品盘后,当前进样器运行状态不是停止状态!");
                        return false;
                    }

                    // The default of 1 means that, with detection turned off, the delivery counts
                    // as confirmed.
                    _value = WaitBottlePositionDetectionStatus(1);
                    if (_value == -1)
                    {
                        Log.Error("运送样品瓶后,定位样品盘的瓶位检测状态错误!");
                        return false;
                    }

                    if (_value == 0)
                    {

                        Log.Error("运送样品瓶后,样品盘的瓶位检测不存在");
                        return false;
                    }
                    if (_value == 1)
                    {
                        return true;
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error(e.Message + e.InnerException + e.StackTrace);
            }
            return false;

        }
        /// <summary>
        /// True from the moment a Run write is accepted with tray specification 1 until
        /// SpecimenDiscReturn ends; StopRun reads it to skip the sampler reset meanwhile.
        /// </summary>
        private bool IsSpecimenDiscReturn = false;
        /// <summary>
        /// This runs on mvTaskFactory after a Run on a disc-equipped sampler. It always clears
        /// IsSpecimenDiscReturn at the end, even when an exception was logged.
        /// </summary>
        private void SpecimenDiscReturn()
        {
            try
            {
                Log.Info($"进样器({ID}):等待进样结束归还瓶子.");
                Thread.Sleep(3000);
                var commandMode = new ByteSignal { address = 7, Value = -1 };
                var item = new ByteSignal { address = 2, Value = -1 };
                var type = new ByteSignal { address = 4, Value = -1 };

                // Two phases, polled every 2 s. First wait until register 2 shows a value from 1
                // to 6 or register 4 shows 6, then wait until register 2 returns to 0. Example:
                // register 2 readings of 0, 3, 3, 0 finish on the fourth poll. A run that never
                // leaves 0 keeps polling until StopWait is set, after which the return steps below
                // still run.
                bool ExecuteCompleted = false;
                while (!StopWait)
                {
                    ReadOnSignal(item);
                    ReadOnSignal(commandMode);
                    ReadOnSignal(type);
                    // A non-zero register 7 is only logged; it does not change the phase.
                    if (ToInt32(commandMode.Value) != 0)
                    {
                        Log.Error($"等待进样完成! D2:{item.Value} D7:{commandMode.Value}");
                    }
                    int Val = ToInt32(item.Value);
                    if (ExecuteCompleted)
                    {
                        if (Val == 0)
                        {
                            break;
                        }

                    }
                    else
                    {

                        if (Val > 0 && Val < 7)
                        {
                            ExecuteCompleted = true;
                        }
                        else if (AConvert.ToInt32(type.Value) == 6)
                        {
                            ExecuteCompleted = true;
                        }
                    }
                    Thread.Sleep(2000);
                }

                Log.Info($"进样器({ID}):进样结束.");
                //定位样品盘后取回.

                //发送定位样品盘定位样品瓶的位置指令.
                if (SetValue(150, (int)AS3016CmdID.Location, 5))
                {
                    Log.Info($"进样器({ID}):转动进样器盘子到取瓶位置.");

                    // A failed stop wait is only logged; the move back is still attempted.
                    if (!WaitStop())
                    {
                        Log.Error("定位样品盘后,进样器不是停止状态,不能归还瓶子!");
                    }

                    //百位盘机械手上的瓶子运送到进样器上.
                    Log.Info($"进样器({ID}):百位盘机械臂抓取瓶子");
                    // The bottle goes from LocationID back to MV. MV is whatever register 120 held
                    // last, so a write to 120 during the run changes the return target.
                    if (!SampleBottle(LocationID, MV))
                    {
                        Log.Error("归还瓶子失败!");
                    }
                }
                else
                {
                    // If the Location command is not accepted, no return move is tried.
                    Log.Error("定位样品瓶错误!");
                }
            }
            catch (Exception e)
            {
                Log.Error(e.Message + e.InnerException + e.StackTrace);
            }
            IsSpecimenDiscReturn = false;
        }


        /// <summary>
        /// 进样量
        /// </summary>
        object inj_vol { get; set; }
        /// <summary>
        /// 进样量(方法)
        /// </summary>
        object inj_vol_mtd { get; set; }
        /// <summary>
        /// 设置参数,传入方法中的参数列表,需要进行转化,比如"转瓶定位"目前映射D120地址,传入的参数是"D120:128",在实际输出的时候映射D150地址.输出的参数是"D150："转瓶定位"".
        /// </summary>
        /// <param name="mtdValue"></param>
        public bool SetMtdValue(MtdValue _mtdValue)
        {
            // Matches the entry to an MtdItem by full name, which after the indexed init carries
            // the "(ID)" suffix. Items with parameters are scaled and written to the register
            // named in Context. Items without parameters are D150 commands, matched against the
            // AS3016CmdID descriptions, or the register 2 wait. Returns true when the register
            // already held the value, when the write or wait succeeded, or when only a method
            // volume was stored. Unknown names, failed reads and exceptions give false.
            MtdValue mtdValue;
            try
            {
                // The incoming value is cloned, so changes made here do not reach the caller's
                // object.
                mtdValue = mConfig.Clone<MtdValue>(_mtdValue);
                // A name with no matching item falls through to the final false.
                MtdItem mtdItem = MtdItems.Find(a => a.Name == mtdValue.Name);
                if (mtdItem != null)
                {
                    // The method's injection volume is only stored. If D122 already holds a
                    // positive volume from the events, that volume wins and nothing is written.
                    // Otherwise a copy of the item is redirected to D122 for this call and the
                    // method volume is sent.
                    if (mtdItem.Context == "INJ_VOL")
                    {
                        //微升值和D122相等.
                        inj_vol_mtd = mtdValue.Params[0].Value;
                        if (ToDouble(inj_vol) > 0)
                        {
                            return true;
                        }
                        else
                        {
                            // The item is cloned before renaming, so the stored INJ_VOL item keeps
                            // its name and Context for later calls.
                            mtdItem = mConfig.Clone<MtdItem>(mtdItem);
                            mtdItem.Name = $"进样量({ID})";
                            mtdValue.Name = $"进样量({ID})";
                            mtdItem.Context = "D122";
                            mtdValue.Context = "D122";
                        }
                    }
                    else if (mtdItem.Context == "D122")
                    {
                        // An event volume of 0 or less is replaced by the last method volume.
                        // Example: with method volume 5, an event of 0 writes 5 before scaling,
                        // while an event of 8 writes 8 and makes later method volumes return
                        // without writing.
                        inj_vol = mtdValue.Params[0].Value;
                        if (ToDouble(mtdValue.Params[0].Value) <= 0)
                        {
                            mtdValue.Params[0].Value = inj_vol_mtd;
                        }
                    }
                    // Context is a letter followed by the register number, so "D122" gives 122 and
                    // "D150" gives 150. An empty Context makes Substring throw, which the catch
                    // below logs before returning false.
                    string strDIndex = mtdItem.Context.Substring(1);
                    int address = Convert.ToInt32(strDIndex);
                    if (mtdValue.Params.Count > 0)
                    {
                        MtdValue.ParamValue param = mtdValue.Params[0];
                        var Value = param.Value;
                        double coef = 1;
                        // 定位进样杯号,移液速度,进样体积使用参数系数转化，根据方法下发过来的
                        ByteSignal byteSignal = byteSignals.Find(a => $"{a.Description}({ID})" == mtdValue.Name);
                        // Without a matching signal the coefficient stays 1 and the value is
                        // written unscaled.
                        if (byteSignal != null)
                        {
                            coef = byteSignal.Coef;
                        }

                        //进样量使用浮点转换基数进行转化
                        if (address == 122)
                        {
                            // Volume uses the base read from register 153 in place of the signal
                            // coefficient. Example: 2.5 with a base of 100 becomes 250.
                            Log.Info($"测试 {mtdValue.Name} {mtdValue.Params[0].Value}");
                            ByteSignal commandAttribute = new ByteSignal { Description = "浮点转换基数", address = 153, Value = "-1" };

                            ReadOnSignal(commandAttribute);
                            if (commandAttribute.Value.ToString() == "-1")
                            {
                                Log.Error("获取浮点转换基数失败!");
                                return false;
                            }
                            coef = ToDouble(commandAttribute.Value);
                            Value = ToDouble(param.Value) * coef;//进样量D122的系数实际直接读取D1有变化.
                        }
                        else
                        {
                            // Example: a value of 15 with a coefficient of 10 is sent as 150.
                            Value = ToDouble(param.Value) * coef;
                        }

                        // The comparison is by string after scaling, so repeating the last known
                        // value returns true without a serial write. ByteSignalUpdate also
                        // refreshes these values from the device, so the comparison is against the
                        // latest reading or accepted write.
                        var methodSignal = aS3016Configs.aS3016Method.Method.FirstOrDefault(x => x.address == address);
                        //地址 和值相同则无需下发
                        if (methodSignal != null && methodSignal.Value != null && Value.ToString() == methodSignal.Value.ToString())
                        {
                            return true;
                        }

                        // ,写入之前需要重新读取一下值代做
                        if (address == 150 && Value.ToString() == "2")
                        {
                            // Register 150 with value 2 needs a positive Time; at 0 or less
                            // nothing is sent and false is returned.
                            if (_mtdValue.Time <= 0) return false;
                            ByteSignal commandAttribute = new ByteSignal { Description = "样品盘规格", address = 22, Value = -1 };
                            ReadOnSignal(commandAttribute);
                            if (commandAttribute.Value.ToString() == "-1")
                            {
                                return false;
                            }

                            // With tray specification 1, bottle MV is fetched onto the tray first.
                            // StopWait is cleared beforehand so the waits inside SpecimenDisc can
                            // run.
                            if (commandAttribute.Value.ToString() == "1")
                            {
                                StopWait = false;
                                if (!SpecimenDisc())
                                {
                                    return false;
                                }

                            }

                            // Waits about 20 s at most, polling register 2 once a second, and
                            // writes only once it reads 0. If it never does, the block ends and
                            // the method returns false.
                            DateTime start = DateTime.Now;
                            TimeSpan ts = new TimeSpan();
                            while (ts.TotalSeconds < 20)
                            {
                                var item = new ByteSignal { address = 2, Value = -1 };
                                ReadOnSignal(item);
                                if (ToInt32(item.Value) == 0) return SetValue(address, Value, 5);

                                Thread.Sleep(1000);
                                ts = DateTime.Now - start;
                            }
                        }
                        else
                        {
                            //如果设置方法Run之前,先下发方法参数,这样进样器运行的方法是最新的.避免之前下发的方法是老的方法.
                            //在一次进样过程中,为了避免进样过程中设置方法参数.导致前后半部分的进样参数不同.比如D120
                            if (address == 120)
                            {
                                // Register 120 also sets MV, the bottle that later Run calls and
                                // the disc return use.
                                MV = ToInt32(Value);
                            }
                            if (SetValue(address, Value, 5))
                            {
                                // The accepted value is stored in the method signal, which feeds
                                // both the display and the unchanged-value check above.
                                if (methodSignal != null)
                                {
                                    //值统一保存,进行显示.

                                    methodSignal.Value = Value;

                                }
                                return true;
                            }
                            else
                            {
                                //指令失败
                                return false;
                            }
                        }
                    }
                    else
                    {
                        // Parameterless items are commands. The name must equal an AS3016CmdID
                        // description plus "(ID)", and the command's numeric value is written to
                        // the item's register, which InitMtdItems sets to D150 for Reset, Run and
                        // Stop.
                        foreach (AS3016CmdID cmd in Enum.GetValues(typeof(AS3016CmdID)))
                        {
                            if (mtdValue.Name == $"{cmd.GetDescription(null, true)}({ID})")
                            {
                                if (cmd == AS3016CmdID.Run && _mtdValue.Time <= 0)
                                {
                                    return false;
                                }
                                var commandAttribute = new ByteSignal { Description = "样品盘规格", address = 22, Value = -1 };
                                // Before Run: method _MethodID is selected in register 121 without
                                // checking the result, and registers 2 and 3 must both read "0".
                                // The tray specification is then read. When it is 1, MV must be
                                // above 0, the bottle is moved in through SpecimenDisc, and the
                                // disc must report completion on register 30.
                                if (cmd == AS3016CmdID.Run)
                                {
                                    //确保方法编号是选择1.
                                    SetValue(121, _MethodID, 5);

                                    var sendstatus = new ByteSignal { Description = "运行状态显示", address = 2, Value = -1 };
                                    var errorstatus = new ByteSignal { Description = "错误状态显示", address = 3, Value = -1 };

                                    ReadOnSignal(sendstatus);
                                    ReadOnSignal(errorstatus);
                                    if (sendstatus.Value.ToString() != "0" || errorstatus.Value.ToString() != "0")
                                    {
                                        Log.Error($"状态错误不能运行,{sendstatus.Description}:{sendstatus.Value} {errorstatus.Description}:{errorstatus.Value}");
                                        return false;
                                    }

                                    ReadOnSignal(commandAttribute);
                                    if (commandAttribute.Value.ToString() == "-1")
                                    {
                                        Log.Error("获取当前样品盘规格失败!");
                                        return false;
                                    }

                                    if (commandAttribute.Value.ToString() == "1")
                                    {
                                        StopWait = false;
                                        if (MV > 0)
                                        {
                                            if (!SpecimenDisc())
                                            {
                                                Log.Error("移动瓶位错误!");
                                                return false;
                                            }

                                            if (!WaitToStopSampleBottle())
                                            {
                                                return false;
                                            }
                                        }
                                        else
                                        {
                                            Log.Error($"移动的瓶位错误 D120:{MV}!");
                                            return false;
                                        }

                                    }

                                }

                                // 确认操作
                                if (SetValue(address, (int)cmd, 5))
                                {
                                    // The cmd test comes first, so for other commands the unread
                                    // -1 in commandAttribute is never converted. After an accepted
                                    // Run with tray specification 1, the bottle return is queued
                                    // on mvTaskFactory and this call returns without waiting for
                                    // it.
                                    if (cmd == AS3016CmdID.Run && Convert.ToInt32(commandAttribute.Value) == 1)
                                    {
                                        IsSpecimenDiscReturn = true;
                                        mvTaskFactory.StartNew(SpecimenDiscReturn);
                                    }
                                    // Every accepted command makes the next register refresh check
                                    // solvent and waste levels.
                                    solventDetectionCount++;
                                    return true;
                                }
                                return false;
                            }
                        }

                        //进样状态信号,
                        if (address == 2)
                        {
                            // Needs a positive Time. Polls register 2 every 50 ms; since && binds
                            // tighter than ||, it stops once Sampling has been seen and then left,
                            // or as soon as Inject is read. The previous value starts as Stopped.
                            // StopWait ends the wait as well, and both ways return true.
                            if (_mtdValue.Time <= 0) return false;
                            StopWait = false;
                            var SignalStatus = new ByteSignal { Description = mtdValue.Name, address = address, Value = (int)AS3016StatusID.Stopped };
                            AS3016StatusID oldVal = AS3016StatusID.Stopped;
                            while (!StopWait)
                            {
                                ReadOnSignal(SignalStatus);
                                AS3016StatusID newVal = (AS3016StatusID)AConvert.ToInt32(SignalStatus.Value);
                                if (oldVal == AS3016StatusID.Sampling && newVal != AS3016StatusID.Sampling || newVal == AS3016StatusID.Inject)
                                {
                                    break;
                                }
                                oldVal = newVal;
                                Thread.Sleep(50);
                            }
                            return true;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error(e.Message + e.InnerException + e.StackTrace);

            }
            return false;
        }
        /// <summary>
        /// 检测溶剂和废液的残量,更新报警状态.
        /// </summary>
        /// <returns></returns>
        Task ResetAS3016Solvent()
        {
            // Runs synchronously despite returning a Task. It waits 1 s, rereads the solvent
            // signals, and counts solvent readings at or below 2000 and waste readings at or above
            // 3000. It then raises or clears errors 101 and 102 of module 151. Example: one
            // solvent at 1500 and waste at 2500 raise 101 and clear 102 if it was set.
            try
            {
                Thread.Sleep(1000);
                int SolventLowCount = 0;
                int WasteHighCount = 0;
                ValueUp(aS3016Configs.aS3016Solvent.solventByteSignals);

                foreach (SolventByteSignal byteSignal in aS3016Configs.aS3016Solvent.solventByteSignals)
                {
                    // The scan stops at the first signal lacking a value or description, so
                    // signals after it are not counted.
                    if (byteSignal.Value == null || byteSignal.Description == null)
                    {
                        break;
                    }
                    if (byteSignal.Description.StartsWith("溶剂"))
                    {
                        if (ToInt32(byteSignal.Value) <= 2000.0)
                        {
                            ++SolventLowCount;
                            Log.Info(byteSignal.Description + "小于2000微升,请及时处理.");
                        }
                    }
                    else if (byteSignal.Description.StartsWith("废液"))
                    {
                        if (ToInt32(byteSignal.Value) >= 3000.0)
                        {
                            ++WasteHighCount;
                            Log.Info(byteSignal.Description + "大于3000微升,请及时处理.");
                        }
                    }
                }
                if (SolventLowCount > 0)
                {
                    // Errors are raised only when not already listed and cleared only when listed,
                    // so repeated checks do not resend the same state.
                    if (!ErrorHandler.GetInstance().Status.Any(x => x.Cfg.ModuleId == 151 && x.Cfg.ErrorId == 101))
                    {
                        ErrorHandler.GetInstance().UpdateError(151, 101, true);
                    }
                }
                else
                {
                    if (ErrorHandler.GetInstance().Status.Any(x => x.Cfg.ModuleId == 151 && x.Cfg.ErrorId == 101))
                    {
                        ErrorHandler.GetInstance().UpdateError(151, 101, false);
                    }
                }
                if (WasteHighCount > 0)
                {
                    if (!ErrorHandler.GetInstance().Status.Any(x => x.Cfg.ModuleId == 151 && x.Cfg.ErrorId == 102))
                    {
                        ErrorHandler.GetInstance().UpdateError(151, 102, true);
                    }
                }
                else
                {
                    if (ErrorHandler.GetInstance().Status.Any(x => x.Cfg.ModuleId == 151 && x.Cfg.ErrorId == 102))
                    {
                        ErrorHandler.GetInstance().UpdateError(151, 102, false);
                    }
                }
                // Only a clean result stops further checks; while any alarm remains, each refresh
                // runs this again.
                if (SolventLowCount == 0 && WasteHighCount == 0)
                {
                    solventDetectionCount = 0;
                }
            }
            catch (Exception e)
            {
                Log.Error(e);
                return Task.CompletedTask;
            }
            return Task.CompletedTask;
        }
        /// <summary>
        /// InitMtdItems流程时,不能指定地址,进样器会变化
        /// </summary>
        /// <returns></returns>
        private bool InitMtdItems()
        {

            // Builds method items from byteSignals, so InitByteSignals must run first. A signal
            // whose description appears in strMethods or strEvents becomes an item named by that
            // description, with Context set to its address name and one double parameter carrying
            // its default and limits. A description found in both lists yields two items.
            foreach (ByteSignal item in byteSignals)
            {
                if (strMethods.Any(e => e == item.Description))
                {
                    MtdItem mtdItem = new MtdItem
                    {
                        Name = item.Description,
                        Context = item.addressName,
                        Location = item.Location,
                        Params = new List<MtdItem.ParamDef> {
                        new MtdItem.ParamDef
                        {
                            Defvalue = item.DefaultValue,
                            MaxValue=item.MaxValue,
                            MinValue=item.MinValue,
                            Name = item.Unit,
                            Type = "double"
                        }
                    }
                    };
                    MtdItems.Add(mtdItem);
                }
                if (strEvents.Any(e => e == item.Description))
                {
                    MtdItem mtdItem = new MtdItem
                    {
                        Name = item.Description,
                        Context = item.addressName,
                        Location = item.Location,
                        Params = new List<MtdItem.ParamDef> {
                        new MtdItem.ParamDef
                        {
                            Defvalue = item.DefaultValue,
                            MaxValue=item.MaxValue,
                            MinValue=item.MinValue,
                            Name = item.Unit,
                            Type = "double"
                        }
                    }
                    };
                    MtdItems.Add(mtdItem);
                }
            }
            // Fixed items follow: Reset, Run and Stop on D150 without parameters, the register 2
            // wait, an item with an empty Context, and the INJ_VOL method volume. Their names get
            // the "(index)" suffix only in the indexed init.
            MtdItems.Add(new MtdItem
            {
                Name = AS3016CmdID.Reset.GetDescription(null, true),
                Context = "D150",
                Params = []
            });
            MtdItems.Add(new MtdItem
            {
                Name = AS3016CmdID.Run.GetDescription(null, true),
                Context = "D150",
                Params = []
            });
            MtdItems.Add(new MtdItem
            {
                Name = AS3016CmdID.Stop.GetDescription(null, true),
                Context = "D150",
                Params = []
            });
            MtdItems.Add(new MtdItem
            {
                Name = "自动进样信号",
                Context = "D2",
                Params = []
            });
            MtdItems.Add(new MtdItem
            {
                Name = "自动进样",
                Context = "",
                Params = []
            });
            MtdItems.Add(new MtdItem
            {
                Name = "进样量(方法)",
                Context = "INJ_VOL",
                Params = [
                    new(){
                        Defvalue=0,
                        Name = "微升",
                        Type = "double"
                    }
                ]
            });

            return true;
        }
        /// <summary>
        /// 初始化操作
        /// </summary>
        /// <returns></returns>
        public bool init()
        {
            // Creates fresh configuration objects but leaves aS3016SysCfg and aS3016UsrCfg unset;
            // the other init overloads fill them.
            aS3016Configs = new AS3016Configs
            {
                aS3016Info = new AS3016Info(),
                aS3016Solvent = new AS3016Solvent(),
                aS3016Senior = new AS3016Senior(),
                aS3016SingleNeedleinjection = new AS3016SingleNeedleinjection(),
                aS3016Method = new AS3016Method(_MethodID),
                aS3016Command = new AS3016Command(),
                aS3016SpecimenDisc = new AS3016SpecimenDisc(),
            };
            return true;
        }

        public bool init(string sysCfg, string usrCfg)
        {
            // System configuration is loaded only on the first call. When XmlRead returns null,
            // defaults are used and written back.
            if (aS3016Configs == null)
            {
                if (init())
                {
                    aS3016Configs.aS3016SysCfg = mConfig.XmlRead<AS3016SysCfg>(sysCfg);
                    if (aS3016Configs.aS3016SysCfg == null)
                    {

                        aS3016Configs.aS3016SysCfg = new AS3016SysCfg();
                        mConfig.XmlWrite(sysCfg, aS3016Configs.aS3016SysCfg);
                    }

                }
            }


            // User configuration is reread on every call. MtdItems and MtdView are the very
            // objects inside it, so items and view entries generated below land in the
            // configuration that is written back.
            aS3016Configs.aS3016UsrCfg = mConfig.XmlRead<AS3016UsrCfg>(usrCfg);
            if (aS3016Configs.aS3016UsrCfg == null)
                aS3016Configs.aS3016UsrCfg = new AS3016UsrCfg();
            MtdItems = aS3016Configs.aS3016UsrCfg.MtdList;
            //重新下发指令后,将会重新读取.
            //灌注后需要再次应用时.
            InitByteSignals();
            // byteSignals is rebuilt just before this check because InitMtdItems reads it.
            if (MtdItems.Count == 0)
            {
                InitMtdItems();
                mConfig.XmlWrite(usrCfg, aS3016Configs.aS3016UsrCfg);
            }
            MtdView = aS3016Configs.aS3016UsrCfg.MtdView;
            if (MtdView.BindList.Count == 0)
            {
                InitMtdView(aS3016Configs.aS3016Method);
                mConfig.XmlWrite(usrCfg, aS3016Configs.aS3016UsrCfg);
            }
            return true;
        }

        //初始化用户配置-当个进样器
        public int ID { get; set; }
        public bool init(string sysCfg, string usrCfg, int index)
        {
            // ID is stored first; it later suffixes item and view names and appears in log text.
            ID = index;
            if (aS3016Configs == null)
            {
                if (init())
                {
                    // System entries are found by as3016ID, not by list position. If the file is
                    // missing or none matches, aS3016SysCfg takes the defaults.
                    var aS3016SysCfgs = mConfig.XmlRead<AS3016SysCfgs>(sysCfg) ?? new AS3016SysCfgs();
                    //aS3016SysCfgs的ID可能不连续,这里采用遍历查找
                    foreach (var item in aS3016SysCfgs.aS3016SysCfgList)
                    {
                        if (item.as3016ID == index)
                        {
                            aS3016Configs.aS3016SysCfg = item;
                            break;
                        }
                    }
                    aS3016Configs.aS3016SysCfg ??= new AS3016SysCfg();
                }
            }
            // The user entry is the one whose as3016name matches the system entry's name; when
            // none matches, a default entry is used.
            var aS3016UsrCfgs = mConfig.XmlRead<AS3016UsrCfgs>(usrCfg);
            if (aS3016UsrCfgs != null)
            {
                foreach (var item in aS3016UsrCfgs.aS3016UsrCfgList)
                {
                    if (aS3016Configs.aS3016SysCfg.as3016name == item.as3016name)
                    {
                        aS3016Configs.aS3016UsrCfg = item;
                        break;
                    }
                }
            }
            else
            {
                aS3016UsrCfgs = new AS3016UsrCfgs();
            }
            if (aS3016Configs.aS3016UsrCfg == null)
                aS3016Configs.aS3016UsrCfg = new AS3016UsrCfg();
            MtdItems = aS3016Configs.aS3016UsrCfg.MtdList;
            //重新下发指令后,将会重新读取.
            //灌注后需要再次应用时.
            InitByteSignals();
            if (MtdItems.Count == 0)
            {
                InitMtdItems();
                // A newly generated entry is added under the system entry's name before the whole
                // list is written, so entries of other samplers in the same file are kept.
                if (aS3016UsrCfgs != null
                    && (aS3016UsrCfgs.aS3016UsrCfgList.Any(item => item.as3016name == aS3016Configs.aS3016UsrCfg.as3016name)) == false)
                {
                    aS3016Configs.aS3016UsrCfg.as3016name = aS3016Configs.aS3016SysCfg.as3016name;
                    aS3016UsrCfgs.aS3016UsrCfgList.Add(aS3016Configs.aS3016UsrCfg);
                }

                mConfig.XmlWrite(usrCfg, aS3016UsrCfgs);
            }
            MtdView = aS3016Configs.aS3016UsrCfg.MtdView;
            if (MtdView.BindList.Count == 0)
            {
                InitMtdView(aS3016Configs.aS3016Method);
                if (aS3016UsrCfgs != null
                    && (aS3016UsrCfgs.aS3016UsrCfgList.Any(item => item.as3016name == aS3016Configs.aS3016UsrCfg.as3016name)) == false)
                {
                    aS3016Configs.aS3016UsrCfg.as3016name = aS3016Configs.aS3016SysCfg.as3016name;
                    aS3016UsrCfgs.aS3016UsrCfgList.Add(aS3016Configs.aS3016UsrCfg);
                }
                mConfig.XmlWrite(usrCfg, aS3016UsrCfgs);
            }
            //标识符判断当前进样器方法信息.
            foreach (var item in MtdItems)
            {
                // Suffixing comes after the file writes above, so those writes store names without
                // "(index)", while SetMtdValue, which matches "name(ID)", sees the suffixed form.
                // Example: index 2 turns an item named X into X(2).
                item.Id = index;
                item.Name = $"{item.Name}({index})";
            }
            foreach (var item in MtdView.BindList)
            {
                item.name = $"{item.name}({index})";
            }
            foreach (var item in MtdView.ViewList)
            {
                item.name = $"{item.name}({index})";
            }

            return true;
        }
        /// <summary>
        /// 初始化寄存器地址信号
        /// </summary>
        private void InitByteSignals()
        {
            // Rebuilds byteSignals from newly constructed AS3016Method and
            // AS3016SingleNeedleinjection instances, not from those held in aS3016Configs. An
            // exception is logged and leaves whatever was added so far.
            try
            {
                byteSignals = new List<ByteSignal>();
                AS3016Method method = new AS3016Method(_MethodID);
                foreach (ByteSignal item in method.Method)
                {
                    byteSignals.Add(item);
                }
                AS3016SingleNeedleinjection singleNeedleinjection = new AS3016SingleNeedleinjection();
                foreach (ByteSignal item in singleNeedleinjection.singleNeedleinjectionByteSignals)
                {
                    byteSignals.Add(item);
                }
            }
            catch (Exception e)
            {
                Log.Error(e);
            }
        }
        /// <summary>
        /// After init this is the MtdList of the user configuration itself.
        /// </summary>
        public List<MtdItem> MtdItems { get; set; }
        /// <summary>
        /// After init this is the MtdView of the user configuration itself.
        /// </summary>
        public ViewState MtdView { get; set; }
        //寄存器地址信号
        public List<ByteSignal> byteSignals { get; set; }
        //配置
        public AS3016Configs aS3016Configs { get; set; }
        //AS3016SerialPort
        public AS3016SerialPort aS3016SerialPort { get; set; }
        //AS3016SpecimenDisc串口信息.
        public AS3016SerialPort AS3016SpecimenDiscSerialPort { get; set; }
        #region 方法信息
        //定义一个未知的样品瓶编号(151~160循环)
        private static int _UnknownLocationID;
        public int UnknownLocationID
        {
            get
            {
                // Each get advances the shared static counter and wraps it into 151 to 160.
                // Starting from 0, the first read gives 151, and after 160 comes 151 again. Every
                // read uses up a position, and all instances share the sequence.
                _UnknownLocationID++;
                if (_UnknownLocationID > 160 || _UnknownLocationID < 151)
                {
                    _UnknownLocationID = 151;
                }
                return _UnknownLocationID;
            }
            set
            {
                // A set value is not returned itself; the next get returns value + 1, or 151 when
                // that falls outside 151 to 160.
                _UnknownLocationID = value;
            }
        }

        /// <summary>
        ///  样品瓶临时置放在取样盘上的位置,可以根据AS3016的ID进行赋值
        /// </summary>
        public int LocationID
        {
            get
            {
                // IsBackSampler takes precedence and gives 162. Otherwise system ID 1 gives 161
                // and 2 gives 162, and any other ID yields -1.
                if (aS3016Configs.aS3016SysCfg.IsBackSampler)
                {
                    return 162;
                }
                else
                {
                    if (aS3016Configs.aS3016SysCfg.ID == 1)
                    {
                        return 161;
                    }
                    else if (aS3016Configs.aS3016SysCfg.ID == 2)
                    {
                        return 162;
                    }
                }
                return -1;

            }
        }


        #endregion


        /// <summary>
        /// 端口信息
        /// </summary>
        /// <returns></returns>
        public bool run()
        {
            // Takes the last shared port whose portName matches. Without a match, a port is
            // created from the system configuration, opened, added to the shared list, and its
            // serialPortRun loop started on the thread pool. If opening fails, nothing is added
            // and false is returned.
            foreach (var item in aS3016SerialPorts)
            {
                if (item.aS3016SysCfg.portName == aS3016Configs.aS3016SysCfg.portName)
                {
                    aS3016SerialPort = item;
                }
            }
            if (aS3016SerialPort == null)
            {
                aS3016SerialPort = new AS3016SerialPort(aS3016Configs.aS3016SysCfg);
                if (!aS3016SerialPort.serialPortInit())
                {
                    return false;
                }

                aS3016SerialPorts.Add(aS3016SerialPort);
                Task.Run(aS3016SerialPort.serialPortRun);
            }

            // A new register refresh starts only when the previous one has ended.
            if (byteSignalUpdateTask?.IsCompleted == false)
            {
                return true;
            }
            byteSignalUpdateTask = Task.Run(() =>
            {
                return ByteSignalUpdate();
            });
            return true;
        }

        /// <summary>
        /// Holds the running refresh so run can skip starting another.
        /// </summary>
        private Task<bool> byteSignalUpdateTask;

        /// <summary>
        /// 更新寄存器字节数据信号
        /// </summary>
        /// <returns></returns>
        public bool ByteSignalUpdate()
        {
            try
            {
                // Tries up to three times, 2 s apart, for the port to be open. Once open, it
                // rereads the method and senior registers into their signals, runs the solvent
                // check when due, and returns true. A port that never opens returns false after
                // about 6 s.
                int attempt = 0;
                while (attempt++ < 3)
                {
                    if (aS3016SerialPort.IsOpen)
                    {
                        ValueUp(aS3016Configs.aS3016Method.Method);
                        ValueUp(aS3016Configs.aS3016Senior.seniorByteSignals);
                        // The solvent and waste check runs while an accepted command has made it due.
                        if (solventDetectionCount > 0)
                        {
                            ResetAS3016Solvent();
                        }
                        return true;
                    }
                    Thread.Sleep(2000);
                }
            }
            catch (Exception e)
            {
                Log.Error(e);
            }
            return false;
        }
        /// <summary>
        /// 初始化进样器参数界面
        /// </summary>
        /// <param name="aS3016Method"></param>
        public void InitMtdView(AS3016Method aS3016Method)
        {
            // Only method registers named in strMethods get view entries, each rescaled by
            // converterItem first so the view shows the converted unit and limits. The INJ_VOL
            // item then gets the same five entries with its fixed unit.
            foreach (MethodByteSignal item in aS3016Method.Method)
            {
                if (strMethods.Any(e => e == item.Description))
                {
                    converterItem(item);
                    SetViewItem(item);
                }

            }
            SetViewItem("INJ_VOL", "进样量(方法)", "微升");
        }
        /// <summary>
        /// Same as above, but control names end with "(id)" and no INJ_VOL entries are added.
        /// </summary>
        public void InitMtdView(AS3016Method aS3016Method, int id)
        {
            foreach (MethodByteSignal item in aS3016Method.Method)
            {
                if (strMethods.Any(e => e == item.Description))
                {
                    converterItem(item);
                    SetViewItem(item, id);
                }

            }

        }
        /// <summary>
        /// 单位进行处理。
        /// </summary>
        /// <param name="item"></param>
        private void converterItem(MethodByteSignal item)
        {
            // A unit starting with "0.1" is taken as tenths: the prefix is cut, and the maximum
            // and a positive default are divided by 10. Example: unit "0.1 uL" with maximum 1000
            // and default 50 becomes "uL", 100 and 5. A second call finds no prefix and changes
            // nothing.
            if (!string.IsNullOrWhiteSpace(item.Unit))
            {

                string str = item.Unit;
                if (str.StartsWith("0.1"))
                {
                    string str_unit = str.Remove(0, 3).Trim();
                    item.Unit = str_unit;
                    item.MaxValue = item.MaxValue / 10.0;

                    if (ToDouble(item.DefaultValue) > 0)
                        item.DefaultValue = ToDouble(item.DefaultValue) / 10.0;

                }
            }
        }
        /// <summary>
        /// 设置MtdValues
        /// </summary>
        /// <param name="byteSignal"></param>
        private void SetMtdValue(dynamic byteSignal)
        {
            // Adds an entry only if none has the same name with a parameter named by the address
            // name. The new entry holds the default value plus a second parameter set to false.
            if (!mtdValues.List.Any(e => e.Name == byteSignal.Description && e.Params.Any(f => f.Name == byteSignal.addressName)))
            {
                MtdValue mtdValue = new MtdValue
                {
                    Name = byteSignal.Description,
                    Params = new List<MtdValue.ParamValue>() {
                        new MtdValue.ParamValue
                        {
                            Name=byteSignal.addressName,
                            Value=byteSignal.DefaultValue
                        },
                        new MtdValue.ParamValue
                        {
                            Name="开关状态",
                            Value=false
                        }
                }

                };
                mtdValues.List.Add(mtdValue);
            }
        }
        /// <summary>
        /// 设置视图项
        /// </summary>
        /// <param name="byteSignal"></param>
        private void SetViewItem(dynamic byteSignal)
        {
            // Creates five entries per signal: a label showing the unit; a checkbox with the
            // description as text, checked and disabled; and a bound text control whose subname is
            // the unit. Control names join a prefix with the address name, and ViewListAdd and
            // BindListAdd drop duplicates of control name and name.
            ViewItem viewItem = new ViewItem()
            {
                ctrlname = "label" + byteSignal.addressName,
                element = "Text",
                name = byteSignal.Description
            };
            viewItem.mString = byteSignal.Unit;
            ViewListAdd(viewItem);

            viewItem = new ViewItem()
            {
                ctrlname = "checkAS3016" + byteSignal.addressName,
                element = "Text",
                name = byteSignal.Description
            };
            viewItem.mString = byteSignal.Description;
            ViewListAdd(viewItem);

            viewItem = new ViewItem()
            {
                ctrlname = "checkAS3016" + byteSignal.addressName,
                element = "Checked",
                name = byteSignal.Description
            };
            viewItem.mString = "true";
            ViewListAdd(viewItem);

            viewItem = new ViewItem()
            {
                ctrlname = "checkAS3016" + byteSignal.addressName,
                element = "Enable",
                name = byteSignal.Description
            };
            viewItem.mString = "false";
            ViewListAdd(viewItem);

            viewItem = new ViewItem()
            {
                ctrlname = "AS3016" + byteSignal.addressName,
                element = "Text",
                name = byteSignal.Description
            };
            viewItem.subname = byteSignal.Unit;
            BindListAdd(viewItem);

        }
        /// <summary>
        /// 按地址名称、描述和单位设置视图项
        /// </summary>
        /// <param name="addressName"></param>
        /// <param name="description"></param>
        /// <param name="unit"></param>
        private void SetViewItem(string addressName, string description, string unit)
        {
            // Same five entries for an item that has no register signal, such as the INJ_VOL
            // volume.
            ViewItem viewItem = new ViewItem()
            {
                ctrlname = "label" + addressName,
                element = "Text",
                name = description
            };
            viewItem.mString = unit;
            ViewListAdd(viewItem);

            viewItem = new ViewItem()
            {
                ctrlname = "checkAS3016" + addressName,
                element = "Text",
                name = description
            };
            viewItem.mString = description;
            ViewListAdd(viewItem);

            viewItem = new ViewItem()
            {
                ctrlname = "checkAS3016" + addressName,
                element = "Checked",
                name = description
            };
            viewItem.mString = "true";
            ViewListAdd(viewItem);

            viewItem = new ViewItem()
            {
                ctrlname = "checkAS3016" + addressName,
                element = "Enable",
                name = description
            };
            viewItem.mString = "false";
            ViewListAdd(viewItem);

            viewItem = new ViewItem()
            {
                ctrlname = "AS3016" + addressName,
                element = "Text",
                name = description
            };
            viewItem.subname = unit;
            BindListAdd(viewItem);
        }
        /// <summary>
        /// Control names here end with "(id)", keeping the controls of several samplers apart in
        /// one view.
        /// </summary>
        private void SetViewItem(dynamic byteSignal, int id)
        {
            ViewItem viewItem = new ViewItem()
            {
                ctrlname = $"label{byteSignal.addressName}({id})",
                element = "Text",
                name = byteSignal.Description
            };
            viewItem.mString = byteSignal.Unit;
            ViewListAdd(viewItem);

            viewItem = new ViewItem()
            {
                ctrlname = $"checkAS3016{byteSignal.addressName}({id})",
                element = "Text",
                name = byteSignal.Description
            };
            viewItem.mString = byteSignal.Description;
            ViewListAdd(viewItem);

            viewItem = new ViewItem()
            {
                ctrlname = $"checkAS3016{byteSignal.addressName}({id})",
                element = "Checked",
                name = byteSignal.Description
            };
            viewItem.mString = "true";
            ViewListAdd(viewItem);

            viewItem = new ViewItem()
            {
                ctrlname = $"checkAS3016{byteSignal.addressName}({id})",
                element = "Enable",
                name = byteSignal.Description
            };
            viewItem.mString = "false";
            ViewListAdd(viewItem);

            viewItem = new ViewItem()
            {
                ctrlname = $"AS3016{byteSignal.addressName}({id})",
                element = "Text",
                name = byteSignal.Description
            };
            viewItem.subname = byteSignal.Unit;
            BindListAdd(viewItem);
        }

        /// <summary>
        /// 视图MtdView.ViewList列表添加.
        /// </summary>
        /// <param name="viewItem"></param>
        /// <returns></returns>
        private bool ViewListAdd(ViewItem viewItem)
        {
            // Returns false and adds nothing when an entry with the same control name and name
            // already exists, so repeated initialization does not duplicate view rows.
            if (MtdView.ViewList.Any(e => e.ctrlname == viewItem.ctrlname && e.name == viewItem.name) == false)
            {
                MtdView.ViewList.Add(viewItem);
                return true;
            }
            return false;
        }
        /// <summary>
        /// 视图MtdView.BindList列表添加.
        /// </summary>
        /// <param name="viewItem"></param>
        /// <returns></returns>
        private bool BindListAdd(ViewItem viewItem)
        {
            // Same duplicate rule for the bound controls.
            if (MtdView.BindList.Any(e => e.ctrlname == viewItem.ctrlname && e.name == viewItem.name) == false)
            {
                MtdView.BindList.Add(viewItem);
                return true;
            }
            return false;
        }
        /// <summary>
        /// 串口读取.
        /// </summary>
        /// <param name="address"></param>
        /// <param name="Length"></param>
        /// <returns></returns>
        private byte[] _Read(int address, Int16 Length)
        {
            // Frames a read of Length registers at address for the configured ID and returns
            // whatever reply Result gives; callers do the checking.
            var data = aS3016Packet.mergeRead(aS3016Configs.aS3016SysCfg.ID, (Int16)address, Length);
            return aS3016SerialPort.Result(data);
        }
        /// <summary>
        /// Same read addressed to an explicit ID, as used for the disc.
        /// </summary>
        private byte[] _Read(int address, Int16 Length, int ID)
        {
            var data = aS3016Packet.mergeRead(ID, (Int16)address, Length);
            return aS3016SerialPort.Result(data);
        }
        private byte[] _SetValue(Int16 _address, byte[] data)
        {
            // Frames a write of the given bytes for the configured ID; the reply is checked by the
            // SetValue callers.
            var byte_data = aS3016Packet.mergeWrite(aS3016Configs.aS3016SysCfg.ID, _address, data);
            return aS3016SerialPort.Result(byte_data);
        }
        /// <summary>
        /// Same write addressed to an explicit ID.
        /// </summary>
        private byte[] _SetValue(Int16 _address, byte[] data, int ID)
        {
            var byte_data = aS3016Packet.mergeWrite(ID, _address, data);
            return aS3016SerialPort.Result(byte_data);
        }
        /// <summary>
        /// 串口写入
        /// </summary>
        /// <param name="address"></param>
        /// <param name="_value"></param>
        /// <param name="attempt"></param>
        /// <returns></returns>
        public bool SetValue(int address, object _value, int attempt = 5)
        {
            // Sends the value as one 16-bit register. Convert.ToInt16 rounds fractions to the
            // nearest integer, ties to even, and throws OverflowException outside -32768 to 32767.
            // Reversing the BitConverter bytes puts the high byte first on a little-endian host.
            // Example: 300 (0x012C) is sent as 01 2C.
            int count = 0;
            do
            {
                byte[] data = BitConverter.GetBytes(Convert.ToInt16(_value));
                Array.Reverse(data);
                var _result = _SetValue((Int16)address, data);
                if (aS3016Packet.DataCheck(_result))
                {
                    return true;
                }
                Log.Error($"校验失败{count.ToString()}次,当前地址:{address.ToString()},当前值{_value.ToString()},响应结果:{BitConverter.ToString(_result)}");
                // count is still 0 on the first failure, so the delays run 0, 100, 200 ms and so
                // on; five attempts sleep at most 1 s in total.
                Thread.Sleep(count * 100);
                count += 1;
            } while (count < attempt);
            return false;
        }

        /// <summary>
        /// Same as above but addressed to the given ID.
        /// </summary>
        public bool SetValue(int ID, int address, object _value, int attempt = 5)
        {
            int count = 0;
            do
            {
                byte[] data = BitConverter.GetBytes(Convert.ToInt16(_value));
                Array.Reverse(data);
                var _result = _SetValue((Int16)address, data, ID);
                if (aS3016Packet.DataCheck(_result))
                {
                    return true;
                }
                Log.Error($"校验失败{count.ToString()}次,当前地址:{address.ToString()},当前值{_value.ToString()},响应结果:{BitConverter.ToString(_result)}");
                Thread.Sleep(count * 100);
                count += 1;
            } while (count < attempt);
            return false;
        }
        /// <summary>
        /// 有时候实际值和设置值不同,需要进行尝试设置100次数,百位盘D80,D81
        /// </summary>
        public bool SetValue(int address, int _value, int attempt = 5)
        {
            // count is raised before the send here, so failures sleep 100, 200, 300 ms and so on,
            // and the log counts from 1. Five attempts sleep at most 1.5 s in total.
            int count = 0;
            do
            {

                count += 1;
                byte[] data = BitConverter.GetBytes(Convert.ToInt16(_value));
                Array.Reverse(data);
                var _result = _SetValue((Int16)address, data);
                if (aS3016Packet.DataCheck(_result))
                {
                    return true;
                }
                Log.Error($"校验失败{count.ToString()}次,当前地址:{address.ToString()},当前值{_value.ToString()},响应结果:{BitConverter.ToString(_result)}");
                Thread.Sleep(count * 100);
            } while (count < attempt);
            return false;
        }
        public bool SetValue(int ID, int address, int _value, int attempt = 5)
        {
            int count = 0;
            do
            {
                count += 1;
                byte[] data = BitConverter.GetBytes(Convert.ToInt16(_value));
                Array.Reverse(data);
                var _result = _SetValue((Int16)address, data, ID);
                if (aS3016Packet.DataCheck(_result))
                {
                    // Disc position registers 80 and 81 are read back and accepted only when the
                    // stored value equals the one sent. A mismatch is logged and retried at once,
                    // while a rejected reply first waits count × 100 ms.
                    if (address == 80 || address == 81)
                    {
                        var SignalStatus = new ByteSignal { address = address, Value = -1 };
                        ReadOnSignal(SignalStatus, ID);
                        if (ToInt32(SignalStatus.Value) == _value)
                        {
                            return true;
                        }
                        else
                        {
                            Log.Error($"指令下发成功,返回值校验通过,当前地址:{address.ToString()},当前值{_value.ToString()},响应结果:{BitConverter.ToString(_result)},读取地址:{SignalStatus.address.ToString()},读取值{SignalStatus.Value.ToString()}");

                        }
                    }
                    else
                    {
                        return true;
                    }

                }
                else
                {
                    Log.Error($"校验失败{count.ToString()}次,当前地址:{address.ToString()},当前值{_value.ToString()},响应结果:{BitConverter.ToString(_result)}");
                    Thread.Sleep(count * 100);
                }

            } while (count < attempt);
            return false;
        }

        public void ValueUp(dynamic _byteSignals)
        {
            // Reads each signal only while the port reports a connection; a failed read leaves
            // that signal's value as it was.
            if (_byteSignals != null && aS3016SerialPort.IsConnect)
            {
                foreach (ByteSignal item in _byteSignals)
                {
                    ReadOnSignal(item);
                }
            }
        }
        /// <summary>
        /// Same refresh addressed to an explicit ID.
        /// </summary>
        public void ValueUp(dynamic _byteSignals, int ID)
        {
            if (_byteSignals != null && aS3016SerialPort.IsConnect)
            {
                foreach (ByteSignal item in _byteSignals)
                {
                    ReadOnSignal(item, ID);
                }
            }
        }
        /// <summary>
        /// 根据寄存器写入属性信息中,获取校验后的对应的参数值,因为不同的寄存器位值的被的,对应的值不一样.
        /// </summary>
        /// <param name="item"></param>
        public void ReadOnSignal(ByteSignal item)
        {
            // Reads one register. On success, Values decodes the reply and Value picks the result
            // stored in item.Value. On failure Value is left as it was, which is why callers
            // preset it to -1 to detect a lost reply.
            byte[] address_value = null;
            var _result = Read(item.address, 1, ref address_value);
            if (_result)
            {
                var values = aS3016Packet.Values(address_value);
                item.Value = aS3016Packet.Value(values);
            }
        }
        public void ReadOnSignal(ByteSignal item, int ID)
        {
            byte[] address_value = null;
            var _result = Read(ID, item.address, 1, ref address_value);
            if (_result)
            {
                var values = aS3016Packet.Values(address_value);
                item.Value = aS3016Packet.Value(values);
            }
        }
        /// <summary>
        /// 实现参数校验,实现最大多重试次数:attempt
        /// </summary>
        /// <param name="address">参数地址</param>
        /// <param name="Length">参数长度,有些参数地址存放多个字节,用实际转化的字节长度,大部分为1,除了读取序列号大于1</param>
        /// <param name="_result">返回参数,返回结果值.</param>
        /// <param name="attempt">重新试试的次数</param>
        /// <returns></returns>
        public bool Read(int address, Int16 Length, ref byte[] _result, int attempt = 3)
        {
            // Up to attempt tries, 10 ms apart; _result holds the last reply even when false is
            // returned. Example: attempt 3 takes at most three exchanges and 30 ms of sleeping.
            int count = 0;
            do
            {
                _result = _Read(address, Length);
                if (aS3016Packet.DataCheck(_result))
                {
                    return true;
                }
                Thread.Sleep(10);
                count += 1;

            } while (count < attempt);
            return false;
        }
        /// <summary>
        /// Same retry loop for a register read from the given ID.
        /// </summary>
        public bool Read(int ID, int address, Int16 Length, ref byte[] _result, int attempt = 3)
        {
            int count = 0;
            do
            {
                _result = _Read(address, Length, ID);
                if (aS3016Packet.DataCheck(_result))
                {
                    return true;
                }
                Thread.Sleep(10);
                count += 1;

            } while (count < attempt);
            return false;
        }

    }
}
