using Brirelor.AppHelper;
using Brirelor.BackEnd;
using Brirelor.Models;
using DryIoc;

namespace Brirelor.Services
{
    /// <summary>
    /// Holds the application's service container, which <see cref="CreateContainer"/> fills.
    /// </summary>
    public static class ServiceContainer
    {
        public static IContainer Instance { get; set; } = new Container();

        /// <summary>
        /// The composition root: registers every service that the program resolves. Registrations are
        /// lazy and touch no WPF type, so tests build the container the way the program does.
        /// </summary>
        public static IContainer CreateContainer()
        {
            var container = new Container();
            container.Register<IBrirelorWebClient, BrirelorWebClient>(Reuse.Singleton);
            container.Register<IAccountManager, AccountManager>(Reuse.Singleton);
            container.Register<ILoginHelper, LoginHelper>(Reuse.Singleton);
            container.Register<IInternalConfigHelper, InternalConfigHelper>(Reuse.Singleton);
            return container;
        }
    }
}
