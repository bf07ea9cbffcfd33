/*
 * Extends a page view model with a way to load a generic page model.
 */
namespace Brirelor.UI.ViewModels
{
	public interface IGenericPageViewModel : IPageViewModel
	{
		void SetModel(Models.IGenericPageModel data);
	}
}
