// Stands in for Mono.Android's Android.App.Application.
namespace Android.App
{
    /// <summary>
    /// The app's global state; its context lives as long as the process.
    /// </summary>
    public class Application : Android.Content.ContextWrapper
    {
        /// <summary>
        /// The one application of the process.
        /// </summary>
        internal static readonly Application Instance = new Application();

        /// <summary>
        /// Creates the application.
        /// </summary>
        public Application()
        {
        }

        /// <summary>
        /// The application context.
        /// </summary>
        public static Android.Content.Context Context => Instance;

        /// <summary>
        /// The application context is the application itself.
        /// </summary>
        public override Android.Content.Context ApplicationContext => this;
    }
}
