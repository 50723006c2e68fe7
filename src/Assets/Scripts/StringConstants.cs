/*
 * Lists the UI languages and the UI texts, and maps each text to an array with one translation per
 * language. Localizer picks the array entry whose index is the int value of the current language.
 */
using System.Collections.Generic;

namespace AssemblyCSharp
{
	public static class StringConstants
	{
		/// <summary>
		/// The declaration order is the index into every translation array (Dansk 0, Deutsch 1,
		/// English 2), and this int is also what GameConstants saves. Inserting a language anywhere
		/// but at the end therefore shifts both, and each array in Translations needs a new entry
		/// at the matching place.
		/// </summary>
		public enum Languages
		{
			/// <summary>
			/// Index 0, the first entry in each translation array.
			/// </summary>
			Dansk,
			Deutsch,
			/// <summary>
			/// Index 2, the last entry in each translation array. It is the default for Localizer
			/// and the fallback when no language was saved.
			/// </summary>
			English
		}

		/// <summary>
		/// Each value needs its own entry in Translations, or Localizer.GetString throws for it.
		/// Texts values are only used as dictionary keys and are never stored, so their order here
		/// does not matter.
		/// </summary>
		public enum Texts
		{
			AwaitingResponse,
			Cancel,
			ConnectTo,
			EnterYourComputersIPAddress,
			/// <summary>
			/// The same in all three languages, shown as a hint for the IP input.
			/// </summary>
			ExampleIP,
			FindComputerManually,
			/// <summary>
			/// Same headline in spirit as the GTPosition variant, but its translations read
			/// application settings rather than 3D settings.
			/// </summary>
			HeadlineApplicationSettingsGTCommand,
			HeadlineApplicationSettingsGTPosition,
			HeadlineAvailableComputers,
			LogOut,
			MenuHeadlineAutomations,
			MenuHeadlineBlocks,
			MenuHeadlineSignals,
			MenuHeadlineTurns,
			MenuHeadlineVehicles,
			/// <summary>
			/// Its translations begin with a space, so they are meant to be appended directly after
			/// a number, as in 20 mm.
			/// </summary>
			Millimeter,
			/// <summary>
			/// Like Millimeter, each translation begins with a space and follows a number.
			/// </summary>
			MillisecondsShort,
			NoComputersFound,
			PointSignal,
			ResetSettings,
			Search,
			SearchAgain,
			SearchTakesLongerThanExpected,
			/// <summary>
			/// Each translation contains a {0} placeholder, so the looked-up text must be passed
			/// through string.Format with the count. For example, 42 gives Searched 42 addresses.
			/// </summary>
			SearchedXAddresses,
			SelectLanguage,
			ShowLayersIn3D,
			ShowSignalsIn3D,
			ShowTurnsIn3D,
			SignalHeight,
			/// <summary>
			/// Identical in all three languages, like Tablet.
			/// </summary>
			Smartphone,
			SwitchToCommandView,
			SwitchToVisualRepresentation,
			Tablet,
			TrackData,
			TrackWidth,
			UpdateInterval,
			/// <summary>
			/// The longer help text shown for UpdateInterval; it describes the trade-off between
			/// smoother movement and network traffic.
			/// </summary>
			UpdateIntervalDescription,
			VehicleWidth,
			VirtualSignal
		}

