/*
 * Keeps the current language and looks up a text in that language.
 */
namespace AssemblyCSharp
{
	public static class Localizer
	{
		public static StringConstants.Languages Language { get; private set; } = StringConstants.Languages.English;

		public static void SetLanguage(StringConstants.Languages language)
		{
			Language = language;
		}

		public static string GetString(StringConstants.Texts text)
		{
			// A Texts value missing from the dictionary throws KeyNotFoundException.
			return StringConstants.Translations[text][(int)Language];
		}
	}
}
