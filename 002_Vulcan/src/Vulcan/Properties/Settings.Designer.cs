namespace Vulcan.Properties
{
	[global::System.Runtime.CompilerServices.CompilerGenerated]
	[global::System.CodeDom.Compiler.GeneratedCode("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "15.8.0.0")]
	internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase
	{
		private static global::Vulcan.Properties.Settings defaultInstance = (global::Vulcan.Properties.Settings)global::System.Configuration.ApplicationSettingsBase.Synchronized((global::System.Configuration.ApplicationSettingsBase)new global::Vulcan.Properties.Settings());

		public static global::Vulcan.Properties.Settings Default => defaultInstance;
	}
}
