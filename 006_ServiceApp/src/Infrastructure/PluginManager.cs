using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Controls;
using Newtonsoft.Json;
using ServiceApp.Models;
using Wpf.Ui.Controls;
using Service.Sdk.Interface;
using Microsoft.Extensions.DependencyInjection;
using ServiceApp.Services;

namespace ServiceApp.Infrastructure;

/// <summary>
/// Loads modules from per-module folders, validates their entry types and collects the DI services
/// each module declares.
/// </summary>
public static class PluginManager
{
    private static readonly PluginFallbackService PluginFallbackService = new();

    /// <summary>
    /// Загрузка и обработка списка модулей. При отсутствии входного списка — загрузка из ./Plugins.
    /// </summary>
    /// <param name="availablePlugins">
    /// Предварительно загруженный список модулей. Если null, то модули будут загружены из директории.
    /// </param>
    public static List<PluginAssemblyData> LoadAndProcessModules(List<PluginAssemblyData> availablePlugins = null)
    {
        // A caller-supplied list is processed as-is and the Plugins folder is not scanned.
        var pluginsList = availablePlugins ?? LoadPluginsFromDirectory();

        foreach (var plugin in pluginsList)
        {
            // Entries from failed loads always have a null PageType, so they are skipped here and
            // keep IsLoaded false.
            if (plugin.PageType == null)
            {
                App.Logger.Info($"Инициализация модуля {plugin.PageName} отменена: главная страница не найдена в сборке {plugin.Assembly?.FullName}");
                continue;
            }

            App.Logger.Info($"Начало обработки модуля {plugin.PageName}");

            try
            {
                // Ищем тип, определённый в манифесте как EntryTypeName
                var type = plugin.Assembly.GetType(plugin.EntryTypeName);

                // GetType returns null instead of throwing for an unknown name; a null
                // EntryTypeName would throw and is caught below.
                if (type == null)
                {
                    App.Logger.Info($"Тип модуля {plugin.EntryTypeName} не найден в сборке {plugin.PageName}");
                    continue;
                }

                // LaunchModules casts the created instance to IServiceModule, so only such types
                // may get ModuleType.
                if (!typeof(IServiceModule).IsAssignableFrom(type))
                {
                    App.Logger.Info($"Тип {plugin.EntryTypeName} не реализует IServiceModule");
                    continue;
                }

                // Требуется конструктор без параметров
                if (type.GetConstructor(Type.EmptyTypes) == null)
                {
                    App.Logger.Info($"Тип {plugin.EntryTypeName} не имеет конструктора без параметров");
                    continue;
                }

                // Всё ок — сохраняем тип и идём дальше
                plugin.ModuleType = type;

                // Вычисляем службы модуля с учётом возможного статического/экземплярного метода
                TryLoadModuleServices(plugin, type);
            }
            catch (Exception ex)
            {
                App.Logger.Error($"Ошибка при загрузке модуля {plugin.PageName}", ex);
            }
        }

        if (pluginsList.Count > 0)
        {
            var loadedPlugins = string.Join(", ", pluginsList.Select(p => $"{p.PageName} ({(p.IsLoaded ? "загружен" : "не загружен")})"));
            App.Logger.Info($"Обработано {pluginsList.Count} модулей: {loadedPlugins}");
        }
        else
        {
            App.Logger.Info("Модули не были загружены.");
        }

        return pluginsList;
    }

