/*
 * Builds a one-way binding to the shared translation source's indexer; for example, name Cancel
 * gives path [Cancel].
 */
using System.Windows.Data;
using Brirelor.UI.ViewModels;

namespace Brirelor.UI
{
    public class LocExtension : Binding
    {
        public LocExtension(string name) : base("[" + name + "]")
        {
            Mode = BindingMode.OneWay;
            Source = TranslationSourceViewModel.Instance;
        }
    }
}
