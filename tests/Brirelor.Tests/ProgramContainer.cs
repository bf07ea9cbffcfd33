using Brirelor.AppHelper;
using Brirelor.Services;
using DryIoc;
using System.IO;

namespace Brirelor.Tests
{
    /// <summary>
    /// The program's container as the composition root builds it, with its database in a test folder.
    /// </summary>
    internal static class ProgramContainer
    {
        public static IContainer Open(string folder)
        {
            var container = ServiceContainer.CreateContainer();
            string path = Path.Combine(folder, "Brirelor.db");
            container.RegisterDelegate<IKLiteDB>(r => new LiteDBWrapper(path), Reuse.Singleton);
            return container;
        }
    }
}