    /// <summary>
    /// Пытается получить список зависимостей для DI с учётом возможного статического или экземплярного метода GetServices().
    /// </summary>
    private static void TryLoadModuleServices(PluginAssemblyData plugin, Type type)
    {
        // 1) Сначала пытаемся найти статический метод GetServices()
        var getServicesStatic = type.GetMethod("GetServices", BindingFlags.Public | BindingFlags.Static | BindingFlags.NonPublic);
        // A static GetServices that fails or returns the wrong type falls through to the instance
        // lookup below.
        if (getServicesStatic != null)
        {
            bool success = TryInvokeGetServices(plugin, getServicesStatic, instance: null);
            if (success)
                return;
        }
        else
        {
            App.Logger.Info($"[{plugin.PageName}] Статический метод GetServices() не найден, попытка вызова нестатического метода...");
        }

        // 2) Если статического метода нет (или он не вернул что надо), пробуем нестатический
        var getServicesInstance = type.GetMethod("GetServices", BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic);
        // The instance lookup does not call a constructor, so GetServices must not rely on state
        // set up in one.
        if (getServicesInstance != null)
        {
            // Пытаемся создать экземпляр без использования конструктора
            TryInvokeGetServicesOnInstance(plugin, type, getServicesInstance);
            return;
        }
        
        // 3) Если метода нет вообще — возвращаем пустой список
        App.Logger.Info($"[{plugin.PageName}] Метод GetServices() не найден ни как статический, ни как экземплярный.");
        // With no GetServices at all, services are empty and IsLoaded remains false.
        plugin.ModuleServices = Array.Empty<ServiceDescriptor>();
    }

    /// <summary>
    /// Вызывает переданный метод (скорее всего, GetServices) с учётом того, что метод может быть статическим или нет.
    /// Если метод не статический, ожидает, что instance != null.
    /// </summary>
    private static bool TryInvokeGetServices(PluginAssemblyData plugin, MethodInfo method, object instance)
    {
        try
        {
            App.Logger.Info($"[{plugin.PageName}] Выполняется вызов {(method.IsStatic ? "статического" : "экземплярного")} метода GetServices()...");

            var result = method.Invoke(instance, null);

            // Only an IEnumerable<ServiceDescriptor> result marks the module loaded; null or any
            // other type returns false.
            if (result is IEnumerable<ServiceDescriptor> descriptors)
            {
                plugin.ModuleServices = descriptors;
                plugin.IsLoaded = true;
                return true;
            }

            App.Logger.Info($"[{plugin.PageName}] Метод GetServices() не вернул IEnumerable<ServiceDescriptor> (результат: {result?.GetType().FullName ?? "null"}).");
        }
        catch (Exception ex)
        {
            App.Logger.Error($"[{plugin.PageName}] Ошибка при вызове метода GetServices()", ex);
        }

        return false;
    }

    /// <summary>
    /// Создаёт объект типа, игнорируя конструкторы, и вызывает нестатический метод GetServices().
    /// </summary>
    private static void TryInvokeGetServicesOnInstance(PluginAssemblyData plugin, Type type, MethodInfo method)
    {
        try
        {
            App.Logger.Info($"[{plugin.PageName}] Создаётся экземпляр типа {type.FullName} через FormatterServices (без вызова конструктора)...");
            // GetUninitializedObject skips constructors and field initializers, so instance fields
            // hold default values inside GetServices.
            object instance = System.Runtime.Serialization.FormatterServices.GetUninitializedObject(type);

            // Вызываем метод на созданном экземпляре
            TryInvokeGetServices(plugin, method, instance);
        }
        catch (Exception ex)
        {
            App.Logger.Error($"[{plugin.PageName}] Ошибка при вызове нестатического GetServices() через FormatterServices", ex);
            plugin.ModuleServices = Array.Empty<ServiceDescriptor>();
        }
    }
    
