/*
 * Shows live laser-cutting state as four side-by-side grids: axis positions, estimated and running
 * time, and nine process values. Update is meant to be called repeatedly and refreshes X/Y/Z
 * first, then the times and process values. On a simulated machine the process values are rebuilt
 * from the loaded NC program, using LTTData for .lst programs and the LaserPage tables otherwise.
 * A real controller supplies them through GetMachineInfo, keyed by names read from
 * MachineInfo.config. Each value TextBlock starts out holding only its unit suffix, and every
 * refresh parses that unit back out of the text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using Flux.API;
using CAMLib;
using LaserTableConfigurator;
using LaserDBPage = LaserTableConfigurator.LaserDBPage;
using CUILib;
using System.IO;

namespace Vulcan
{
    /// <summary>
    /// 计算耗时/实时刷新当前参数的面板
    /// </summary>
    public class LaserParamsPanel : DockPanel
    {
        /// <summary>
        /// 各项参数GUI控件
        /// </summary>
        List<TextBlock> mInfo = new List<TextBlock>();

        /// <summary>
        /// 预估切割时间
        /// </summary>
        TextBlock mEstimateTimeTB = new TextBlock();

        /// <summary>
        /// 实际运行时间
        /// </summary>
        TextBlock mRunningTimeTB = new TextBlock();

        /// <summary>
        /// 是否初始化了预估时间
        /// </summary>
        bool miInitTime = false;

        /// <summary>
        /// 是否是DEMO模式
        /// </summary>
        bool mIsDemo;

        /// <summary>
        /// 标签头对应p字段Name
        /// </summary>
        List<string> mPfields;

        /// <summary>
        /// DEMO模式下的喷嘴高度
        /// </summary>
        double mNozzleHeight;

        public LaserParamsPanel()
        {
            LastChildFill = false;
            HorizontalAlignment = HorizontalAlignment.Stretch;
            // Decided once here; replacing Settings.Machine later does not change which source
            // UpdateMachineInfo reads.
            mIsDemo = Settings.Machine is SimMachine;
            // LoadPFields runs before DrawTable, so its UpdateMachineInfo call only touches the
            // placeholder time TextBlocks from the field initializers and finds mInfo empty;
            // NCCode and LaserPage are also still unset.
            LoadPFields();
            DrawTable();
        }

        /// <summary>
        /// 缓存的原始数据
        /// </summary>
        public LaserDBPage LaserPage { get; set; }

        /// <summary>
        /// 当前读取的参数，手动调参时保存
        /// </summary>
        public LTTData LTTData { get; set; }

        /// <summary>
        /// NC代码相关会用到切割时间、割嘴信息（.nc）
        /// </summary>
        public NCCodeFile NCCode { get; set; }

        /// <summary>
        /// 实时更新机床坐标和参数信息
        /// </summary>
        public void Update()
        {
            // Coordinates are refreshed before the parameters, so in demo mode Z shows the
            // mNozzleHeight left by the previous tick's GetMachineParams call.
            UpdatePos();
            UpdateMachineInfo();
        }

        /// <summary>
        /// 表格式布局显示
        /// </summary>
        void DrawTable()
        {
            // Each grid takes four messages: {X,Y,Z,EstimateTime},
            // {Speed,Power,GasPressure,RunningTime}, {GasType,NozzleHeight,FocalDistance,Empty},
            // {S,T,M,Empty}. This order fixes mInfo: X, Y, Z, then the nine slots
            // UpdateMachineInfo fills by index.
            var msgs = new List<EMsg> {EMsg.X, EMsg.Y, EMsg.Z, EMsg.EstimateTime,
                EMsg.Speed, EMsg.Power, EMsg.GasPressure, EMsg.RunningTime,
                EMsg.GasType, EMsg.NozzleHeight, EMsg.FocalDistance, EMsg.Empty,
                EMsg.S, EMsg.T, EMsg.M, EMsg.Empty};

            int columnCount = 4; //列数      
            //画表格
            int remainder = 0;
            // Only whole chunks are drawn: with 16 messages, remainder runs 0, 4, 8, 12 and stops
            // at 16.
            while ((msgs.Count - remainder) >= columnCount)
            {
                var columnMsgs = msgs.GetRange(remainder, columnCount); //一列
                var grid = new Grid();
                grid.Margin = new Thickness(0, 0, 10, 0);
                grid.Width = 250;

                //添加列的定义
                for (int i = 0; i < 3; i++)
                {
                    var columnDef = new ColumnDefinition();
                    // Columns 0 (header) and 1 (divider) size to content; column 2 keeps the star
                    // width and takes the rest of the 250 width for the value.
                    if (i <= 1)
                        columnDef.Width = GridLength.Auto;

                    grid.ColumnDefinitions.Add(columnDef);
                }

                //添加行中的元素
                int row = 0;
                foreach (var columnMsg in columnMsgs)
                {
                    //是否是时间参数
                    bool isTimeParam = columnMsg == EMsg.EstimateTime ||
                        columnMsg == EMsg.RunningTime || columnMsg == EMsg.Empty;
                    var rowDef = new RowDefinition();
                    grid.RowDefinitions.Add(rowDef);

                    //文字头
                    var tb1 = new TextBlock() { Text = columnMsg.X(), TextAlignment = TextAlignment.Right, 
                        FontSize = UILib.Size17, Foreground = UILib.TextBrush };
                    Grid.SetRow(tb1, row);
                    grid.Children.Add(tb1);


                    // The value cell starts as a unit with a leading space, such as " mm"; later
                    // updates split on that space to keep the unit and put the number in front.
                    var tb2 = new TextBlock
                    {
                        Foreground = UILib.MacSettingsUnitTxt,
                        Tag = columnMsg,
                        TextAlignment = TextAlignment.Left,
                        FontSize = CUILib.UILib.Size17
                    };

                    //值后缀
                    switch (columnMsg)
                    {
                        case EMsg.NozzleHeight:
                        case EMsg.FocalDistance:
                        case EMsg.X:
                        case EMsg.Y:
                        case EMsg.Z:
                            tb2.Text = " mm";
                            break;
                        case EMsg.Speed:
                            tb2.Text = " mm/min";
                            break;
                        case EMsg.Power:
                            tb2.Text = " W";
                            break;
                        case EMsg.GasPressure:
                            tb2.Text = " bar";
                            break;
                        case EMsg.RunningTime:
                            tb2.Text = " min";
                            // The time cells are held in their own fields, replacing the
                            // placeholder TextBlocks, and never enter mInfo.
                            mRunningTimeTB = tb2;
                            break;
                        case EMsg.EstimateTime:
                            tb2.Text = " min";
                            mEstimateTimeTB = tb2;
                            break;
                        default:
                            break;
                    }

                    // Keeping the time cells and Empty fillers out of mInfo aligns indices: 0-2
                    // are X/Y/Z and 3-11 are Speed through M.
                    if (!isTimeParam)
                        mInfo.Add(tb2);

                    Grid.SetRow(tb2, row);
                    Grid.SetColumn(tb2, 2);
                    grid.Children.Add(tb2);

                    //最后一个体迭代器停止
                    if (++row >= (2 * columnMsgs.Count - 1))
                        break;

                    //水平行
                    rowDef = new RowDefinition() { Height = GridLength.Auto };
                    // Rows alternate between values and separators. With four messages, rows 0, 2,
                    // 4 and 6 hold values and rows 1, 3 and 5 hold lines; the break fires when row
                    // reaches 2*4-1 = 7, so no line follows the last value.
                    grid.RowDefinitions.Add(rowDef);
                    var line = new Line() { X1 = 0, X2 = 250, Margin = new Thickness(0, 5, 0, 0) };
                    line.Stroke = UILib.TextBrush;
                    Grid.SetRow(line, row++);
                    Grid.SetColumnSpan(line, 3);
                    grid.Children.Add(line);
                }

                //垂直列
                var line2 = new Line() { Y1 = 0, Y2 = 100, Margin = new Thickness(10, 0, 10, -10) };
                line2.Stroke = UILib.TextBrush;
                Grid.SetRowSpan(line2, grid.RowDefinitions.Count);
                Grid.SetColumn(line2, 1);
                grid.Children.Add(line2);

                Children.Add(grid);
                remainder += columnCount;
            }
        }

        /// <summary>
        /// 获取机床物理参数，在DEMO模式下需要反向映射计算效果
        /// </summary>
        /// <returns>机床参数集合（速度、功率、压力、气体种类、电容跟随距离、穿孔时间、转速、旋转方向、切割方向）</returns>
        List<double> GetMachineParams()
        {
            // A program file ending in .lst takes its values from LTTData; any other program needs
            // both LaserPage and NCCode, otherwise null leaves the display unchanged.
            bool isFromOpti = NCCode != null && System.IO.Path.GetExtension(NCCode.ProgramFile).ToLower() == ".lst";
            if (!isFromOpti)
            {
                if (LaserPage == null || NCCode == null)
                    return null;
            }

            // The controller's program state names the contour being cut; a missing state, an
            // unmatched ContourID or a None process all return null.
            var ncSegment = Settings.Machine.GetProgramState();
            if (ncSegment == null)
                return null;

            int idContour = ncSegment.ContourID; //当前切割轮廓ID
            var ncContour = NCCode.Contours.FirstOrDefault((a) => { return a.Id == idContour; });
            if (ncContour == null)
                return null;

            var ncCut = ncContour.CutMethod;
            if (ncCut.Process == ECutProcess.None)
                return null;

            // Every non-null result has nine entries: speed, power, pressure, gas type, nozzle
            // distance, focal value, the fixed 1 and 0, then 15 for corner segments or 14
            // otherwise.
            var pms = new List<double>(); //返回的机床参数

            if (isFromOpti) //外部优化切割
            {
                int gasType = -1; //气体种类
                object ioCutInfo = null;

                //大中小轮廓获得不同参数
                if (ncCut.Contour == EContourType.Large)
                    ioCutInfo = LTTData.CuttingLargeContour;
                else if (ncCut.Contour == EContourType.Medium)
                    ioCutInfo = LTTData.CuttingMediumContour;
                else if (ncCut.Contour == EContourType.Small)
                    ioCutInfo = LTTData.CuttingSmallContour;

                if (ioCutInfo == null)
                    return null;

                string[] names;

                // The four cut values follow ncCut.CutSpeed, while the gas type below follows
                // ncCut.Acceleration.
                if (ncCut.CutSpeed == ECutSpeed.Normal)
                    names = new string[] { "Speed", "LaserPower", "GasPressure", "NozzleDistance" };
                else
                    names = new string[] { "ReducedSpeed", "ReducedLaserPower", "ReducedGasPressure", "ReducedNozzleDistance" };

                foreach (var name in names)
                {
                    // Each named property is read by reflection and converted to double, giving
                    // [speed, power, pressure, nozzle distance].
                    pms.Add(Convert.ToDouble(ioCutInfo.GetType().GetProperty(name).GetValue(ioCutInfo)));
                }

                //常规,气体种类
                if (ncCut.Acceleration == EAcceleration.Normal)
                {
                    // Gas stays -1 when Acceleration is neither Normal nor Reduced, and the
                    // display shows that as Undefined.
                    gasType = (int)LTTData.GeneralCut.GasType;
                }
                //减速,气体种类
                else if (ncCut.Acceleration == EAcceleration.Reduced)
                {
                    gasType = (int)LTTData.GeneralCut.ReducedGasType;
                }

                // Speed is multiplied by 1000, e.g. 2.5 becomes 2500; inserting the gas code at
                // index 3 then moves nozzle distance to index 4.
                pms[0] *= 1000;
                pms.Insert(3, gasType);
                pms.Add(Convert.ToDouble(ioCutInfo.GetType().GetProperty("FocusLineSettingValue").GetValue(ioCutInfo)));
                pms.Add(1); //转速:1 圆 默认切圆
                pms.Add(0); //逆时针转动

                if (ncSegment.SegType == NCDrawing.ESegmentType.Corner)
                    pms.Add(15); //切割方向 垂直
                else
                    pms.Add(14);
            }
            else
            {
                bool isSpecial = ncCut.Process == ECutProcess.SpecialCutting || ncCut.Process == ECutProcess.SpecialMarking;
                // For SpecialCutting and SpecialMarking, Substring(7) drops the first seven characters of the
                // enum name to form the table prefix.
                var process = isSpecial ? ncCut.Process.ToString().Substring(7) : ncCut.Process.ToString();
                var cmTab = LaserPage.Tables.FirstOrDefault((a) =>
                    { return a.S.Name == process + ".Common"; });
                // Without a "<process>.Common" table, a nine-entry list of zeros (apart from 1 and
                // the direction code) keeps every cell filled.
                if (cmTab == null)
                    return new List<double> { 0, 0, 0, 0, 0, 0, 1, 0, ncSegment.SegType == NCDrawing.ESegmentType.Corner ? 15 : 14 };

                var fs = cmTab.S.Fields;
                // Slot 4 starts from the common table's field with id 9; First throws if the table
                // has none.
                var basicDis = fs.IndexOf(fs.First((a) => { return a.F.Id == 9; })); //电容跟随距离

                pms = new List<double> { 0, 0, 0, (int)LaserPage.GasType, cmTab.Values[basicDis], 0, 1, 0,
                    ncSegment.SegType == NCDrawing.ESegmentType.Corner ? 15 : 14 };

                //轮廓表
                string tableName = isSpecial ? process + ".Special" : $"{process}.{ncCut.Contour}.Contour";

                // The table is "<process>.Special" for special processes and otherwise
                // "<process>.<contour>.Contour", e.g. "<process>.Large.Contour". If it is absent,
                // the common values return without the override scaling.
                var tb = LaserPage.Tables.FirstOrDefault((a) =>
                    { return a.S.Name == tableName; });
                if (tb == null)
                    return pms;

                fs = tb.S.Fields;

                for (int i = 0; i < fs.Count; i++)
                {
                    var field = fs[i];
                    int index = -1;
                    switch (field.F.Id)
                    {
                        case 21: //速度
                            index = 0;
                            break;
                        case 1: //功率
                            index = 1;
                            break;
                        case 6: //压力
                            index = 2;
                            break;
                        case 5: //高度
                            index = 4;
                            break;
                        case 4: //焦点
                            index = 5;
                            break;
                        default:
                            break;
                    }

                    // Fields with ids that are not mapped leave their slot at its default value.
                    // Slot 4 keeps the nozzle-follow distance taken from the common table unless
                    // the contour table has a height field.
                    if (index != -1)
                        pms[index] = tb.Values[i];
                }

                // Override is a percentage, e.g. speed 3000 at override 80 gives 3000 * 80 / 100 =
                // 2400.
                pms[0] *= Settings.Machine.Override / 100.0; //速度倍率
                // UpdatePos shows this as Z on a simulated machine; the .lst branch never sets it.
                mNozzleHeight = pms[4];
            }

            return pms;
        }

        /// <summary>
        /// 获取机床参数P字段对照头字符
        /// </summary>
        void LoadPFields()
        {
            // Every line needs a '-'. The text between the first and second '-' is kept, so
            // "a-b-c" yields "b", and a line without '-' throws; line order sets the order of
            // names given to GetMachineInfo.
            string filepath = System.IO.Path.Combine(Lib.ProgramDataPath, "MachineInfo.config");
            mPfields = new List<string>();
            var lines = File.ReadAllLines(filepath);

            foreach (var line in lines)
            {
                var entry = line.Split('-')[1];
                mPfields.Add(entry);
            }

            UpdateMachineInfo(); //有NC文件可以先显示
        }

        /// <summary>
        /// 机床参数(速度、功率、压力、气体种类、电容跟随距离、穿孔时间、转速、旋转方向、切割方向)
        /// </summary>
        void UpdateMachineInfo()
        {
            // The estimate is written only the first time NCCode is found set, and later NCCode
            // changes do not refresh it. While the cell still holds just " min", it shows "0 min".
            if (NCCode != null && !miInitTime)
            {
                mEstimateTimeTB.Text = NCCode.EstimateTime + " min";
                miInitTime = true;
            }
            else if (mEstimateTimeTB.Text == " min")
                mEstimateTimeTB.Text = "0 min";

            var mach = Settings.Machine;

            // Outside Demo status, running time reads P field 1716 and shows up to two decimals,
            // e.g. 12.345 as "12.35 min".
            if (mach.ControllerStatus == EControllerStatus.Demo)
            {
                mRunningTimeTB.Text = "0 min";
            }
            else
                mRunningTimeTB.Text = $"{mach.ReadPField(1716):0.##} min";

            // A null or empty list leaves all nine cells as they were.
            var pms = mIsDemo ? GetMachineParams() : mach.GetMachineInfo(mPfields);
            if (pms == null || pms.Count == 0)
                return;

            //水平方向的参数
            var parameters = mInfo.Skip(3);
            // The nine cells after X/Y/Z each read pms[index], so a non-empty list must hold at
            // least nine values.
            int index = 0;

            foreach (var parameter in parameters)
            {
                var tag = "";
                // Both " mm/min" and "1200 mm/min" split into two parts, keeping "mm/min" as the
                // unit; unitless cells split into one part and get none.
                var elems = parameter.Text.Split(' ');
                if (elems.Length == 2)
                    tag = elems[1];

                var p = pms[index];

                // Slot 3 holds the gas type as an enum code (TrumpfLaserDBData's for an LST
                // program, EGasTypes otherwise), and -1 means no type was matched.
                if (index == 3) //气体种类
                    parameter.Text =  p == -1 ? "Undefined" : System.IO.Path.GetExtension(NCCode?.ProgramFile ?? "").ToLower() == ".lst" ? ((TrumpfLaserDBData.EGasType)(int)p).ToString() : ((EGasTypes)(int)p).ToString();
                else
                    parameter.Text = p.ToString("0.##"); //直接取值

                if (!string.IsNullOrWhiteSpace(tag))
                    parameter.Text += " " + tag;

                index++;
            }
        }

        /// <summary>
        /// 机器二、三轴动态坐标值
        /// </summary>
        void UpdatePos()
        {
            // The first three mInfo cells are X, Y and Z, each tagged with its EMsg in DrawTable.
            var parameters = mInfo.Take(3);
            var pos = Settings.Machine.GetCurrentPosition();
            foreach (var parameter in parameters)
            {
                double v = 0;
                switch ((EMsg)parameter.Tag)
                {
                    case EMsg.X:
                        v = pos.X;
                        break;
                    case EMsg.Y:
                        v = pos.Y;
                        break;
                    case EMsg.Z:
                        v = mIsDemo ? mNozzleHeight : pos.Z;
                        break;
                    default:
                        break;
                }

                // The value is rounded to two decimals and joined with the unit after the space,
                // e.g. 123.456 with " mm" gives "123.46 mm".
                parameter.Text = Math.Round(v, 2) + " " + parameter.Text.Split(' ')[1];
            }
        }
    }
}
