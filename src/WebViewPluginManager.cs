/*
 * In the editor, an "Open" action opens its first argument with Application.OpenURL and queues
 * "close" as the response, which is delivered on the next frame. Other actions fall through to the
 * base.
 */
using Support;
using UnityEngine;

public class WebViewPluginManager : PluginManager
{
	protected override string GetPluginName()
	{
		return "WebViewPlugin";
	}

	protected override string DispatchCall(string action, out string responseString, params string[] args)
	{
		if (action == "Open")
		{
			Application.OpenURL(args[0]);
			responseString = "close";
			return null;
		}
		PlatformHelper.LogInfo(LogCat.PLUGINS, "WebViewPluginManager.ForgeCall(" + action + ")");
		return base.DispatchCall(action, out responseString, args);
	}
}
