/*
 * Defines the numeric command identifiers and status codes for the AS3016 autosampler. Each member
 * has a Description attribute that holds its Chinese display text, and each number is set
 * explicitly.
 */
using System.Collections.Concurrent;
using System.ComponentModel;

namespace PelteTor.Modules
{
    /// <summary>
    /// Command values are not contiguous: 4 and 5 are skipped, and Location is 6.
    /// </summary>
    public enum AS3016CmdID
    {
        [Description("进样器复位")]
        Reset = 1,
        [Description("进样器运行")]
        Run = 2,
        [Description("进样器停止")]
        Stop = 3,
        [Description("定位样品盘到百位盘抓瓶位置")]
        Location = 6
    }

    /// <summary>
    /// Status values run contiguously from 0 to 9.
    /// </summary>
    public enum AS3016StatusID
    {
        [Description("停止")]
        Stopped = 0,
        [Description("洗针-前")]
        PreWash = 1,
        [Description("洗针-后")]
        PostWash = 2,
        [Description("分析等待")]
        WaitAnalyzed = 3,
        [Description("样品等待")]
        WaitSample = 4,
        [Description("抽取样品")]
        Sampling = 5,
        [Description("进样")]
        Inject = 6,
        [Description("仪器复位")]
        Reset = 7,
        [Description("进样口深度")]
        InjectDepth=8,
        [Description("样品瓶深度")]
        BottleDepth=9  
    }
}
