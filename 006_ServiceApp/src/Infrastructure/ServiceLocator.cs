using System;

namespace ServiceApp.Infrastructure;

/// <summary>
/// Сервис-локатор для предоставления глобального доступа к экземпляру <see cref="IServiceProvider"/>.
/// Используется преимущественно в местах, где внедрение зависимостей через конструктор невозможно
/// (например, в XAML-окнах).
/// Инициализация должна быть осуществлена в классе <see cref="App"/> до запуска пользовательского интерфейса.
/// </summary>
public static class ServiceLocator
{
    /// <summary>
    /// Возвращает текущий контейнер служб.
    /// </summary>
    public static IServiceProvider Current { get; set; }

    /// <summary>
    /// Получает необходимую службу из контейнера.
    /// </summary>
    /// <typeparam name="T">Тип запрашиваемой службы, который обычно является интерфейсом.</typeparam>
    /// <returns>Экземпляр запрошенной службы.</returns>
    public static T Get<T>() => (T)Current.GetService(typeof(T));
}
