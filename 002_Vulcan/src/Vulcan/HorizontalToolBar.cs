/*
 * Builds a strip of image buttons, one per command in the given order, and reports each click as
 * the command stored in that button's Tag. Disable and Enable look a button up by the same command
 * to toggle it.
 */
namespace Vulcan {
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using CAMLib;
	using CUILib;
	using static System.Windows.HorizontalAlignment;
	using static System.Windows.Media.Stretch;
	using System.Windows;
	using Media	= System.Windows.Media;
	using Controls = System.Windows.Controls;
	using static CUILib.Extensions;
	using UI = CUILib.UILib;
	using static CUILib.UILib.EVNames;
	using static CUILib.ResUtils;

	class HorizontalToolBar:Controls.DockPanel
	{
		public HorizontalToolBar(ECmd[] cmds, bool iTransparent = false)
		{
			Background								= iTransparent ? Media.Brushes.Transparent : UI.PromptBoxFooter;

			var line								= new RLine(Media.Brushes.Gray,1);
			if(!iTransparent)						{ Children.Add(line); }
			// The separator is docked to the top even when it is not added; buttons keep the
			// DockPanel default dock, so they line up left to right.
			Controls.DockPanel.SetDock(line,Controls.Dock.Top);
			var btns								= new List<Controls.Button>();

			for (var i=0; i<cmds.Length; i++)
			{
				var cmd								= cmds[i];
				var image							= new Controls.Image
													{
														HorizontalAlignment		= Center,
														Height					= 40,
														Width					= 40,
														Stretch					= Uniform,
														Source					= ResUtils.GetImage(ResUtils.GetImageName(cmd.ToS()))
													};
				var btn								= new Controls.Button{ Content=image, Margin=new Thickness(3), Style=GetResource("Res_ExpandOnClick") as Style, Tag = cmd };
				// Only Minus and Plus get names, taken from the EVNames members "Btn" plus the
				// command.
				if(cmd==ECmd.Minus || cmd==ECmd.Plus) { btn.Name = Enum.Parse<UI.EVNames>("Btn"+cmd).ToString(); }
				btns.Add(btn);
				Children.Add(btn);
			}

			// Click handlers are attached on each load and detached on each unload, so clicks are
			// forwarded only while the toolbar is loaded.
			Loaded									+= (s,e)=>{ btns.ForEach(a=>a.Click+=OnBtnClick); };
			Unloaded								+= (s,e)=>{ btns.ForEach(a=>a.Click-=OnBtnClick); };
		}

		public event Action<ECmd> Click;

		public void Disable(ECmd cmd)				{ SetBtnState(cmd,false); }
		public void Enable(ECmd cmd)				{ SetBtnState(cmd,true); }

		void OnBtnClick(object s, RoutedEventArgs e){ Click?.Invoke((ECmd)(s as Controls.Button)!.Tag); }

		void SetBtnState(ECmd cmd, bool isEnable)
		{
			// Matches the first Button child whose Tag equals the command; a command not on the
			// bar is ignored.
			var button							= this.Children.OfType<Controls.Button>().FirstOrDefault(b=>(ECmd)b.Tag==cmd);
			if(button==null)					{ return; }
			button.IsEnabled					= isEnable;

			var img								= button.Content as Controls.Image;
			var imgName							= GetImageName(cmd.ToS());
			// After the state change, the image is reloaded through the same name lookup the
			// constructor used.
			img.Source							= ResUtils.GetImage(imgName);
		}
	}
}
