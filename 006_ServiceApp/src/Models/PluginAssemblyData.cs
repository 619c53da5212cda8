using System;
using System.Collections.Generic;
using System.Reflection;
using Microsoft.Extensions.DependencyInjection;
using Service.Sdk.Interface;
using Wpf.Ui.Controls;

namespace ServiceApp.Models;

/// <summary>
/// Модель для хранения данных о сборке
/// </summary>
public class PluginAssemblyData
{
    /// <summary>
    /// Имя страницы
    /// </summary>
    public required string PageName { get; set; }

    /// <summary>
    /// Сборка
    /// </summary>
    public Assembly Assembly { get; set; }

    /// <summary>
    /// Тип страницы
    /// </summary>
    public Type PageType { get; set; }

    /// <summary>
    /// Страница является главной
    /// </summary>
    public bool IsMainPage { get; set; }

    /// <summary>
    /// Иконка страницы
    /// </summary>
    public SymbolRegular PageIcon { get; set; }

    /// <summary>
    /// Экземпляр модуля из сборки
    /// </summary>
    public IServiceModule Module { get; set; }

    /// <summary>
    /// Полное имя класса точки входа модуля (реализация Run(string)).
    /// </summary>
    public string EntryTypeName { get; set; }

    /// <summary>
    /// Признак, что загрузка сборки плагина уже выполнена
    /// (инициализация AssemblyLoadContext, разрешение зависимостей, сканирование типов).
    /// </summary>
    public bool IsLaunched { get; set; }

    /// <summary>
    /// Признак, что модуль плагина инициализирован и его сервисы зарегистрированы в DI.
    /// </summary>
    public bool IsLoaded { get; set; }

    /// <summary>
    /// Тип модуля, найденный в сборке при первоначальном сканировании.
    /// Сохраняется после выгрузки ALC, чтобы App мог перевести запись в состояние "выключен"
    /// без обращения к удалённой сборке.
    /// </summary>
    public Type ModuleType { get; set; }

    /// <summary>
    /// Описания регистраций сервисов модуля, полученные через InitModule до выгрузки ALC.
    /// Сохранены в App, чтобы после выгрузки из них можно было вычитать типы модуля
    /// без обращения к сборке, чьи типы были выгружены.
    /// </summary>
    public IEnumerable<ServiceDescriptor> ModuleServices { get; set; } = Array.Empty<ServiceDescriptor>();
}
