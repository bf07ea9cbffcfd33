/*
 * Abstracts posting an Action to be run asynchronously by whatever dispatcher implements it.
 */
namespace Brirelor.UI.ViewModels
{
	using System;

	public interface IBrirelorDispatcher
	{
		void InvokeAsync(Action callback);
	}
}
