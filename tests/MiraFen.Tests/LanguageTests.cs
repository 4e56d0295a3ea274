using System.Globalization;
using TwoDeePSM;
using Xunit;

namespace MiraFen.Tests
{
	[Collection("WorkingFolder")]
	public class LanguageTests
	{
		// Starts the program with the device's language set to szLang.
		static Main StartIn(string szLang, bool bToTitle)
		{
			CultureInfo ci = CultureInfo.CurrentUICulture;
			CultureInfo.CurrentUICulture = new CultureInfo(szLang);
			try
			{
				return bToTitle ? GameDriver.ToTitle() : GameDriver.Start("");
			}
			finally
			{
				CultureInfo.CurrentUICulture = ci;
			}
		}

		[Fact]
		public void LanguageWithNoStringsFileFallsBackToEnUs()
		{
			Main app = StartIn("fr-FR", true);
			Assert.True(app.m_AcornsGame.IsTitleScreen());
			Assert.Equal("en-US", CLocaliser.CurrentLang);
			Assert.Equal("About", CLocaliser.GetString("UI_ABOUT_TITLE"));
		}

		// ja-JP has its own font branch, but no strings file ships for it; nor for the invariant culture.
		[Theory]
		[InlineData("ja-JP")]
		[InlineData("")]
		public void UnshippedLanguagesLoadTheEnUsStrings(string szLang)
		{
			StartIn(szLang, false);
			Assert.Equal("en-US", CLocaliser.CurrentLang);
			Assert.Equal("Licence", CLocaliser.GetString("UI_ABOUT_EULA"));
		}
	}
}
