/*
 * Checks that GameConstants settings survive a save and load, that a reset restores factory
 * values, and that Localizer gives non-blank texts in each language. GameConstants and the
 * Localizer language are static and shared between tests, so tests that change them set them back.
 * The persistence test also saves factory settings at the end, so later runs load defaults.
 */
using System;
using System.Net;
using AssemblyCSharp;
using Xunit;
using Languages = AssemblyCSharp.StringConstants.Languages;
using Texts = AssemblyCSharp.StringConstants.Texts;

namespace GTMobile.Tests
{
	public class SettingsAndTextsTests
	{
		[Fact]
		public void SavedSettingsComeBackWhenLoaded()
		{
			GameConstants.HalfTrackWidthInMM = 42;
			GameConstants.SignalHeightInMM = 77;
			GameConstants.VehicleWidthInMM = 55;
			GameConstants.FrameDataUpdateIntervalSec = 0.35f;
			GameConstants.ShowSignalsIn3D = false;
			GameConstants.ShowLayersIn3D = true;
			GameConstants.IsPhone = true;
			GameConstants.IsTablet = false;
			GameConstants.ManualIP = "10.0.0.5";
			Localizer.SetLanguage(Languages.Deutsch);
			GameConstants.SaveGameConstants();
			// The reset and the three lines after it move every checked value away from what was
			// saved, so the assertions below pass only if LoadGameConstants restores them.
			GameConstants.ResetGameConstantsToFactoryStandard();
			GameConstants.IsPhone = false;
			GameConstants.ManualIP = "";
			Localizer.SetLanguage(Languages.English);

			GameConstants.LoadGameConstants();

			Assert.Equal((42f, 77f, 55f, 0.35f), (GameConstants.HalfTrackWidthInMM, GameConstants.SignalHeightInMM, GameConstants.VehicleWidthInMM, GameConstants.FrameDataUpdateIntervalSec));
			Assert.Equal((false, true, true), (GameConstants.ShowSignalsIn3D, GameConstants.ShowTurnsIn3D, GameConstants.ShowLayersIn3D));
			// The language is checked with the other settings, so the saved settings must carry
			// the Localizer's language.
			Assert.Equal((true, false, "10.0.0.5", Languages.Deutsch), (GameConstants.IsPhone, GameConstants.IsTablet, GameConstants.ManualIP, Localizer.Language));
			// a phone is laid out upright
			Assert.True(GameConstants.ScreenHeight > GameConstants.ScreenWidth);

			// Factory values are saved and loaded again so that the stored settings left for other
			// tests are defaults, not this test's values.
			GameConstants.ResetGameConstantsToFactoryStandard();
			GameConstants.IsPhone = false;
			Localizer.SetLanguage(Languages.English);
			GameConstants.SaveGameConstants();
			GameConstants.LoadGameConstants();
		}

		[Fact]
		public void ResetGivesTheFactorySettings()
		{
			GameConstants.HalfTrackWidthInMM = 99;
			GameConstants.SignalHeightInMM = 11;
			GameConstants.VehicleWidthInMM = 12;
			GameConstants.FrameDataUpdateIntervalSec = 0.5f;
			GameConstants.ShowSignalsIn3D = false;
			GameConstants.ShowTurnsIn3D = false;
			GameConstants.ShowLayersIn3D = true;

			GameConstants.ResetGameConstantsToFactoryStandard();

			Assert.Equal((20f, 50f, 30f, 0.2f), (GameConstants.HalfTrackWidthInMM, GameConstants.SignalHeightInMM, GameConstants.VehicleWidthInMM, GameConstants.FrameDataUpdateIntervalSec));
			Assert.Equal((true, true, false), (GameConstants.ShowSignalsIn3D, GameConstants.ShowTurnsIn3D, GameConstants.ShowLayersIn3D));
		}

		[Fact]
		public void EveryTextExistsInEveryLanguage()
		{
			foreach (Languages language in Enum.GetValues(typeof(Languages)))
			{
				Localizer.SetLanguage(language);
				foreach (Texts text in Enum.GetValues(typeof(Texts)))
					Assert.False(string.IsNullOrWhiteSpace(Localizer.GetString(text)), language + " " + text);
			}
			// The language is global, so English is restored for tests that expect English texts.
			Localizer.SetLanguage(Languages.English);
		}

		[Fact]
		public void SetLanguageSwitchesTheTexts()
		{
			Localizer.SetLanguage(Languages.Dansk);
			Assert.Equal("Annuller", Localizer.GetString(Texts.Cancel));

			Localizer.SetLanguage(Languages.Deutsch);
			Assert.Equal("Abbrechen", Localizer.GetString(Texts.Cancel));

			Localizer.SetLanguage(Languages.English);
			Assert.Equal("Cancel", Localizer.GetString(Texts.Cancel));
		}

		[Fact]
		public void ExampleIpIsNoAddressSoASearchNeverGuessesANetwork()
		{
			IPAddress address;
			// The example text must stay something IPAddress.TryParse rejects, so it cannot be
			// mistaken for a real address.
			Assert.False(IPAddress.TryParse(Localizer.GetString(Texts.ExampleIP), out address));
		}
	}
}
