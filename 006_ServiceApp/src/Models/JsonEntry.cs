using CommunityToolkit.Mvvm.ComponentModel;

namespace ServiceApp.Models;

/// <summary>
/// Модель JSON записи
/// </summary>
public partial class JsonEntry : ObservableObject
{
    /// <summary>
    /// Ключ записи
    /// </summary>
    public string Key { get; set; }

    /// <summary>
    /// Значение записи
    /// </summary>
    [ObservableProperty] private string _value;
}
