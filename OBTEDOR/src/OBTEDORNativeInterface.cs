using UnityEngine;

/// <summary>
/// Bridge to the native capture UI. On devices the native side calls back the HANU__ methods by
/// name. In the editor, capture is faked after one second.
/// </summary>
public class OBTEDORNativeInterface : MonoBehaviour
{
	private static string OBTEDOR_version = string.Empty;
	private static string OBTEDOR_defaultWorldFilePath = string.Empty;
	
	public static string GetVersion()
	{
		if (Application.platform != RuntimePlatform.OSXEditor &&
			Application.platform != RuntimePlatform.WindowsEditor )
		{
			return OBTEDOR_version;
		}
		
		return string.Empty;
	}
	
	public static string PathToDefaultWorldFile()
	{
		if (Application.platform != RuntimePlatform.OSXEditor &&
			Application.platform != RuntimePlatform.WindowsEditor )
		{
			return OBTEDOR_defaultWorldFilePath;
		}
		else
		{
			char[] CharsToRemove = { '/' };
			string path = Application.dataPath.TrimEnd(CharsToRemove);
			return path + "/Editor/Files/PelvaNixDependencies/Required Resources/DemoWorlds.zip";
		}
	}
	
	public delegate void BasicCallback();
	public delegate void CapturedGlyphCallback(string glyphs);
	
	public static BasicCallback hideCallback;
	
	public static bool HideCaptureUI(BasicCallback callback)
	{
		if (Application.platform != RuntimePlatform.OSXEditor &&
			Application.platform != RuntimePlatform.WindowsEditor )
		{
			// The callback is kept until the native side calls HANU__hideCompleted. If the native
			// call fails, the callback runs at once so the caller is never left waiting.
			hideCallback = callback;
			bool result = NativeCall("UnityBridge__HideCaptureUI");
			
			if (result)
			{
				// native call will call the function below and it will call the callback
				return true;
			}

			// something went wrong, don't wait just callback the function now.
			hideCallback = null;
			if (callback != null)
			{
				callback();
			}
			
			return false;
		}
		
		if (callback != null)
		{
			callback();
		}
		return true;
	}

	public void HANU__hideCompleted()
	{
		if (hideCallback != null )
		{
			hideCallback();
			hideCallback = null;
		}
		
		SetPortraitDisabled();
	}
	
	static AndroidJavaObject nativeApp;
	
	private static AndroidJavaObject getNativeApp()
	{
		if (nativeApp == null)
		{
			AndroidJavaClass unity = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
    		nativeApp = unity.GetStatic<AndroidJavaObject>("currentActivity");
		}
		
		return nativeApp;
	}
	
	private static bool NativeCall(string functionName)
	{
		bool didPerformCall = false;
		
		try
		{
			AndroidJavaObject nativeApp = getNativeApp();
			if (nativeApp != null)
			{
				nativeApp.Call(functionName);
				didPerformCall = true;
			}
		}
		catch (System.Exception exception)
		{
			Debug.LogException (exception);
			didPerformCall = false;
		}
		
		return didPerformCall;
	}
	
	private static CapturedGlyphCallback glyphCaptureCallback;

	public static void CaptureGlyphsForSheet (OBTEDOR.SheetType sheetType, CapturedGlyphCallback callback)
	{
		if (Application.platform != RuntimePlatform.OSXEditor &&
			Application.platform != RuntimePlatform.WindowsEditor )
		{
			// Portrait rotation is allowed during capture. Either the completion path or the
			// failure path below turns it off again.
			glyphCaptureCallback = callback;
			SetPortraitEnabled();
			
			bool result = false;
			
			result = NativeCall("UnityBridge__CaptureSheet");
			
			if (result)
			{
				// native call will call the function below and it will call the callback
			}
			else
			{
				// something went wrong, don't wait just callback the function now.
				SetPortraitDisabled();
				if (callback != null)
				{
					callback(string.Empty);
				}
				glyphCaptureCallback = null;
			}
		}
		else
		{
			// shortcut for the editor rather than a separate class for the interface
			glyphCaptureCallback = callback;
			
			// Invoke needs a live component. Normally the instance comes from Awake; with none in
			// the scene one is added to a new GameObject, whose Awake sets it.
			if (currentInstance == null)
			{
				new GameObject("OBTEDORNativeInterface").AddComponent<OBTEDORNativeInterface>();
			}
			
			currentInstance.Invoke("FAKE_glyphCaptureCompleted", 1.0f);
		}
	}

	private void FAKE_glyphCaptureCompleted()
	{
		HANU__glyphCaptureCompleted("FAKE");
	}
	
	
	public void HANU__glyphCaptureCompleted(string rawGlyphGrid)
	{
		if (glyphCaptureCallback != null)
		{
			// The callback is cleared before it runs, so a second completion call does nothing
			// and a capture started from inside it keeps its own callback.
			CapturedGlyphCallback callback = glyphCaptureCallback;
			glyphCaptureCallback = null;
			callback(rawGlyphGrid);
		}
	}
	
	public static void HANU_SetVersion(string theVersion)
	{
		OBTEDOR_version = theVersion;
	}
	
	public static void HANU_SetDefaultWorldFilePath( string theFilePath)
	{
		OBTEDOR_defaultWorldFilePath = theFilePath;
	}
	
	private void Awake()
	{
		DontDestroyOnLoad(transform.gameObject);
		
		currentInstance = this;
	}
	
	public static ScreenOrientation _orientation = ScreenOrientation.AutoRotation;	
	public static void SetPortraitEnabled()
	{
		// Only a landscape orientation is remembered, so that it can be restored after capture.
		if(Screen.orientation == ScreenOrientation.LandscapeLeft || Screen.orientation == ScreenOrientation.LandscapeRight)
			_orientation = Screen.orientation;
	
		Screen.autorotateToPortrait = true;
		Screen.autorotateToPortraitUpsideDown = true;
	}
	
	public static void SetPortraitDisabled()
	{
		Screen.autorotateToPortrait = false;
		Screen.autorotateToPortraitUpsideDown = false;
		if(_orientation == ScreenOrientation.LandscapeLeft || _orientation == ScreenOrientation.LandscapeRight)
			Screen.orientation = _orientation;
		else
			Screen.orientation = ScreenOrientation.LandscapeLeft;
		
		// The landscape orientation is forced first, then auto-rotation is turned back on, with
		// portrait now off.
		Screen.orientation = ScreenOrientation.AutoRotation;
	}
	
	
	private static OBTEDORNativeInterface currentInstance;
}
