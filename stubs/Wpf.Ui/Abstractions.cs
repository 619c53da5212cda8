// Stand-in for WPF-UI's Wpf.Ui.Abstractions and Wpf.Ui.DependencyInjection: the page provider,
// navigable views, navigation-aware view models and the provider's registration.
using Microsoft.Extensions.DependencyInjection;

namespace Wpf.Ui.Abstractions
{
    public interface INavigationViewPageProvider
    {
        object GetPage(Type pageType);
    }
}

namespace Wpf.Ui.Abstractions.Controls
{
    public interface INavigableView<out T>
    {
        T ViewModel { get; }
    }

    public interface INavigationAware
    {
        Task OnNavigatedToAsync();

        Task OnNavigatedFromAsync();
    }
}

namespace Wpf.Ui.DependencyInjection
{
    using Wpf.Ui.Abstractions;

    /// <summary>
    /// Pages are resolved from the service container.
    /// </summary>
    public class DependencyInjectionNavigationViewPageProvider(IServiceProvider serviceProvider) : INavigationViewPageProvider
    {
        public object GetPage(Type pageType) => serviceProvider.GetService(pageType);
    }

    public static class ServiceCollectionExtensions
    {
        public static IServiceCollection AddNavigationViewPageProvider(this IServiceCollection services)
        {
            services.AddSingleton<INavigationViewPageProvider, DependencyInjectionNavigationViewPageProvider>();
            return services;
        }
    }
}
