/*
 * Shows machine start-up progress as six labelled rows: five with a circular progress bar, and one
 * whose whole text is the bound controller status. The window is its own DataContext. Each public
 * property raises PropertyChanged from its setter, so assigning it updates the matching bar or
 * text. Progress values are strings that start at "0" and reach the bar's numeric Value through
 * binding conversion. IsMachineInitialised also raises notifications, but nothing in this window
 * binds to it.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using CUILib;

namespace Vulcan
{
    /// <summary>
    /// 机床初始化进度窗口
    /// </summary>
    public class MacInitProgressWnd : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// 机床是否初始化成功
        /// </summary>
        bool mIsMachineInitialised;

        /// <summary>
        /// 配置文件
        /// </summary>
        string mCfgFileProgress = "0";

        /// <summary>
        /// 控制器
        /// </summary>
        string mControllerProgress = $"{EMsg.ControllerStatus.X()} :";

        /// <summary>
        /// MK文件
        /// </summary>
        string mMKFileProgress = "0";

        /// <summary>
        /// PLC文件
        /// </summary>
        string mPrgFileProgress = "0";

        /// <summary>
        /// 资源文件
        /// </summary>
        string mResFileProgress = "0";

        /// <summary>
        /// Zyk文件
        /// </summary>
        string mZykFileProgress = "0";

        public MacInitProgressWnd()
        {
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            Background = UILib.CtrlsPageBgrd;
            Style = ResUtils.GetResource("VulcanDialog") as Style;
            Init();
        }

        /// <summary>
        /// 属性变更通知
        /// </summary>
        /// <param name="name"></param>
        void Changed(string name) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));

        /// <summary>
        /// 界面初始化
        /// </summary>
        void Init()
        {
            // Six star rows share the 525 height, about 87.5 each; column 1 is fixed at 90 for the
            // bars and column 0 takes the remaining 240.
            var grid = new Grid() { Width = 330, Height = 525 };

            void AddChild(int row, int column, UIElement elem)
            {
                grid.Children.Add(elem);
                Grid.SetRow(elem, row);
                Grid.SetColumn(elem, column);
            }

            // Binds the bar's Value to the named property; passing nameof at each call keeps the
            // path in step with the property names.
            void AddProgress(int row, int column, string prop)
            {
                var progress = new CircularProgressBar();
                progress.SetBinding(RangeBase.ValueProperty, new Binding(prop));
                AddChild(row, column, progress);
            }

            void AddTextBlock(int row, string txt)
            {
                var tb = new TextBlock
                {
                    FontFamily = UILib.BigFont,
                    Text = txt,
                    FontSize = 20,
                    Margin = new Thickness(10),
                    Foreground = UILib.CheckBoxTxt
                };


                AddChild(row, 0, tb);
            }


            Content = grid;

            //RowDefinition
            for (int i = 0; i < 6; i++)
            {
                grid.RowDefinitions.Add(new RowDefinition());
            }

            //ColumnDefinition
            for (int i = 0; i < 2; i++)
            {
                var columnDefinition = new ColumnDefinition();

                grid.ColumnDefinitions.Add(columnDefinition);

                if (i == 1)
                {
                    columnDefinition.Width = new GridLength(90);
                }
            }

            //文字:配置
            AddTextBlock(0, EMsg.ConfigFile.X());
            // Rows run config file, resource file, PLC file, controller, MK file, Zyk files, each
            // bar bound to the property for its row.
            AddProgress(0, 1, nameof(CfgFileProgress));

            //文字:资源文件
            AddTextBlock(1, EMsg.ResourceFile.X());
            AddProgress(1, 1, nameof(ResFileProgress));

            //文字:PLC文件
            AddTextBlock(2, EMsg.PLCFile.X());
            AddProgress(2, 1, nameof(PrgFileProgress));


            //文字:控制器
            var TB = new TextBlock
            {
                FontFamily = UILib.BigFont,
                FontSize = 20,
                Margin = new Thickness(10, 25, 10, 5),
                Height = 50,
                Foreground = UILib.CheckBoxTxt
            };

            // Row 3 has no bar; its text starts as the controller status label with a colon and is
            // replaced wholesale by anything assigned to ControllerProgress.
            TB.SetBinding(TextBlock.TextProperty, new Binding(nameof(ControllerProgress)));
            AddChild(3, 0, TB);


            //文字:MK文件
            AddTextBlock(4, EMsg.MKFile.X());
            AddProgress(4, 1, nameof(MKFileProgress));

            //文字:Zyk文件
            AddTextBlock(5, EMsg.ZykFiles.X());
            AddProgress(5, 1, nameof(ZykFileProgress));

            // Set after every binding is created; the path-only bindings resolve against this
            // window once DataContext is assigned.
            DataContext = this;
        }

        /// <summary>
        /// 配置文件
        /// </summary>
        public string CfgFileProgress
        {
            get => mCfgFileProgress;
            set
            {
                // Every assignment raises the notification, even when the value is unchanged; the
                // other setters behave the same way.
                mCfgFileProgress = value;
                Changed(nameof(CfgFileProgress));
            }
        }

        /// <summary>
        /// 控制器
        /// </summary>
        public string ControllerProgress
        {
            get => mControllerProgress;
            set
            {
                // The bound text shows this string exactly as assigned, with no label added.
                mControllerProgress = value;
                Changed(nameof(ControllerProgress));
            }
        }

        /// <summary>
        /// 机床是否初始化成功
        /// </summary>
        public bool IsMachineInitialised
        {
            get => mIsMachineInitialised;
            set
            {
                mIsMachineInitialised = value;
                Changed(nameof(IsMachineInitialised));
            }
        }

        /// <summary>
        /// MK文件
        /// </summary>
        public string MKFileProgress
        {
            get => mMKFileProgress;
            set
            {
                mMKFileProgress = value;
                Changed(nameof(MKFileProgress));
            }
        }

        /// <summary>
        /// PLC文件
        /// </summary>
        public string PrgFileProgress
        {
            get => mPrgFileProgress;
            set
            {
                mPrgFileProgress = value;
                Changed(nameof(PrgFileProgress));
            }
        }

        /// <summary>
        /// 资源文件
        /// </summary>
        public string ResFileProgress
        {
            get => mResFileProgress;
            set
            {
                mResFileProgress = value;
                Changed(nameof(ResFileProgress));
            }
        }

        /// <summary>
        /// Zyk文件
        /// </summary>
        public string ZykFileProgress
        {
            get => mZykFileProgress;
            set
            {
                mZykFileProgress = value;
                Changed(nameof(ZykFileProgress));
            }
        }

        /// <summary>
        /// 属性变更事件
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
