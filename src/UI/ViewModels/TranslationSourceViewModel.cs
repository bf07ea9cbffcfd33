using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Resources;

namespace Brirelor.UI.ViewModels
{
    /// <summary>
    /// The program's texts by key (UI/Resources/Strings.resx), in the selected culture. XAML binds
    /// them through <see cref="LocExtension"/> ("[Key]"), so a change of culture refreshes every
    /// bound text. English is the only language.
    /// </summary>
    public class TranslationSourceViewModel : INotifyPropertyChanged
    {
        private readonly ResourceManager _resources = new ResourceManager("Brirelor.UI.Resources.Strings", typeof(TranslationSourceViewModel).Assembly);

        private CultureInfo _selectedCulture = CultureInfo.GetCultureInfo("en");

        public static TranslationSourceViewModel Instance { get; } = new TranslationSourceViewModel();

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The text of the key in the selected culture; null for a key that has no text.
        /// </summary>
        public string this[string key] => _resources.GetString(key, _selectedCulture);

        /// <summary>
        /// The languages offered (the Preferences language list).
        /// </summary>
        public IReadOnlyList<CultureInfo> Cultures { get; } = new[] { CultureInfo.GetCultureInfo("en") };

        public CultureInfo SelectedCulture
        {
            get => _selectedCulture;
            set
            {
                if (!Equals(_selectedCulture, value))
                {
                    _selectedCulture = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SelectedCulture)));
                    // The indexer's name in bindings: every "[Key]" binding reads its text again.
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Item[]"));
                }
            }
        }
    }
}
