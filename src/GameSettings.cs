/*
 * Persists player options as integers in PlayerPrefs, each under its own string key, with an enum
 * default used when the key is absent. Getters read PlayerPrefs on every access and setters write
 * through at once, so the class caches no state. Game speed and focus factor also turn their
 * stored enum value into a time-scale multiplier by indexing a float array, and the focus scale is
 * the product of both multipliers.
 */
using UnityEngine;

public class GameSettings : MonoBehaviour
{
	private static string s_SettingControls = "ControlSetting";
	private static ControlSetting s_SettingControlsDefault = ControlSetting.DualStick;

	/// <summary>
	/// The integer values are what PlayerPrefs stores, so renumbering them changes how saved
	/// settings load.
	/// </summary>
	public enum ControlSetting
	{
		DualStick = 0,
		SingleStick = 1,
	}

	public static ControlSetting controlSetting
	{
		get
		{
			var settingInt = PlayerPrefs.GetInt(s_SettingControls, (int)s_SettingControlsDefault);
			return (ControlSetting)settingInt;
		}
		set
		{
			int settingInt = (int)value;
			PlayerPrefs.SetInt(s_SettingControls, settingInt);
		}
	}
	
	
	
	
	private static string s_SettingGameSpeed = "GameSpeed";
	/// <summary>
	/// Indexed by the GameSpeed value, so the array order must follow the enum: Slow gives 0.6667,
	/// Normal 0.8 and Realtime 1.
	/// </summary>
	private static float[] s_GameSpeedFactors = new float[]{0.6667f, 0.8f, 1f};
	private static GameSpeed s_GameSpeedDefault = GameSpeed.Normal;

	public enum GameSpeed
	{
		Slow = 0,
		Normal = 1,
		Realtime = 2,
	}

	public static GameSpeed gameSpeed
	{
		get
		{
			var settingInt = PlayerPrefs.GetInt(s_SettingGameSpeed, (int)s_GameSpeedDefault);
			return (GameSpeed) settingInt;
		}
		set
		{
			int settingInt = (int)value;
			PlayerPrefs.SetInt(s_SettingGameSpeed, settingInt);
		}
	}

	public static float gameSpeedTimeScale
	{
		get
		{
			return s_GameSpeedFactors[(int) gameSpeed];
		}
	}
	
	
	
	private static string s_SettingFocusFactor = "FocusFactor";
	/// <summary>
	/// Indexed by the FocusFactor value in the same way: ExtraSlow 0.1, Normal 0.2, Fast 0.4.
	/// </summary>
	private static float[] s_FocusFactors = new float[]{0.1f, 0.2f, 0.4f};
	private static FocusFactor s_FocusFactorDefault = FocusFactor.Normal;

	public enum FocusFactor
	{
		ExtraSlow = 0,
		Normal = 1,
		Fast = 2,
	}

	public static FocusFactor focusFactor
	{
		get
		{
			var settingInt = PlayerPrefs.GetInt(s_SettingFocusFactor, (int)s_FocusFactorDefault);
			return (FocusFactor) settingInt;
		}
		set
		{
			int settingInt = (int)value;
			PlayerPrefs.SetInt(s_SettingFocusFactor, settingInt);
		}
	}
	
	/// <summary>
	/// Combines both settings; for example Normal speed (0.8) times Normal focus (0.2) gives 0.16,
	/// and Realtime with Fast gives 0.4.
	/// </summary>
	public static float focusFactorTimeScale
	{
		get
		{
			var gt = gameSpeedTimeScale;
			var ff = s_FocusFactors[(int)focusFactor];
			return gt * ff;
		}
	}
	
	
	
	
	private static string s_SettingGrabAssist = "GrabAssist";
	private static GrabAssist s_GrabAssistDefault = GrabAssist.Enabled;

	public enum GrabAssist
	{
		Disabled = 0,
		Enabled = 1
	}

	public static GrabAssist grabAssist
	{
		get
		{
			var settingInt = PlayerPrefs.GetInt(s_SettingGrabAssist, (int)s_GrabAssistDefault);
			return (GrabAssist) settingInt;
		}
		set
		{
			int settingInt = (int)value;
			PlayerPrefs.SetInt(s_SettingGrabAssist, settingInt);
		}
	}
}
