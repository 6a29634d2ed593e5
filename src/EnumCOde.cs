/*
 * Holds two enumerations numbered 1–5: commands for reset, sequence start, stop, inlet height and
 * vial height, and protocol error codes.
 */
namespace PelteTor.Modules
{
    public class EnumCOde
    {
        public enum CommandCode
        {
            仪器复位命令=1,
            开始序列命令=2,
            停止命令=3,
            进样口高度命令=4,
            样品瓶高度命令=5,
        }

        public enum ErrorCode
        {
            功能码错误 = 1,
            帧格式错误 = 2,
            帧校验错误 = 3,
            查询地址范围错误 =4,
            命令错误=5
        }

    }
}
