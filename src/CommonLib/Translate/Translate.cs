using System.Collections.Generic;

namespace CommonLib.Translate
{
    /// <summary>
    /// Display text for the configuration's column names; a name with no text comes back as is.
    /// </summary>
    public class Translate
    {
        private static readonly Dictionary<string, string> dicText = new Dictionary<string, string>()
        {
            { "Index", "序号" },
            { "LanIP", "IP地址" },
            { "MAC", "MAC地址" },
            { "SystemID", "系统ID" },
            { "NetMask", "子网掩码" },
            { "NetGate", "网关" },
            { "Version", "版本" },
            { "CompileTime", "编译时间" },
            { "LB", "类别" },
            { "LocalPCName", "本机网卡IP" },
            { "CPUID", "CPU编号" },
        };

        public string GetTranslate(string name)
        {
            string text;
            return dicText.TryGetValue(name, out text) ? text : name;
        }
    }
}