    public static List<PluginAssemblyData> LoadPluginsFromDirectory()
    {
        var modulesFolderPath = Path.Combine(AppContext.BaseDirectory, "Plugins");

        // CreateDirectory makes the folder on first run, so the existence check after it only
        // fails if creation was undone in between.
        Directory.CreateDirectory(modulesFolderPath);

        var assemblies = new List<PluginAssemblyData>();

        // Проверяем существование директории и читаем файлы.
        if (!Directory.Exists(modulesFolderPath))
        {
            App.Logger.Info("Директория модулей не найдена: " + modulesFolderPath);
            return assemblies;
        }

        bool foundMainPage = false;

        // Теперь ожидаем, что модули лежат в подпапках. В каждой подпапке ищем manifest.json.
        string dllPath = string.Empty;
        // Each subfolder is one module; files lying directly in Plugins are ignored.
        foreach (var moduleDir in Directory.GetDirectories(modulesFolderPath))
        {
            PluginManifest manifest = null;
            Assembly pluginAssembly = null;

            try
            {
                var manifestPath = Path.Combine(moduleDir, "manifest.json");

                if (!File.Exists(manifestPath))
                {
                    App.Logger.Info("Манифест не найден в директории модуля: " + moduleDir);

                    // Автоматический ремонт: очищаем папку модуля и выкачиваем чистую сборку из репозитория.
                    EnsureDirectoryIsClean(moduleDir);
                    TryInstallModuleByDirectoryName(moduleDir);

                    // The repair may silently fail, so the manifest is checked again and the
                    // folder is skipped if it is still missing.
                    if (!File.Exists(manifestPath))
                    {
                        continue;
                    }

                    App.Logger.Info("Манифест успешно восстановлен после установки модуля: " + manifestPath);
                }

                // Читаем и парсим манифест отдельным блоком, чтобы отличать ошибки чтения / сериализации от всех остальных.
                try
                {
                    manifest = JsonConvert.DeserializeObject<PluginManifest>(File.ReadAllText(manifestPath));
                }
                catch (Exception ex)
                {
                    App.Logger.Error("Ошибка при чтении или парсинге манифеста в " + manifestPath, ex);
                    continue;
                }

                if (manifest == null)
                {
                    App.Logger.Info("Файл манифеста (" + manifestPath + ") пустой или является некорректным");
                    continue;
                }

                // A null FileName makes Path.Combine throw; the outer catch then records the
                // module as a failed entry.
                dllPath = Path.Combine(moduleDir, manifest.FileName);

                // Если DLL нет, модуль пропускаем.
                if (!File.Exists(dllPath))
                {
                    App.Logger.Info("Сборка не найдена по пути: " + dllPath);
                    continue;
                }

                pluginAssembly = Assembly.LoadFrom(dllPath);

                // Ищем главную страницу модуля, помеченную атрибутом PluginMainPageAttribute.
                var pageType = pluginAssembly.GetTypes().FirstOrDefault(t =>
                        typeof(Page).IsAssignableFrom(t) &&
                        t.GetCustomAttributes(false).Any(attr => attr.GetType().Name == "PluginMainPageAttribute"));


                bool isMainPageForAssembly = false;
                // Directory order decides which module gets the main page when several manifests
                // set IsMainPage.
                if (manifest.IsMainPage && !foundMainPage)
                {
                    isMainPageForAssembly = true;
                    foundMainPage = true;
                }

                assemblies.Add(new PluginAssemblyData
                {
                    PageName = manifest.Name,
                    Assembly = pluginAssembly,
                    PageType = pageType,
                    IsMainPage = isMainPageForAssembly,
                    EntryTypeName = manifest.EntryTypeName,
                    PageIcon = GetSymbolFromName(manifest.PageIconName)
                });
            }
            catch (Exception ex)
            {
                // The failed entry keeps whatever manifest and assembly were read before the
                // error, with PageType null so processing skips it.
                assemblies.Add(new PluginAssemblyData
                {
                    PageName = manifest?.Name,
                    Assembly = pluginAssembly,
                    PageType = null,
                    IsMainPage = false,
                    EntryTypeName = manifest?.EntryTypeName,
                    PageIcon = GetSymbolFromName(manifest?.PageIconName)
                });
                // dllPath is declared outside the loop and may still hold the previous module's
                // path when the error happens before it is set.
                App.Logger.Error("Ошибка при загрузке сборки из " + dllPath + "::" + moduleDir, ex);
            }
        }

        return assemblies;
    }

