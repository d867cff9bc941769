/*
 * Keeps the scanned device list and the header settings in a two-table DataSet that the network
 * code fills and the XML config methods save and load. The Head table holds one row of scan
 * settings and the Items table holds one row per device found. The lookup helpers read Items by
 * filter, by row position or by column, and they show any error in a message box before rethrowing
 * it to the caller.
 */
using System;
using System.Data;
using System.Linq;
using System.Net.Sockets;

using System.Diagnostics;
using System.Windows.Forms;

namespace PGDRIVER2DLL
{
    public partial class CBrimerioDevice
    {
        public DataSetDevcie dsDeviceConfig { get; private set; }
            = new DataSetDevcie();


        /// <summary>
        /// These are the values used before LoadConfig runs. LoadConfig overwrites all four from
        /// the first Head row, and the defaults it writes for an empty file differ: maximum ID 10
        /// and a 100 ms timeout.
        /// </summary>
        public int TargetPort = 7000;
        public byte MainBoardStartID = 0;
        public byte MainBoardMaxID = 254;
        public int DefaultTimeout = 1000;

        public bool bMultiPack = false;

        public CBrimerioDevice()
        {
        }

        public class DataSetDevcie : DataSet
        {
            public DataTable dtParam { get; private set; } = null;
            public DataTable dtItem { get; private set; } = null;
            public DataSetDevcie() : base()
            {
                // Columns are added without a type, so every column in both tables holds strings.
                // Filters elsewhere therefore compare values such as SystemID as quoted text.
                Func<string, string[], DataTable> CreateDtWithColumnName = (string tableName, string[] Columns) =>
                {
                    DataTable dt = new DataTable();
                    dt.TableName = tableName;

                    foreach (var item in Columns)
                    {
                        dt.Columns.Add(item);
                    }
                    return dt;
                };
                // Param
                string[] ParamNames = new string[] { "ItemCount", "TargetPort", "MainBoardMaxID", "MainBoardStartID", "DefaultTimeout", "SelectIP", "SelectId", "OKButton" };
                dtParam = CreateDtWithColumnName("Head", ParamNames);
                this.Tables.Add(dtParam);
                // Item
                string[] InstParamNames = new string[] {"Index","LanIP","MAC","SystemID","NetMask","NetGate","Version", "CompileTime", "LB", "LocalPCName", "CPUID" };
                dtItem = CreateDtWithColumnName("Items", InstParamNames);
                this.Tables.Add(dtItem);
            }

            /// <summary>
            /// The names must match the Items column names exactly, because GetParam and FindItem
            /// use the value's ToString as the column name. Index has no entry here.
            /// </summary>
            public enum InstParam
            {
                LanIP,
                MAC,
                SystemID,
                NetMask,
                NetGate,
                Version,
                CompileTime,
                LB,
                LocalPCName,
                CPUID,
            }

            public DataRow[] FindItem(InstParam FieldName , object Value)
            {
                DataRow[] rows =null;
                // For example, MAC with the value AA-BB gives the filter MAC='AA-BB'.
                string filter = string.Format("{0}='{1}'", FieldName, Value);
                try
                {
                     rows = dtItem.Select(filter);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message + "\n" + ex.StackTrace);
                    throw;
                }
                return rows;
                
            }
            public DataRow FindItemByIndex(int  Index)
            {
                DataRow row = null;
                try
                {
                    // Index is the zero-based row position, not the Index column, which the scan
                    // numbers from 1. Right after a scan, position 0 is the row whose Index column
                    // reads 1.
                    row = dtItem.Rows[Index];
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message + "\n" + ex.StackTrace);
                    throw;
                }
                return row;

            }

            public string GetParam(DataRow Row,InstParam paramName)
            {
                string strValue = string.Empty ;
                string colName = paramName.ToString();
                try
                {
                    // A null row gives an empty string rather than an error. So does a DBNull
                    // cell, because its ToString is empty.
                    if (Row != null)
                    {
                        strValue = Row[colName].ToString();
                    }
                   
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message + "\n" + ex.StackTrace);
                    throw;
                }
                return strValue;
            }

        }
    }
}
