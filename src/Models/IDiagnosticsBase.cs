/*
 * Lets an object write its diagnostic state into a shared text buffer and name itself.
 */
using System.Text;

namespace Brirelor.Models
{
    public interface IDiagnosticsBase
    {
		/// <summary>
		/// Appends to the caller's StringBuilder instead of returning a string, so several objects
		/// can write into one dump; indent sets the nesting depth of the written lines.
		/// </summary>
		void DumpDiagnosticInfo(StringBuilder sb, int indent);

		string InstanceName { get; }
    }
}