    /// <summary>
    /// Попытка "ремонта" модуля: если в его папке нет манифеста (битая установка, в чужой папке и т.п.),
    /// определяет имя модуля по имени папки и пытается выкачать его заново из репозитория обновлений.
    /// </summary>
    private static void TryInstallModuleByDirectoryName(string moduleDirectoryPath)
    {
        // The folder name must match the repository plugin name, ignoring case.
        var moduleName = Path.GetFileName(moduleDirectoryPath);

        if (string.IsNullOrWhiteSpace(moduleName))
        {
            App.Logger.Info("Не удалось определить имя модуля по пути: " + moduleDirectoryPath);
            return;
        }

        try
        {
            var plugins = PluginFallbackService.GetPlugins();
            var pluginToInstall = plugins?.FirstOrDefault(x => string.Equals(x.Name, moduleName, StringComparison.OrdinalIgnoreCase));

            if (pluginToInstall == null)
            {
                App.Logger.Info($"Не найден модуль {moduleName} в репозитории для fallback-установки");
                return;
            }

            var result = PluginFallbackService.InstallOrUpdatePlugin(pluginToInstall);

            if (result.Success)
            {
                App.Logger.Info($"Fallback-установка модуля {moduleName} выполнена успешно");
            }
            else
            {
                App.Logger.Info($"Fallback-установка модуля {moduleName} завершилась: {result.Message}");
            }
        }
        catch (Exception ex)
        {
            App.Logger.Error("Ошибка fallback-установки модуля " + moduleName, ex);
        }
    }

    /// <summary>
    /// Удаляет все файлы и подпапки в указанной директории, но не саму директорию.
    /// Используется как "ремонт" для папки, в которую ранее ошибочно вкатился не тот модуль.
    /// </summary>
    private static void EnsureDirectoryIsClean(string moduleDirectoryPath)
    {
        if (!Directory.Exists(moduleDirectoryPath))
        {
            return;
        }

        try
        {
            // GetFileSystemEntries is used only to detect an empty folder and skip logging a
            // deletion.
            var entries = Directory.GetFileSystemEntries(moduleDirectoryPath);

            if (entries.Length == 0)
            {
                App.Logger.Info("Директория модуля уже пустая: " + moduleDirectoryPath);
                return;
            }

            foreach (var file in Directory.GetFiles(moduleDirectoryPath))
            {
                File.Delete(file);
            }

            foreach (var dir in Directory.GetDirectories(moduleDirectoryPath))
            {
                Directory.Delete(dir, recursive: true);
            }

            App.Logger.Info("Содержимое директории модуля удалено перед fallback-установкой: " + moduleDirectoryPath);
        }
        catch (Exception ex)
        {
            App.Logger.Error("Ошибка очистки директории модуля перед fallback-установкой: " + moduleDirectoryPath, ex);
        }
    }

    /// <summary>
    /// Вызывает точки входа модулей (создание экземпляров). Модули сами регистрируют связанные с ними службы в DI.
    /// </summary>
    public static void LaunchModules(IEnumerable<PluginAssemblyData> modules)
    {
        foreach (var module in modules)
        {
            App.Logger.Info($"Запуск модуля {module.PageName}...");

            try
            {
                // Modules are expected to register their own services in the constructor; creating
                // the instance is the launch.
                var instance = (IServiceModule)Activator.CreateInstance(module.ModuleType);

                if (instance == null)
                {
                    App.Logger.Info($"Не удалось создать экземпляр типа {module.EntryTypeName}");
                    continue;
                }

                module.IsLaunched = true;
            }
            catch (Exception ex)
            {
                // Constructor exceptions arrive wrapped in TargetInvocationException, so the inner
                // exception is logged when present.
                App.Logger.Error($"Ошибка при инициализации плагина {module.PageName}, он будет помечен неактивным", ex.InnerException ?? ex);
            }
        }
    }


    private static SymbolRegular GetSymbolFromName(string iconName)
    {
        // Parsing ignores case; a null or unknown name falls back to the default icon.
        if (Enum.TryParse(iconName, true, out SymbolRegular symbol))
        {
            return symbol;
        }

        App.Logger.Info($"Иконка не найдена по имени: {iconName}, используется стандартная");
        return SymbolRegular.TapSingle24;
    }
}
