// Stand-in for the host's SDK (PelteTor.Common): only the members the AS3016 module calls.
using System;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Xml.Serialization;

namespace PelteTor.Common
{
    /// <summary>
    /// A delegate whose second parameter is passed by reference.
    /// </summary>
    public delegate TResult FuncEx<T1, T2, TResult>(T1 arg1, ref T2 arg2);

    /// <summary>
    /// XML configuration files and deep copies, both through XmlSerializer.
    /// </summary>
    public static class mConfig
    {
        /// <summary>
        /// Reads the file; null when it does not exist.
        /// </summary>
        public static T XmlRead<T>(string path) where T : class
        {
            if (!File.Exists(path))
            {
                return null;
            }
            using var stream = File.OpenRead(path);
            return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
        }

        public static void XmlWrite<T>(string path, T obj)
        {
            using var stream = File.Create(path);
            new XmlSerializer(typeof(T)).Serialize(stream, obj);
        }

        public static T Clone<T>(T obj)
        {
            var serializer = new XmlSerializer(typeof(T));
            using var stream = new MemoryStream();
            serializer.Serialize(stream, obj);
            stream.Position = 0;
            return (T)serializer.Deserialize(stream);
        }
    }

    public static class AConvert
    {
        public static int ToInt32(object value) => Convert.ToInt32(value);

        public static bool ToBoolean(object value) => Convert.ToBoolean(value);
    }

    public static class EnumExtensions
    {
        /// <summary>
        /// The [Description] text of an enum value (its name when it has none), translated by the
        /// localizer unless <paramref name="original"/> is set or no localizer is given.
        /// </summary>
        public static string GetDescription(this Enum value, PelteTorLocalizer localizer, bool original)
        {
            var name = value.ToString();
            var text = value.GetType().GetField(name)?.GetCustomAttribute<DescriptionAttribute>()?.Description ?? name;
            return original || localizer == null ? text : localizer[text];
        }
    }

    /// <summary>
    /// The host's translations; there is no translation table here, so every text stays as given.
    /// </summary>
    public class PelteTorLocalizer
    {
        public static string CurrentLanguage { get; set; } = "zh-CN";

        public PelteTorLocalizer(string name, string language)
        {
        }

        public string this[string text] => text;
    }
}
