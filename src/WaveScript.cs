/*
 * Turns a comma-separated pin parameter string into a list of voltage steps with timing, fits them
 * to a period, checks their total time and turns them into chart points. GetWaveScriptList chooses
 * a parser by field count: the newer layout holds eight voltage/time pairs plus a loop start, end
 * and count, and the older one builds at most three steps. The newer path normalises tokens,
 * decodes the pairs, drops zero-length steps while shifting the loop bounds, then pads the list to
 * fill the period. It packs the loop bounds into roundStep, which GetPointFromWaveList unpacks
 * together with LoopCnt to lay the steps along the x axis, clipped at the period.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms.DataVisualization.Charting;
using System.Windows.Forms;

namespace PGDRIVER2DLL
{
    public class WaveScript
    {
        public float Voltage = 0f;
        public float RunTime = 0f;
        public enum VoltageType
        {
            VolNormal = 0,
            VolHead,
            VolEnd
        };

        /// <summary>
        /// The parsers and the padding below only ever assign VolNormal; any other value comes from
        /// the three-argument constructor or a direct write.
        /// </summary>
        public VoltageType volType = VoltageType.VolNormal;
        public float DownVoltage = 0f;
        public UInt32 DownCount = 0;

        public WaveScript()
        {
            RunTime = 0f;
            Voltage = 0f;
            volType = WaveScript.VoltageType.VolNormal;
        }

        public WaveScript(float Voltage, float RunTime, WaveScript.VoltageType volType = WaveScript.VoltageType.VolNormal)
        {
            this.RunTime = RunTime;
            this.Voltage = Voltage;
            this.volType = volType;
        }
        /// <summary>
        /// Sums the step times, each rounded to two decimals, in three parts: steps before the
        /// loop, the loop body times LoopCnt, and the steps after it. It accepts a total within
        /// 0.002 of the period, or a total of exactly zero.
        /// </summary>
        public static bool ValidateWaveScript(List<WaveScript> wavelist, int roundStep, float period = 16665.9f, int LoopCnt = 0)
        {
            bool bValidate = false;
            int iSmallRoundStart, iSmallRoundEnd;
            // The low 16 bits give the loop start and the next 16 bits give the inclusive loop
            // end, so 0x00020001 means start 1 and end 2.
            iSmallRoundStart = roundStep & 0xffff;
            iSmallRoundEnd = (roundStep >> 16) & 0xffff;
            //get BigPeriod
            double dbPeriod = Convert.ToDouble(period.ToString());
            double PrePeriod = 0.0;
            double PostPeriod = 0.0;
            double LoopPeriod = 0.0;
            // A zero loop end or a zero loop count skips the check and reports valid.
            if (iSmallRoundEnd == 0 || LoopCnt == 0) return true;

            //[0,iSmallRoundStart-1];
            for (int i = 0; i < iSmallRoundStart; i++)
            {
                double tmpTime = Math.Round(wavelist[i].RunTime, 2);
                PrePeriod += tmpTime;
            }

            //[iSmallRoundStart,iSmallRoundEnd]
            for (int i = iSmallRoundStart; i <= iSmallRoundEnd; i++)
            {
                // An end index past the last step sums only the steps that exist.
                if (i >= wavelist.Count) break;
                double tmpTime = Math.Round(wavelist[i].RunTime, 2);
                LoopPeriod += tmpTime;
            }
            // The body counts once per loop, so body times 3 and 4 with LoopCnt 2 give 14.
            LoopPeriod *= LoopCnt;

            //[iSmallRoundEnd+1,???]
            for (int i = iSmallRoundEnd + 1; i < wavelist.Count; i++)
            {
                double tmpTime = Math.Round(wavelist[i].RunTime, 2);
                PostPeriod += tmpTime;
            }

            // Example: times 5, 3 and 4 with roundStep 0x00020001 and LoopCnt 2 give 5 + (3 + 4) *
            // 2 + 0 = 19, which is valid for a period of 19.
            double CalcTotalBigPeriod = PrePeriod + PostPeriod + LoopPeriod;
            double deps = 0.002;
            if ((Math.Abs(CalcTotalBigPeriod - dbPeriod) < deps) || CalcTotalBigPeriod == 0.0) bValidate = true;
            return bValidate;
        }

        /// <summary>
        /// Works in integer hundredths (MinTimeScale 100) so sums are exact. For example, DefPeriod
        /// 16665.9 gives Period 1666590. It has three cases: a lone zero-length step, RoundCount 0
        /// (fill the period), and an explicit RoundCount (pad any leftover).
        /// </summary>
        private static void AdjLoopCntAndListWave(int SmallRoundStart, int SmallRoundEnd, ref int RoundCount, ref  List<WaveScript> listWave, float DefPeriod)
        {
            // volStp refers to the same list object as listWave, so the helper lambdas read the
            // list that the padding below appends to.
            List<WaveScript> volStp = listWave;
            int MinTimeScale = 100;
            int PreTime, PostTime;
            int SmallCirclePeriod;
            // Convert.ToInt32 rounds to the nearest integer instead of truncating, so a scaled
            // float such as 1666589.9 does not lose a hundredth.
            int Period = Convert.ToInt32(DefPeriod * MinTimeScale);
            PreTime = 0; PostTime = 0;
            // Sums steps [0, start) in hundredths and rounds each step on its own, so the integer
            // parts add up exactly.
            Func<int, int> f_GetPreTime = (_SmallRoundStart) =>
            {
                int _PreTime = 0;
                for (int i = 0; i < _SmallRoundStart; i++)
                {
                    float _t = volStp[i].RunTime * MinTimeScale;
                    int itime = Convert.ToInt32(Math.Round(_t));
                    System.Diagnostics.Debug.WriteLine("tRunTime={0:3F},iRunTime={1}", _t, itime);

                    _PreTime += itime;
                }
                return _PreTime;
            };
            // Sums the steps after the inclusive loop end up to the list end; the sum is 0 when
            // the loop ends on the last step.
            Func<int, int> f_GetPostTime = (_SmallRoundEnd) =>
            {
                int _PostTime = 0;
                for (int i = volStp.Count, j = _SmallRoundEnd + 1; j < i; j++)
                {
                    float _t = volStp[j].RunTime * MinTimeScale;
                    int itime = Convert.ToInt32(Math.Round(_t));
                    System.Diagnostics.Debug.WriteLine("tRunTime={0:3F},iRunTime={1}", _t, itime);
                    _PostTime += itime;
                }
                return _PostTime;
            };
            // Sums the loop body with both ends inclusive; an end index past the list throws
            // ArgumentOutOfRangeException here.
            Func<int, int, int> f_GetSmallCirclePeriodTime = (_SmallRoundStart, _SmallRoundEnd) =>
            {
                int _SmallCirclePeriod = 0;
                for (int i = _SmallRoundStart; i <= _SmallRoundEnd; i++)
                {
                    float _t = volStp[i].RunTime * MinTimeScale;
                    int itime = Convert.ToInt32(Math.Round(_t));
                    System.Diagnostics.Debug.WriteLine("tRunTime={0:3F},iRunTime={1}", _t, itime);
                    _SmallCirclePeriod += itime;
                }

                return _SmallCirclePeriod;
            };
            // Integer division floors, so (1000 - 150) / 300 gives 2 whole loops; a loop body of
            // zero length throws DivideByZeroException.
            Func<int, int, int, int> f_GetRoundCount = (_Period, _preTime, _smallPeriod) =>
            {
                return (_Period - _preTime) / _smallPeriod;
            };

            // All three sums are taken before any padding is appended, so appended steps never
            // count toward them.
            PreTime = f_GetPreTime(SmallRoundStart);
            SmallCirclePeriod = f_GetSmallCirclePeriodTime(SmallRoundStart, SmallRoundEnd);
            PostTime = f_GetPostTime(SmallRoundEnd);
            int ListWaveCnt = listWave.Count();
            // CompressWaveList leaves a lone step in place even at zero length, so such a step
            // reaches this case and is stretched to one run of the whole period.
            if (ListWaveCnt == 1 && listWave[0].RunTime == 0f)
            {
                RoundCount = 1;
                listWave[0].RunTime = DefPeriod;
            }
            else if (RoundCount == 0)
            {
                // RoundCount 0 means as many whole loops as fit in the period beside the steps
                // before and after the loop.
                RoundCount = f_GetRoundCount(Period, PreTime + PostTime, SmallCirclePeriod);
                if (SmallRoundEnd >= ListWaveCnt) throw (new Exception("SmallRoundEnd>WaveListCnt"));
                // With the numbers above and no post-loop steps, 1000 - 150 - 600 leaves 250
                // hundredths.
                int remain = Period - PreTime - PostTime - SmallCirclePeriod * RoundCount;
                // The leftover is filled by replaying the loop body in order. Each step that fits
                // whole is copied, the first one that does not fit is cut to the remaining time,
                // and the fill stops there; a leftover of 0 adds nothing. Example: body steps of
                // 1.00 and 2.00 with 250 left copy the 1.00 step, then add a 1.50 step at the
                // second step's voltage.
                for (int i = SmallRoundStart; i <= SmallRoundEnd; i++)
                {
                    float _t = listWave[i].RunTime * MinTimeScale;
                    int itime = Convert.ToInt32(Math.Round(_t));
                    System.Diagnostics.Debug.WriteLine("tRunTime={0:3F},iRunTime={1}", _t, itime);

                    if (remain >= itime)
                    {
                        remain -= itime;
                        listWave.Add(new WaveScript(listWave[i].Voltage,
                                             listWave[i].RunTime,
                                             WaveScript.VoltageType.VolNormal));
                    }
                    else if (remain < itime && remain > 0)
                    {
                        float newTime = remain;
                        newTime /= MinTimeScale;
                        listWave.Add(new WaveScript(listWave[i].Voltage,
                                      newTime,
                                      WaveScript.VoltageType.VolNormal));
                        remain = 0;
                        break;
                    }
                    else
                        break;
                }
            }
            else
            {
                // The given count is kept. Any time left after the loops and the post-loop steps
                // is added as one step at the loop-end voltage. Example: 1000 - 100 - 300*2 = 300,
                // so a 3.00 step is appended. Nothing is added when the leftover is zero or negative.
                int remain = Period - PreTime - PostTime - SmallCirclePeriod * RoundCount;
                if (remain > 0)
                {
                    float tmpTime = remain;
                    tmpTime /= MinTimeScale;
                    listWave.Add(new WaveScript(listWave[SmallRoundEnd].Voltage,
                                      tmpTime,
                                      WaveScript.VoltageType.VolNormal));
                }
            }
        }
        /// <summary>
        /// Walks backwards so that RemoveAt does not shift indexes still to be visited, and moves
        /// the loop bounds so they keep pointing at the same steps. Example: times 5, 0, 3, 0 with
        /// a loop of 1..2 lose index 3 with no change, then lose index 1, which gives start 1 and
        /// end 1 on the step of length 3.
        /// </summary>
        private static void CompressWaveList(ref int LoopStart, ref int LoopEnd, ref List<WaveScript> listWave)
        {
            for (var i = (listWave.Count() - 1); i >= 0; i--)
            {
                // The count is checked before each removal, so the list never drops below one
                // step, even when every step has zero length.
                if (listWave.Count == 1)
                    return; //MID开关不压缩
                if (listWave[i].RunTime == 0)
                {
                    listWave.RemoveAt(i);
                    // A removal before the start shifts both bounds down; a removal inside the
                    // loop shifts only the end, because the end is inclusive.
                    if (i < LoopStart) LoopStart--;
                    if (i <= LoopEnd) LoopEnd--;
                    continue;
                }
            }
        }
        /// <summary>
        /// Compression must come first so that the padding sums and the loop indexes refer to the
        /// list without its zero-length steps.
        /// </summary>
        private static void CompressWaveList(ref int LoopStart, ref int LoopEnd, ref int LoopCount, ref List<WaveScript> listWave, float DefPeriod)
        {
            CompressWaveList(ref LoopStart, ref LoopEnd, ref listWave);
            AdjLoopCntAndListWave(LoopStart, LoopEnd, ref LoopCount, ref listWave, DefPeriod);
        }
        /// <summary>
        /// Normalises tokens in place: 'cycle' in any letter case becomes the period's text, and an
        /// empty field or a capital letter O becomes 0.
        /// </summary>
        private static void ReplaceStringSymbol(ref string[] strWave, float DefPeriod)
        {
            for (int i = 0; i < strWave.Count(); i++)
            {
                if (strWave[i].ToLower() == "cycle")
                    strWave[i] = DefPeriod.ToString();
                if (strWave[i] == "")
                    strWave[i] = "0";
                if (strWave[i] == "O")
                    strWave[i] = "0";
            }
        }
        /// <summary>
        /// Step i takes columns StartCol + 2i and StartCol + 2i + 1. With StepCnt 8 and StartCol 2
        /// that is columns 2 to 17, and at least 19 fields are required or it throws.
        /// Convert.ToSingle parses with the current culture, so the decimal separator must match
        /// it.
        /// </summary>
        private static List<WaveScript> DecodeStrWave2ScriptList(int StepCnt, int StartCol, string[] strWave)
        {
            List<WaveScript> retWave = new List<WaveScript>(StepCnt);
            if (strWave.Count() > StepCnt * 2 + StartCol)
            {
                for (int i = 0; i < StepCnt; i++)
                {
                    WaveScript waveItem = new WaveScript();
                    int iCol0 = i * 2 + StartCol + 0;
                    int iCol1 = i * 2 + StartCol + 1;
                    waveItem.Voltage = Convert.ToSingle(strWave[iCol0]);
                    waveItem.RunTime = Convert.ToSingle(strWave[iCol1]);
                    retWave.Add(waveItem);
                }
            }
            else
            {
                throw (new Exception($"{String.Join(",", strWave)}无法被解析"));
            }
            return retWave;
        }
        /// <summary>
        /// Uses a fixed layout: pairs in columns 2 to 17, loop start and end in 18 and 19 as
        /// 1-based step numbers, and the loop count in 20. Example: start 2 and end 3 become
        /// indexes 1 and 2, which pack to (2 &lt;&lt; 8) + 1 = 513.
        /// </summary>
        private static List<WaveScript> GetNewWaveScriptList(out int StepCnt, out int roundStep, out int LoopCount, string pattern_Pin_param, float DefPeriod)
        {
            int StartCol, RoundStart, RoundEnd, RoundCount;
            StartCol = 2;
            RoundStart = 18;
            RoundEnd = 19;
            RoundCount = 20;
            StepCnt = 0x8;
            roundStep = 0;
            string[] strWave;
            List<WaveScript> retWaveList;
            strWave = pattern_Pin_param.Split(',');
            retWaveList = new List<WaveScript>(StepCnt);
            try
            {
                ReplaceStringSymbol(ref strWave, DefPeriod);
                retWaveList = DecodeStrWave2ScriptList(StepCnt, StartCol, strWave);
                int LoopStart = 0, LoopEnd = 0;
                LoopCount = 0;
                {
                    // A string with 19 or 20 fields passes decoding but fails here with an
                    // IndexOutOfRangeException, which the catch shows and rethrows.
                    LoopStart = Convert.ToInt32(strWave[RoundStart]) - 1;
                    LoopEnd = Convert.ToInt32(strWave[RoundEnd]) - 1;
                    LoopCount = Convert.ToInt32(strWave[RoundCount]);
                }
                CompressWaveList(ref LoopStart, ref LoopEnd, ref LoopCount, ref retWaveList, DefPeriod);
                // Each bound gets 8 bits, matching the 0xFF masks that GetPointFromWaveList uses
                // to unpack them.
                roundStep = (LoopEnd << 8) + LoopStart;
                StepCnt = retWaveList.Count;

                // The text built here only goes to the debug output.
                string waveForm = pattern_Pin_param + "\t输出信号:\t:\n";
                for (int j = 0; j < StepCnt; j++)
                {
                    waveForm += "电压" + retWaveList[j].Voltage + ",时间" + retWaveList[j].RunTime + ",";
                }
                waveForm += $"跳转起始点{LoopStart},结束点{LoopEnd},跳转次数{LoopCount}";
                System.Diagnostics.Debug.WriteLine(waveForm + "RoundStep={0}\t", roundStep);
            }
            catch (Exception err)
            {
                roundStep = 0;
                MessageBox.Show(string.Format("{0}  {1} {2}", pattern_Pin_param, err.Message, err.StackTrace));
                throw;
            }
            return retWaveList;
        }
        /// <summary>
        /// Builds three steps from fields 2 to 7. Step 0 uses field 3's voltage for the field 4
        /// time, step 1 lasts the field 5 time, and step 2 lasts field 6 minus field 5. Field 7 set
        /// to 'true' swaps which of fields 2 and 3 steps 1 and 2 use. Near-zero steps are then
        /// dropped, steps after one that lasts the whole period are cut, and the steps left are
        /// retimed.
        /// </summary>
        public static List<WaveScript> GetOldWaveScriptList(out int StepCnt, out int roundStep, string pattern_Pin_param, float Period)
        {
            StepCnt = 3;
            string[] strWave;
            strWave = pattern_Pin_param.Split(',');
            List<WaveScript> retWaveList = new List<WaveScript>(StepCnt);
            try
            {
                // Fewer than eight fields throw; the catch shows the error and rethrows it.
                if (strWave.GetLength(0) < 8)
                {
                    string err = string.Format("{0}数据不正确", String.Join(",", strWave));
                    throw (new Exception(err));
                }
                // An empty field 3 takes field 2's value after field 2 has been cleaned, so two
                // empty fields both become 0.
                if (strWave[2] == "O" || strWave[2] == "") { strWave[2] = "0"; }
                if (strWave[3] == "O") strWave[3] = "0";
                if (strWave[3] == "") { strWave[3] = strWave[2]; }
                string strStartTime = strWave[4];
                // Only the exact lowercase token 'cycle' is replaced here, and it becomes the
                // period's text.
                if (strStartTime == "cycle") strStartTime = Period.ToString();
                if (strStartTime == "") strStartTime = "0";
                float fStaTime = Convert.ToSingle(strStartTime);
                string strLowVol = strWave[5];
                if (strLowVol == "cycle") strLowVol = Period.ToString();
                if (strLowVol == "") strLowVol = "0";
                float fLowVol = Convert.ToSingle(strLowVol);
                string strEndTimeTime = strWave[6];
                if (strEndTimeTime == "cycle") strEndTimeTime = Period.ToString();
                if (strEndTimeTime == "") strEndTimeTime = "0";
                float fEndTime = Convert.ToSingle(strEndTimeTime);
                //--contain negative jump
                string upDown = (strWave[7]).ToLower();
                bool isNegative = false;
                if (upDown == "true")
                {
                    isNegative = true;
                }
                for (int i = 0; i < StepCnt; i++)
                {
                    WaveScript waveItem = new WaveScript();
                    retWaveList.Add(waveItem);
                }
                float fHiVol = float.Parse(strWave[3]);
                float fUpDownVol, fNegOverVol;
                if (isNegative==true)
                {
                    fUpDownVol = float.Parse(strWave[3]);
                    fNegOverVol = float.Parse(strWave[2]);
                }
                else
                {
                    fUpDownVol = float.Parse(strWave[2]);
                    fNegOverVol = float.Parse(strWave[3]);
                }
                retWaveList[0].Voltage = fHiVol;
                retWaveList[1].Voltage = fUpDownVol;
                retWaveList[2].Voltage = fNegOverVol;
                retWaveList[0].RunTime = fStaTime;
                retWaveList[1].RunTime = fLowVol;
                retWaveList[2].RunTime = fEndTime - fLowVol;



                // roundStep is 0 when the end time equals the period and 1 otherwise; the
                // comparison is float equality, so the field must parse to exactly the period.
                roundStep = (fEndTime) == Period ? 0 : 1;
                // Reverse order keeps the indexes valid while removing. Times under 0.001,
                // including negative ones such as field 6 below field 5, are dropped, but the last
                // remaining step always stays.
                for (int i = retWaveList.Count - 1; i >= 0; i--)//remove endtime=0
                {
                    if (retWaveList[i].RunTime < 0.001)
                        if (retWaveList.Count != 1) retWaveList.Remove(retWaveList[i]);
                }
                // A step lasting exactly the period leaves no time for later steps, so those are
                // removed.
                for (int i = 0; i < retWaveList.Count; i++)
                {
                    if (retWaveList[i].RunTime == Period)
                    {
                        for (int j = retWaveList.Count - 1; j > i; j--)
                        {
                            retWaveList.Remove(retWaveList[j]);
                        }
                    }
                }
                // With fewer than three steps, roundStep is cleared.
                if (retWaveList.Count < 3)
                    roundStep = 0;

                // Example: fields 0, 5, 100, 200, 1000 with period 1000 give steps of 5V for 100,
                // 0V for 200 and 5V for 800; the last step is then cut to 700, so the total is
                // 1000.
                if (retWaveList.Count == 3 && fEndTime == Period)
                {
                    retWaveList[2].RunTime = fEndTime - fLowVol - fStaTime;
                    if (retWaveList[2].RunTime < 0.001)
                    { retWaveList.Remove(retWaveList[2]); }
                }
                // With two steps, the second is resized so that both end at field 6's time.
                if (retWaveList.Count == 2)
                    retWaveList[1].RunTime = fEndTime - retWaveList[0].RunTime;
                // A single step lasts the whole period.
                if (retWaveList.Count == 1)
                    retWaveList[0].RunTime = Period;

                StepCnt = retWaveList.Count;
            }
            catch (Exception err)
            {
                roundStep = 0;
                MessageBox.Show(pattern_Pin_param + err.Message);
                throw;
            }
            return retWaveList;
        }
        /// <summary>
        /// More than ten fields select the newer layout; the older layout has no loop count, so
        /// LoopCount is reported as 0.
        /// </summary>
        public static List<WaveScript> GetWaveScriptList(out int StepCnt, out int roundStep, out int LoopCount, string pattern_Pin_param, float Period)
        {
            string[] strWave;
            strWave = pattern_Pin_param.Split(',');
            if (strWave.Count() > 10) //old is 8;
            {
                return GetNewWaveScriptList(out StepCnt, out roundStep, out LoopCount, pattern_Pin_param, Period);
            }
            else
            {
                LoopCount = 0;
                return GetOldWaveScriptList(out StepCnt, out roundStep, pattern_Pin_param, Period);
            }
        }

        /// <summary>
        /// Builds chart points starting at (0,0), then a start point and an end point per step at
        /// that step's voltage, so each step draws flat. The low byte of roundStep is the loop
        /// start and the next byte is the inclusive loop end. Steps before the loop run once, the
        /// body runs LoopCnt times, and the rest run once. Every pass stops once x reaches the
        /// period; a negative RunTime ends the drawing there.
        /// </summary>
        public static void GetPointFromWaveList(List<WaveScript> wavelist, int roundStep, ref List<DataPoint> points, float period = 16665.9f, int LoopCnt = 0)
        {
            double x = 0, y = 0;
            int i;

            points.Clear();

            {//20K like  1MFFH*0.01ms
                points.Capacity = 20000;
            }

            int ilistCnt;
            ilistCnt = wavelist.Count;
            if (ilistCnt != 1)
            {
                x = 0; y = 0;

                i = 0;
                int iStepIndexStart, iStepIndexRound;
                iStepIndexStart = roundStep & 0xFF;
                iStepIndexRound = (roundStep >> 8) & 0xFF;
                // A LoopCnt of 0 is read as ten million loops, so the body repeats until the
                // period clips it.
                if (LoopCnt == 0) LoopCnt = 10000000;
                // An end byte of 0 makes the body run from the start to the list end, and the
                // final call then adds nothing because it starts past the list.
                if (iStepIndexRound == 0)
                    iStepIndexRound = wavelist.Count;

                x = 0; y = 0;

                DataPoint point;
                point = new DataPoint(x, y);
                points.Add(point);
                System.Diagnostics.Debug.WriteLine("坐标原点," + point.XValue.ToString() + "," + point.YValues[0].ToString());

                bool bBreak = false;
                DataPoint[] pointArr = null;
                // Each call continues from the x left by the previous call, so the three parts lie
                // end to end.
                pointArr = GetDataPoints(wavelist, 0, iStepIndexStart, ref x, 1, period, ref bBreak);
                points.AddRange(pointArr);
                if (x < period && bBreak == false)
                {
                    // Example: steps (5V,2) and (0V,1) with roundStep 0, LoopCnt 0 and period 7
                    // repeat the body through x 2, 3, 5 and 6, then clip to 7 during the fifth
                    // step.
                    pointArr = GetDataPoints(wavelist, iStepIndexStart, iStepIndexRound + 1, ref x, LoopCnt, period, ref bBreak);
                    points.AddRange(pointArr);
                }
                if (x < period && bBreak == false)
                {
                    pointArr = GetDataPoints(wavelist, iStepIndexRound + 1, wavelist.Count, ref x, 1, period, ref bBreak);

                    points.AddRange(pointArr);
                }
                // If the steps end before the period, one last point at the final step's voltage
                // extends the line to the period.
                if (x < period && bBreak == false)
                {
                    x = period;
                    double vol = wavelist[wavelist.Count - 1].Voltage;
                    point = new DataPoint(x, vol);
                    points.Add(point);
                }
            }
            else
            {
                // A single step is drawn flat at its voltage from x 0 to the period; roundStep,
                // LoopCnt and its RunTime are not used.
                x = 0; y = 0;

                DataPoint point;
                point = new DataPoint(x, y);
                points.Add(point);
                System.Diagnostics.Debug.WriteLine("坐标原点," + point.XValue.ToString() + "," + point.YValues[0].ToString());
                y = wavelist[0].Voltage;
                i = 0;
                for (; i < 2; i++)
                {
                    x = period * i;
                    point = new DataPoint(x, y);
                    points.Add(point);
                    System.Diagnostics.Debug.WriteLine("坐标点," + point.XValue.ToString() + "," + point.YValues[0].ToString());
                }
            }
        }

        /// <summary>
        /// Appends two points per step in [start, End), repeated CycleCnt times, and advances x
        /// through the ref. It stops at the list end, at a negative RunTime (keeping only that
        /// step's start point and setting bBreak), or once x reaches the period, where x is
        /// clipped. Example: steps (5V,2) and (0V,3) with period 4 give (0,5), (2,5), (2,0), (4,0).
        /// </summary>
        private static DataPoint[] GetDataPoints(List<WaveScript> wavelist, int start, int End, ref double x, int CycleCnt, float period, ref bool bBreak)
        {
            // 50000 only sets the initial capacity; the list grows past it if more points are
            // made.
            List<DataPoint> pointList = new List<DataPoint>(50000);
            DataPoint point = null;
            float vol = 0;
            // A CycleCnt of 0 means ten million passes here as well.
            if (CycleCnt == 0) CycleCnt = 10000000;
            if (start == End) return pointList.ToArray();//通常合成Echo专用波形

            for (int j = 0; j < CycleCnt; j++)
            {
                for (int i = start; i < End; i++)
                {
                    // An End past the list ends only the current pass; later passes still run.
                    if (i == wavelist.Count())
                        break;
                    vol = wavelist[i].Voltage;
                    point = new DataPoint(x, vol);
                    System.Diagnostics.Debug.WriteLine("坐标点," + point.XValue.ToString("F5") + "," + point.YValues[0].ToString("F5"));
                    pointList.Add(point);
                    if (wavelist[i].RunTime < 0)
                    {
                        bBreak = true;
                        return pointList.ToArray();
                    }
                    x = x + wavelist[i].RunTime;
                    // x is clipped so that no point lies beyond the period, and this step's end
                    // point lands exactly on it.
                    if (x > period)
                    {
                        x = period;
                    }
                    point = new DataPoint(x, vol);
                    System.Diagnostics.Debug.WriteLine("坐标点," + point.XValue.ToString("F5") + "," + point.YValues[0].ToString("F5"));
                    pointList.Add(point);
                    if (x >= period)
                    {
                        return pointList.ToArray();
                    }
                }
            }
            return pointList.ToArray();
        }
    }
}
