using CommunityToolkit.Mvvm.ComponentModel;

namespace ServiceApp.Models;

/// <summary>
/// Модель для состояния плагина
/// </summary>
public partial class ServiceAppPlugin : ObservableObject
{
    /// <summary>
    /// Id записи
    /// </summary>
    [ObservableProperty] private string _id;

    /// <summary>
    /// Путь запуска приложения
    /// </summary>
    [ObservableProperty] private string _name;
        
    /// <summary>
    /// Имя записи приложения
    /// </summary>
    [ObservableProperty] private string _displayName;

    /// <summary>
    /// Версия модуля
    /// </summary>
    [ObservableProperty] private string _version;
        
    /// <summary>
    /// Лицензия модуля
    /// </summary>
    [ObservableProperty] private string _license;
        
    /// <summary>
    /// Нужно ли обновить плагин
    /// </summary>
    [ObservableProperty] 
    [NotifyPropertyChangedFor(nameof(ButtonText))]
    [NotifyPropertyChangedFor(nameof(IsButtonEnabled))]
    private bool _isUnInstall;
    
    /// <summary>
    /// Нужен ли рестарт
    /// </summary>
    [ObservableProperty] 
    [NotifyPropertyChangedFor(nameof(ButtonText))]
    [NotifyPropertyChangedFor(nameof(IsButtonEnabled))]
    private bool _needsRestart;
    
    /// <summary>
    /// Запущен ли плагин
    /// </summary>
    [ObservableProperty] 
    [NotifyPropertyChangedFor(nameof(ButtonText))]
    [NotifyPropertyChangedFor(nameof(IsButtonEnabled))]
    private bool _isRunning;
        
    /// <summary>
    /// Статус установки модуля
    /// </summary>
    [ObservableProperty] private bool _isInstalling;
        
    /// <summary>
    /// Текст кнопки
    /// </summary>
    public string ButtonText
    {
        get
        {
            if (IsRunning)
            {
                return "Установлен";
            }

            // The !IsRunning check always holds at this point because of the early return above,
            // so only IsUnInstall decides between restart and install.
            if (!IsUnInstall && !IsRunning)
                return "Перезапустить";

            // Reached only when the plugin is not running and IsUnInstall is true.
            return "Установить";
        }
    }
    /// <summary>
    /// Нужно ли активировать кнопку
    /// </summary>
    public bool IsButtonEnabled => !IsRunning;
}
