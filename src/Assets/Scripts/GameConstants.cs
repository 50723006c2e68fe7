/*
 * Holds the app's adjustable settings as mutable statics that start at the factory values,
 * together with the device type, the kind of system connected to, a manual IP and the screen size.
 * SaveGameConstants writes the settings and the Localizer language to PlayerPrefs.
 * LoadGameConstants reads them back, falling back to the factory values, and then refreshes the
 * screen size. ResetGameConstantsToFactoryStandard restores only the seven factory-backed settings
 * and does not save them.
 */
using UnityEngine;

namespace AssemblyCSharp
{
	public static class GameConstants
	{
		private const float FactoryHalfTrackWidthInMM = 20f;
		private const float FactorySignalHeightInMM = 50f;
		private const float FactoryVehicleWidthInMM = 30f;
		private const float FactoryFrameDataUpdateIntervalSec = 0.2f;
		private const bool FactoryShowSignalsIn3D = true;
		private const bool FactoryShowTurnsIn3D = true;
		private const bool FactoryShowLayersIn3D = false;

		public static float HalfTrackWidthInMM = FactoryHalfTrackWidthInMM;
		public static float SignalHeightInMM = FactorySignalHeightInMM;
		public static float VehicleWidthInMM = FactoryVehicleWidthInMM;
		public static float FrameDataUpdateIntervalSec = FactoryFrameDataUpdateIntervalSec;

		public static bool ShowSignalsIn3D = FactoryShowSignalsIn3D;
		public static bool ShowTurnsIn3D = FactoryShowTurnsIn3D;
		public static bool ShowLayersIn3D = FactoryShowLayersIn3D;

		/// <summary>
		/// LoadGameConstants keeps IsTablet as the inverse of IsPhone, and only IsPhone is saved.
		/// </summary>
		public static bool IsTablet = true;
		public static bool IsPhone = false;

		// Set when the track data arrives: a GT Position system has a track, a GT Command system has none.
		public static bool IsGTPosition = true;
		public static bool IsGTCommand = false;

		public static string ManualIP = string.Empty;

		public static float PhoneScale = 2f;

		/// <summary>
		/// Read once, when the class is first used; LoadGameConstants reads them again and may swap
		/// them for a phone.
		/// </summary>
		public static float ScreenWidth = Screen.width;
		public static float ScreenHeight = Screen.height;

		/// <summary>
		/// Swaps only the stored pair and leaves Screen untouched, so it must run after a forced
		/// orientation change for the pair to describe the new layout.
		/// </summary>
		public static void SwapScreenDimensions()
		{
			float width = ScreenWidth;
			ScreenWidth = ScreenHeight;
			ScreenHeight = width;
		}

		public static void SaveGameConstants()
		{
			PlayerPrefs.SetFloat("HalfTrackWidthInMM", HalfTrackWidthInMM);
			PlayerPrefs.SetFloat("SignalHeightInMM", SignalHeightInMM);
			PlayerPrefs.SetFloat("VehicleWidthInMM", VehicleWidthInMM);
			PlayerPrefs.SetFloat("FrameDataUpdateIntervalSec", FrameDataUpdateIntervalSec);
			// PlayerPrefs has no bool, so 1 stands for true and 0 for false; on loading, only an
			// exact 1 reads as true.
			PlayerPrefs.SetInt("ShowSignalsIn3D", ShowSignalsIn3D ? 1 : 0);
			PlayerPrefs.SetInt("ShowTurnsIn3D", ShowTurnsIn3D ? 1 : 0);
			PlayerPrefs.SetInt("ShowLayersIn3D", ShowLayersIn3D ? 1 : 0);
			PlayerPrefs.SetInt("IsPhone", IsPhone ? 1 : 0);
			PlayerPrefs.SetString("ManualIP", ManualIP);
			// The enum's int is stored, so reordering Languages would change which language a
			// saved value selects.
			PlayerPrefs.SetInt("Language", (int)Localizer.Language);
			PlayerPrefs.Save();
		}

		public static void LoadGameConstants()
		{
			HalfTrackWidthInMM = PlayerPrefs.GetFloat("HalfTrackWidthInMM", FactoryHalfTrackWidthInMM);
			SignalHeightInMM = PlayerPrefs.GetFloat("SignalHeightInMM", FactorySignalHeightInMM);
			VehicleWidthInMM = PlayerPrefs.GetFloat("VehicleWidthInMM", FactoryVehicleWidthInMM);
			FrameDataUpdateIntervalSec = PlayerPrefs.GetFloat("FrameDataUpdateIntervalSec", FactoryFrameDataUpdateIntervalSec);
			ShowSignalsIn3D = PlayerPrefs.GetInt("ShowSignalsIn3D", FactoryShowSignalsIn3D ? 1 : 0) == 1;
			ShowTurnsIn3D = PlayerPrefs.GetInt("ShowTurnsIn3D", FactoryShowTurnsIn3D ? 1 : 0) == 1;
			ShowLayersIn3D = PlayerPrefs.GetInt("ShowLayersIn3D", FactoryShowLayersIn3D ? 1 : 0) == 1;
			// With no saved value the default 0 gives a tablet, so a first run always starts as a
			// tablet.
			IsPhone = PlayerPrefs.GetInt("IsPhone", 0) == 1;
			IsTablet = !IsPhone;
			ManualIP = PlayerPrefs.GetString("ManualIP", string.Empty);
			// English is used when no language has been saved.
			Localizer.SetLanguage((StringConstants.Languages)PlayerPrefs.GetInt("Language", (int)StringConstants.Languages.English));

			ScreenWidth = Screen.width;
			ScreenHeight = Screen.height;
			// For example, a phone reporting 1920 by 1080 is turned to portrait, and the stored
			// width becomes 1080 and the height 1920. A tablet keeps whatever Screen reported.
			if (IsPhone && ScreenWidth > ScreenHeight)
			{
				Screen.orientation = ScreenOrientation.Portrait;
				SwapScreenDimensions();
			}
		}

		/// <summary>
		/// IsPhone, ManualIP and the language stay as they are, and nothing is written to
		/// PlayerPrefs until SaveGameConstants is called.
		/// </summary>
		public static void ResetGameConstantsToFactoryStandard()
		{
			HalfTrackWidthInMM = FactoryHalfTrackWidthInMM;
			SignalHeightInMM = FactorySignalHeightInMM;
			VehicleWidthInMM = FactoryVehicleWidthInMM;
			FrameDataUpdateIntervalSec = FactoryFrameDataUpdateIntervalSec;
			ShowSignalsIn3D = FactoryShowSignalsIn3D;
			ShowTurnsIn3D = FactoryShowTurnsIn3D;
			ShowLayersIn3D = FactoryShowLayersIn3D;
		}
	}
}
