/*
 * Base state for reaching a native Android plugin object. On a device, calls go over JNI to a
 * static field named by GetPluginName on the package's AndroidPlugin class, which is looked up
 * once and cached. In the editor they go to DispatchCall instead. A response set by DispatchCall
 * is queued and delivered on the next FrameUpdate through Callback, which splits it on ';' into
 * ReturnParams and raises OnResultReady when the state is active.
 */
using Support;
using UnityEngine;

public abstract class PluginManager : State
{
	private const string MANAGER_CLASS_NAME = "AndroidPlugin";

	public string[] ReturnParams;

	private string response;

	protected AndroidJavaObject JavaObject;

	protected abstract string GetPluginName();

	/// <summary>
	/// The queued response is cleared before Callback runs, so each one is delivered once even if
	/// Callback starts a new call.
	/// </summary>
	public override void FrameUpdate()
	{
		if (!string.IsNullOrEmpty(response))
		{
			string message = response;
			response = null;
			Callback(message);
		}
		base.FrameUpdate();
	}

	public void CallPlugin(string action, params string[] args)
	{
		// ReturnParams is cleared on every call, so HasResults stays false until the new reply
		// arrives.
		ReturnParams = null;
		if (Application.isEditor)
		{
			DispatchCall(action, out response, args);
		}
		else
		{
			SendMessage(action, args);
		}
	}

	public string CallPluginForResult(string action, params string[] args)
	{
		ReturnParams = null;
		if (!Application.isEditor)
		{
			return GetMessage(action, args);
		}
		return DispatchCall(action, out response, args);
	}

	protected void Callback(string message)
	{
		if (!string.IsNullOrEmpty(message))
		{
			ReturnParams = message.Split(';');
		}
		if (IsActive())
		{
			OnResultReady();
		}
	}

	/// <summary>
	/// Editor path for plugin calls. The base returns null and queues no response; subclasses
	/// override it to act out actions.
	/// </summary>
	protected virtual string DispatchCall(string action, out string responseString, params string[] args)
	{
		responseString = null;
		return null;
	}

	public bool HasResults()
	{
		return ReturnParams != null && ReturnParams.Length > 0;
	}

	public void LogReturnParams()
	{
		string text = string.Empty;
		foreach (string param in ReturnParams)
		{
			text = text + param + " ";
		}
		PlatformHelper.LogDebug(LogCat.PLUGINS, "return params: " + text);
	}

	private void SendMessage(string message, string[] args)
	{
		AndroidJavaObject comInterface = GetComInterface();
		if (comInterface != null)
		{
			comInterface.Call(message, args);
		}
	}

	private string GetMessage(string message, string[] args)
	{
		AndroidJavaObject comInterface = GetComInterface();
		if (comInterface == null)
		{
			return string.Empty;
		}
		return comInterface.Call<string>(message, args);
	}

	/// <summary>
	/// On failure JavaObject stays null, so callers get null and the lookup runs again on the next
	/// call.
	/// </summary>
	private AndroidJavaObject GetComInterface()
	{
		if (JavaObject == null)
		{
			XmlProjectSectionApplication xmlProjectSectionApplication = ConfigProject.Get<XmlProjectSectionApplication>();
			XmlAppSectionPackages xmlAppSectionPackages = ConfigApp.Get<XmlAppSectionPackages>();
			XmlAppPackage packageTemplate = xmlAppSectionPackages.GetPackageTemplate(PlatformHelper.GetPlatform(), xmlProjectSectionApplication.BsSelectedPackage);
			if (packageTemplate != null)
			{
				int returnValue = AndroidJNI.AttachCurrentThread();
				if (returnValue == 0)
				{
					string className = packageTemplate.ProductIdentifier + "." + MANAGER_CLASS_NAME;
					// FindClass returns a zero handle when the class is missing and leaves a
					// pending Java exception, which ExceptionClear removes before any later JNI
					// call.
					if (AndroidJNI.FindClass(className).ToInt64() != 0L)
					{
						using (AndroidJavaClass androidJavaClass = new AndroidJavaClass(className))
						{
							if (androidJavaClass != null)
							{
								JavaObject = androidJavaClass.GetStatic<AndroidJavaObject>(GetPluginName());
								if (JavaObject == null)
								{
									PlatformHelper.LogError("PluginManager: failed to get java object for class '" + GetPluginName() + "'");
								}
							}
							else
							{
								PlatformHelper.LogError("PluginManager: failed to get java class '" + packageTemplate.ProductIdentifier + ".AndroidPlugin'");
							}
						}
					}
					else
					{
						AndroidJNI.ExceptionClear();
						PlatformHelper.LogError("PluginManager: failed to find java class '" + packageTemplate.ProductIdentifier + ".AndroidPlugin'");
					}
				}
				else
				{
					PlatformHelper.LogError("PluginManager: failed to attach to current thread.");
				}
			}
		}
		return JavaObject;
	}
}
