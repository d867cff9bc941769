/*
 * Holds where the device settings file lives, plus two helper types. XMLFileName falls back to the
 * entry program's path with an .XML extension until a path is assigned, and LoadConfig and the
 * shorter SaveConfig overload both use it. enumNetInfo picks which network register EditNetInfo
 * writes. dtNetwork is a table whose column names and types are paired by position.
 */
using System;
using System.Data;
using System.Linq;
using System.Net.Sockets;

using System.IO;
using System.Diagnostics;
using System.Windows.Forms;


namespace PGDRIVER2DLL
{
    public partial class CBrimerioDevice
    {
        public uInstrument Instrument = new uInstrument();

        private string mXMLFileName = string.Empty;

        public string XMLFileName
        {
            get
            {
                string ModuleFile = System.Reflection.Assembly.GetEntryAssembly().Location;// 返回当前运行程序的文件
                string XMLFileName = string.Empty;

                if (mXMLFileName == string.Empty)
                {
                   // For example, an entry program Tool.exe gives Tool.XML in the same folder.
                   // Assigning an empty string brings back this default.
                   XMLFileName= Path.ChangeExtension(ModuleFile, ".XML");
                }
                else
                {
                    XMLFileName = mXMLFileName;
                }

                return XMLFileName;
            }
            set
            {
                mXMLFileName = value;
            }
        }


  
        public enum enumNetInfo
        {
            eIP,
            eMAC,
            eNetMask,
            eGateWay ,
        }
    }


    public class dtNetwork : DataTable
    {
        public string[] columns { get; private set; }
            = new string[] {"序号", "网卡适配器描述", "IP地址", "MAC", "使能选择"};
        public dtNetwork()
        {
            // Types pair with the columns array by position, so both arrays must keep the same
            // length and order: index 0 is int and index 4 is bool.
            System.Type[] types = new System.Type[] {
                                typeof(int),
                                typeof(string),
                                typeof(string),
                                typeof(string),
                                typeof(bool) };

            for (int i = 0; i < columns.Count(); i++)
            {
                this.Columns.Add(columns[i], types[i]);
            }
        }
    }
}
