/*
 * Tests text lookup by key through TranslationSourceViewModel. The shared instance gives non-empty
 * English text for the keys the code uses and null for an unknown key, and a noise removal mode's
 * display name reads the same English text. The culture test uses a fresh instance, so its
 * PropertyChanged events come only from its own culture changes.
 */
using Brirelor.Common;
using Brirelor.UI.Models;
using Brirelor.UI.ViewModels;
using System.Collections.Generic;
using System.Globalization;
using Xunit;

namespace Brirelor.Tests.UI
{
    /// <summary>
    /// The texts of the program by key (the English resources), as the program reads them.
    /// </summary>
    public class TranslationSourceTests
    {
        [Fact]
        public void KeysTheCodeUses_HaveTheirEnglishText_AndAnUnknownKeyNone()
        {
            // BestVoiceQuality's display name is its English text.
            var mode = new NoiseRemovalMode(UIModelSelStrategy.BestVoiceQuality);
            Assert.Equal("Best voice quality", mode.DisplayName);

            var texts = TranslationSourceViewModel.Instance;
            foreach (var key in new[] { "CheckingForUpdate", "GeneralErrorMessage", "BrirelorIsUpToDate", "Yes", "No",
                                        "ShowWidgetAutomaticallyMessage", "AreYouSureWarning", "DisableMicVolumeLockWarnBody",
                                        "DisableMicVolumeLockButton", "Cancel", "AllowHvcWarningTitle", "AllowHvcWarningDesc",
                                        "TurnOn", "EchoIsOn", "EchoIsOff" })
            {
                // The key is passed as the assertion message, so a failure names the missing key.
                Assert.False(string.IsNullOrEmpty(texts[key]), key);
            }
            // An unknown key reads as null rather than throwing.
            Assert.Null(texts["NoSuchKey"]);
        }

        [Fact]
        public void ChangingTheCulture_RefreshesTheBoundTexts_OnlyWhenItChanges()
        {
            var texts = new TranslationSourceViewModel();
            var changed = new List<string>();
            texts.PropertyChanged += (s, e) => changed.Add(e.PropertyName);

            // Setting "en" raises nothing, so a new instance already has that culture and an equal
            // value is not announced.
            texts.SelectedCulture = CultureInfo.GetCultureInfo("en");
            Assert.Empty(changed);

            texts.SelectedCulture = CultureInfo.GetCultureInfo("en-GB");
            // A different culture raises SelectedCulture, then "Item[]", the name WPF indexer
            // bindings listen for, so every bound text refreshes. English texts still answer under
            // en-GB.
            Assert.Equal(new[] { "SelectedCulture", "Item[]" }, changed);
            Assert.Equal("Sign in", texts["SignIn"]);
        }
    }
}
