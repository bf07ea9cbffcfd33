/*
 * Stores and reads string values by name.
 */
using System.Windows;

namespace Brirelor.Models
{
	public interface IWebViewStorage
	{
		string Get(string name);

		void Set(string name, string value);
	}
}
