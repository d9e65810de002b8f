using ZalsaRia.ClientCore;
using ZalsaRia.Contracts.Delivery;
using ZalsaRia.Speech;

// Contrato mínimo de comandos y estado de la app: las ventanas piden comandos y estado
// en vez del App entero.
namespace ZalsaRia.Desktop;

public interface IAppCommands
{
    void RecheckVoices();
    IDesktopVoice Voice { get; }
    // Sonora Premium: seleccionar/descargar/aplicar.
    PremiumVoiceStatus PremiumVoice { get; }
    LocalStore Store { get; }
    VerbalizerOptions Verbalizer { get; }
    UiStrings Strings { get; }
    ConnectionState State { get; }
    string? Account { get; }
    PlanStatus Plan { get; }
    bool Muted { get; }
    bool IsSpeaking { get; }
    void Repeat();
    void ReportVoiceProblem();
    // Prueba el altavoz.
    void TestSpeaker();
    void SetMuted(bool muted);
    void RetryNow();
    void OpenPanel();
    void SetLanguage(AnnouncementLanguage lang);
    void SetRate(double rate);
    void SetVoice(string name);
    void SetPremiumVoice(bool use);
    void SetVolume(int volume);
    // Modo caja cerrada.
    void SetClosing(bool enabled, TimeOnly at);
    void TestClosing();
    // Avisos de conexión: cada uno con su voz y su pantalla por separado.
    ConnectionNoticePreferences ConnectionNotices { get; }
    /// <summary>
    /// Both flags default to null, so a caller can pass only the one it changes, for a single kind.
    /// </summary>
    void SetConnectionNotice(ConnectionNoticeKind kind, bool? voice = null, bool? screen = null);
    // Avisos generales por canal.
    NoticePreferences Notices { get; }
    /// <summary>
    /// Here the channel is a free string, unlike the enum-keyed connection notices above.
    /// </summary>
    void SetNotice(string channel, bool? voice = null, bool? screen = null);
    // Ensayo visual del aviso de plan agotado.
    void TestPaymentToast();
    // Comprueba si hay una versión nueva; "status" informa el resultado.
    string Version { get; }
    System.Threading.Tasks.Task CheckForUpdatesAsync(System.Action<string> status);
}
