/*
 * Turns the outcome of an action on a software component into a snackbar notification. GetMessage
 * builds Russian title and message text from the action, the component's type name and the
 * response. On success the participle agrees in gender with the type name, and on failure the type
 * name is put into the accusative. ShowNotify supplies a generic text when a failure has no
 * message, then shows the notification for four seconds styled as Success or Caution.
 */
using ServiceApp.Interfaces;
using ServiceApp.Models;
using ServiceApp.Models.Enums;
using Wpf.Ui;

namespace ServiceApp.Services.SoftwareServices;

/// <summary>
/// Сервис отображения уведомлений о результатах действий с компонентами
/// </summary>
public class SoftwareNotifyService : ISoftwareNotifyService
{
    private readonly ISnackbarService _snackbarService;

    public SoftwareNotifyService(ISnackbarService snackbarService)
    {
        _snackbarService = snackbarService;
    }

    /// <inheritdoc/>
    public void ShowNotify(SoftwareAction action, Software software, SoftwareResponse response)
    {
        // On success the title carries the whole sentence and the message is the fixed word
        // "Информация".
        var (title, message) = GetMessage(action, software, response);

        // Если нет ответа + нет сообщения => поставить сообщение по умолчанию
        if (!response.IsSuccess && string.IsNullOrWhiteSpace(response.Message))
            message = "Произошла непредвиденная ошибка. " +
                      "Попробуйте повторить действие или перезапустить программу.";

        if (string.IsNullOrWhiteSpace(message)) return;

        // The same four-second timeout applies to success and failure alike.
        _snackbarService.Show(title, message, GetControlAppearance(response.IsSuccess), timeout: TimeSpan.FromSeconds(4));
    }

    /// <summary>
    /// Сформировать текст уведомления в зависимости от операции
    /// </summary>
    private (string title, string message) GetMessage(SoftwareAction action, Software software, SoftwareResponse response)
    {
        var softwareTypeName = GetSoftwareTypeName(software.Type);

        if (response.IsSuccess)
        {
            // Gender is taken from the last letter: "Утилита" ends in "а" and gets feminine forms
            // such as "установлена", while "Модуль", "Плагин" and "Компонент" get masculine forms.
            var isFemale = softwareTypeName.EndsWith("а") || softwareTypeName.EndsWith("я");
            var actionText = action switch
            {
                SoftwareAction.Install => isFemale ? "установлена" : "установлен",
                SoftwareAction.Update => isFemale ? "обновлена" : "обновлён",
                SoftwareAction.Delete => isFemale ? "удалена" : "удалён",
                SoftwareAction.Restart => isFemale ? "перезапущена" : "перезапущен",
                SoftwareAction.Start => isFemale ? "запущена" : "запущен",
                SoftwareAction.Stop => isFemale ? "остановлена" : "остановлен",
                _ => "выполнено"
            };

            // Example: a successful install of an Agent named X gives the title: Модуль "X"
            // установлен.
            return (title: $"{softwareTypeName} \"{software.Name}\" {actionText}", message: "Информация");
        }

        var action2 = action switch
        {
            SoftwareAction.Install => "установить",
            SoftwareAction.Update => "обновить",
            SoftwareAction.Delete => "удалить",
            SoftwareAction.Restart => "перезапустить",
            SoftwareAction.Start => "запустить",
            SoftwareAction.Stop => "остановить",
            _ => "выполнить"
        };

        // Only "Утилита" changes form, and the result is lowercased below, so a failed install of
        // CryptoProCsp named X reads: Не удалось установить утилиту "X".
        var softwareTypeNameWithAccusative = softwareTypeName switch
        {
            "Модуль" => "Модуль",
            "Утилита" => "Утилиту",
            "Компонент" => "Компонент",
            _ => softwareTypeName
        };

        // The message is the response's own text; ShowNotify replaces it when it is blank.
        return (title: $"Не удалось {action2} {softwareTypeNameWithAccusative.ToLower()} \"{software.Name}\"",
            message: response.Message);
    }

    /// <summary>
    /// Получить название типа по ПО
    /// </summary>
    private string GetSoftwareTypeName(SoftwareType softwareType) => softwareType switch
    {
        SoftwareType.Agent or SoftwareType.IikoConfigurator => "Модуль",
        SoftwareType.CryptoProCsp or SoftwareType.SabyPlugin or SoftwareType.RutokenDriver => "Утилита",
        SoftwareType.MarkingVerificationPlugin or SoftwareType.AlcoholMarkingPlugin => "Плагин",
        _ => "Компонент"
    };
    
    /// <summary>
    /// Получить внешний вид уведомления
    /// </summary>
    private Wpf.Ui.Controls.ControlAppearance GetControlAppearance(bool isSuccess)
    {
        // Any failure uses Caution, whether or not it carries a message.
        if (!isSuccess) return Wpf.Ui.Controls.ControlAppearance.Caution;

        return Wpf.Ui.Controls.ControlAppearance.Success;
    }
}
