/*
 * Android plugin wrapper that installs or clears the memory reporter callback on every frame,
 * following the MemoryLogging setting. Both queries return the plugin's string synchronously.
 */
using c;
using Support;

public class NativeToolsPluginManager : PluginManager
{
	protected override string GetPluginName()
	{
		return "NativeToolsPlugin";
	}

	public override void FrameUpdate()
	{
		base.FrameUpdate();
		if (PlatformHelper.IsEnabled(PlatformSettings.MemoryLogging))
		{
			PlatformHelper.MemoryReportCallback = new PlatformHelper.MemoryReporter(LogReturnParams);
		}
		else
		{
			PlatformHelper.MemoryReportCallback = null;
		}
	}

	public new string HasResults()
	{
		return CallPluginForResult("GetMemoryInfo");
	}

	public new string LogReturnParams()
	{
		return CallPluginForResult("GetTotalMemoryConsumption");
	}
}