		// Each text in the order of Languages: Dansk, Deutsch, English.
		public static readonly Dictionary<Texts, string[]> Translations = new Dictionary<Texts, string[]>
		{
			{ Texts.AwaitingResponse, new[] { "Venter på svar...", "Warte auf Antworten...", "Awaiting responses..." } },
			{ Texts.Cancel, new[] { "Annuller", "Abbrechen", "Cancel" } },
			{ Texts.ConnectTo, new[] { "Forbind til", "Verbinden mit", "Connect to" } },
			{ Texts.EnterYourComputersIPAddress, new[] { "Indtast din computers IP-adresse", "IP-Adresse Ihres Computers eingeben", "Enter your computer's IP address" } },
			{ Texts.ExampleIP, new[] { "192.168.0.x", "192.168.0.x", "192.168.0.x" } },
			{ Texts.FindComputerManually, new[] { "Find computer manuelt", "Computer manuell finden", "Find computer manually" } },
			{ Texts.HeadlineApplicationSettingsGTCommand, new[] { "Programindstillinger", "Anwendungseinstellungen", "Application settings" } },
			{ Texts.HeadlineApplicationSettingsGTPosition, new[] { "3D-indstillinger", "3D-Einstellungen", "3D settings" } },
			{ Texts.HeadlineAvailableComputers, new[] { "Tilgængelige computere", "Verfügbare Computer", "Available computers" } },
			{ Texts.LogOut, new[] { "Log ud", "Abmelden", "Log out" } },
			{ Texts.MenuHeadlineAutomations, new[] { "Automatikker", "Automatiken", "Automations" } },
			{ Texts.MenuHeadlineBlocks, new[] { "Blokke", "Blöcke", "Blocks" } },
			{ Texts.MenuHeadlineSignals, new[] { "Signaler", "Signale", "Signals" } },
			{ Texts.MenuHeadlineTurns, new[] { "Sporskifter", "Weichen", "Turns" } },
			{ Texts.MenuHeadlineVehicles, new[] { "Køretøjer", "Fahrzeuge", "Vehicles" } },
			{ Texts.Millimeter, new[] { " mm", " mm", " mm" } },
			{ Texts.MillisecondsShort, new[] { " ms", " ms", " ms" } },
			{ Texts.NoComputersFound, new[] { "Ingen computere fundet", "Keine Computer gefunden", "No computers found" } },
			{ Texts.PointSignal, new[] { "Punktsignal", "Punktsignal", "Point signal" } },
			{ Texts.ResetSettings, new[] { "Fabriksindstillinger", "Werkseinstellungen", "Reset to factory settings" } },
			{ Texts.Search, new[] { "Søg", "Suchen", "Search" } },
			{ Texts.SearchAgain, new[] { "Søg igen", "Erneut suchen", "Search again" } },
			{ Texts.SearchTakesLongerThanExpected, new[] { "Søgningen tager længere tid end ventet", "Die Suche dauert länger als erwartet", "The search takes longer than expected" } },
			{ Texts.SearchedXAddresses, new[] { "{0} adresser gennemsøgt", "{0} Adressen durchsucht", "Searched {0} addresses" } },
			{ Texts.SelectLanguage, new[] { "Vælg sprog", "Sprache wählen", "Select language" } },
			{ Texts.ShowLayersIn3D, new[] { "Vis lag i 3D", "Ebenen in 3D zeigen", "Show layers in 3D" } },
			{ Texts.ShowSignalsIn3D, new[] { "Vis signaler i 3D", "Signale in 3D zeigen", "Show signals in 3D" } },
			{ Texts.ShowTurnsIn3D, new[] { "Vis sporskifter i 3D", "Weichen in 3D zeigen", "Show turnouts in 3D" } },
			{ Texts.SignalHeight, new[] { "Signalhøjde", "Signalhöhe", "Signal height" } },
			{ Texts.Smartphone, new[] { "Smartphone", "Smartphone", "Smartphone" } },
			{ Texts.SwitchToCommandView, new[] { "Kommandovisning", "Befehlsansicht", "Command view" } },
			{ Texts.SwitchToVisualRepresentation, new[] { "3D-visning", "3D-Ansicht", "3D view" } },
			{ Texts.Tablet, new[] { "Tablet", "Tablet", "Tablet" } },
			{ Texts.TrackData, new[] { "Sporplan", "Gleisplan", "Track" } },
			{ Texts.TrackWidth, new[] { "Sporbredde", "Gleisbreite", "Track width" } },
			{ Texts.UpdateInterval, new[] { "Opdateringsinterval", "Aktualisierungsintervall", "Update interval" } },
			{ Texts.UpdateIntervalDescription, new[] { "Hvor ofte positioner og signaler hentes. Kortere giver jævnere bevægelse, men mere netværkstrafik.", "Wie oft Positionen und Signale abgefragt werden. Kürzer gibt flüssigere Bewegung, aber mehr Netzwerkverkehr.", "How often positions and signals are fetched. Shorter gives smoother movement but more network traffic." } },
			{ Texts.VehicleWidth, new[] { "Køretøjsbredde", "Fahrzeugbreite", "Vehicle width" } },
			{ Texts.VirtualSignal, new[] { "Virtuelt signal", "Virtuelles Signal", "Virtual signal" } }
		};
	}
}
