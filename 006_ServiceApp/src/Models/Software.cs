/*
 * Bindable model of one software item. The CommunityToolkit generator turns each
 * [ObservableProperty] field into a notifying property. AvailableActions flags drive the Can*
 * getters. StatusText derives display text from Status, the extensions, Type and IsRunning.
 * AutomationKey yields a letters-and-digits identifier.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using ServiceApp.Models.Enums;
using ServiceApp.Tools;
using System.Collections.ObjectModel;
using System.Linq;

namespace ServiceApp.Models;

public partial class Software : ObservableObject
{
    [ObservableProperty]
    private string _name;

    [ObservableProperty]
    private string _description;

    [ObservableProperty]
    private string _version;

    [ObservableProperty]
    private SoftwareStatus _status;

    [ObservableProperty]
    private SoftwareType _type;

    [ObservableProperty]
    private SoftwareClass _class;

    [ObservableProperty]
    private PluginData _pluginData;

    [ObservableProperty]
    private bool _isProcessing;

    [ObservableProperty]
    private List<Software> _softwareExtensions;

    [ObservableProperty]
    private bool _isExtension;

    /// <summary>
    /// Статусы плагинов для отдельных браузеров
    /// </summary>
    [ObservableProperty]
    private ObservableCollection<BrowserPluginStatus> _browserStatuses;

    [ObservableProperty]
    private bool _installationIsPossible = true;

    /// <summary>
    /// Пользовательские ярлыки для UI (чипы на кортежах).
    /// Используются для быстрой фильтрации и отображения категорий/меток.
    /// </summary>
    [ObservableProperty]
    private ObservableCollection<string> _labels = [];
    
    /// <summary>
    /// Флаг, указывающий, что программа требует выбора директории перед проверкой
    /// </summary>
    [ObservableProperty]
    private bool _requiresDirectorySelection;

    /// <summary>
    /// Install, delete and update are allowed by default; start, stop, restart, copy and the
    /// log-folder action must be added explicitly.
    /// </summary>
    [ObservableProperty]
    private SoftwareAction _availableActions = SoftwareAction.Install | SoftwareAction.Delete | SoftwareAction.Update;

    [ObservableProperty]
    private string _metaData;

    [ObservableProperty]
    private bool _isInstalled;

    [ObservableProperty]
    private bool _isRunning;

    /// <summary>
    /// Типы ПО, которым требуются расширения для работы.
    /// </summary>
    private static readonly HashSet<SoftwareType> TypesRequiringExtensions =
    [
        SoftwareType.RutokenDriver,
        SoftwareType.CryptoProBrowserPlugin
    ];

    // Явные геттеры для команд
    public bool CanInstall => AvailableActions.HasFlag(SoftwareAction.Install) || AvailableActions.HasFlag(SoftwareAction.InstallExtensions);
    /// <summary>
    /// The log-folder command is gated by the ShowDescription flag.
    /// </summary>
    public bool CanOpenLogFolder => AvailableActions.HasFlag(SoftwareAction.ShowDescription);
    public bool CanDelete => AvailableActions.HasFlag(SoftwareAction.Delete) || AvailableActions.HasFlag(SoftwareAction.DeleteExtensions);
    public bool CanUpdate => AvailableActions.HasFlag(SoftwareAction.Update);
    public bool CanRestart => AvailableActions.HasFlag(SoftwareAction.Restart);
    public bool CanStart => AvailableActions.HasFlag(SoftwareAction.Start);
    public bool CanStop => AvailableActions.HasFlag(SoftwareAction.Stop);
    /// <summary>
    /// Copying needs both the Copy flag and non-blank MetaData, so the flag alone is not enough.
    /// </summary>
    public bool CanCopyMetadata => !string.IsNullOrWhiteSpace(MetaData) && AvailableActions.HasFlag(SoftwareAction.Copy);
    public string AutomationKey => BuildAutomationKey();

    public string StatusText
    {
        get
        {
            // A successful item with any extension in Warning is shown as Warning. Null extensions
            // or null entries in the list count as no warning.
            if (Status.Equals(SoftwareStatus.Success) && (SoftwareExtensions?.Any(x => x?.Status == SoftwareStatus.Warning) ?? false))
            {
                return SoftwareStatus.Warning.GetDescription() ?? string.Empty;
            }

            // For RutokenDriver or CryptoProBrowserPlugin in Warning with SoftwareExtensions still
            // null, the text is the NotInstalled description instead of Warning. An empty list
            // does not trigger this.
            var hasRequiredExtensionsMissing = Status == SoftwareStatus.Warning &&
                SoftwareExtensions == null &&
                TypesRequiringExtensions.Contains(Type);
            
            if (hasRequiredExtensionsMissing)
            {
                return SoftwareStatus.NotInstalled.GetDescription();
            }

            // A module in Warning that is not running gets its own text instead of the
            // generic Warning.
            if (Type == SoftwareType.DynamicModule && Status == SoftwareStatus.Warning && IsRunning == false)
            {
                return "Не запущен";
            }

            // Every other combination falls back to the plain Status description, or empty when
            // none exists.
            return Status.GetDescription() ?? string.Empty;
        }
    }

    /// <summary>
    /// Only modules use their own names; other types key on the enum name, so two items of
    /// one type share a key.
    /// </summary>
    private string BuildAutomationKey()
    {
        // Modules try PluginData.Name, then Name, then PluginData.AssemblyId, taking the first
        // non-blank one. If all three are blank, modules fall through to the type name like any
        // other item.
        if (Type == SoftwareType.DynamicModule)
        {
            if (!string.IsNullOrWhiteSpace(PluginData?.Name))
            {
                return SanitizeAutomationKey(PluginData.Name);
            }

            if (!string.IsNullOrWhiteSpace(Name))
            {
                return SanitizeAutomationKey(Name);
            }

            if (!string.IsNullOrWhiteSpace(PluginData?.AssemblyId))
            {
                return SanitizeAutomationKey(PluginData.AssemblyId);
            }
        }

        // Type.ToString() is never blank, so this path always produces a key.
        return SanitizeAutomationKey(Type.ToString());
    }

    private static string SanitizeAutomationKey(string value)
    {
        // Keeps only letters and digits, Unicode letters included; for example "Crypto Pro 5.0"
        // becomes "CryptoPro50".
        var sanitized = new string(value.Where(char.IsLetterOrDigit).ToArray());
        // Input with no letters or digits, such as "-- ", becomes "Unknown". Callers pass only
        // non-blank strings, so value is not null here.
        return string.IsNullOrWhiteSpace(sanitized) ? "Unknown" : sanitized;
    }
}
