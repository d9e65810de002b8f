using System.Windows.Forms;
using Microsoft.Toolkit.Uwp.Notifications;
using Windows.Data.Xml.Dom;
using Windows.UI.Notifications;
using ZalsaRia.ClientCore;

namespace ZalsaRia.Desktop;

/// <summary>
/// El aviso en pantalla al lado del reloj (<see cref="PaymentNotice.ToastXml"/>); un clic abre la
/// ventana. Donde Windows no muestra avisos, va el globo de la bandeja.
/// </summary>
public sealed class PaymentToast
{
    private readonly TrayIcon _tray;

    public PaymentToast(TrayIcon tray, Action open)
    {
        _tray = tray;
        tray.BalloonClicked += open;
        // Un clic con la app abierta llega acá; con la app cerrada, la abre (PackageInfo.LaunchedFromToast).
        ToastNotificationManagerCompat.OnActivated += _ => System.Windows.Application.Current?.Dispatcher.BeginInvoke(open);
    }

    public void Show(string title, string text)
    {
        try
        {
            var xml = new XmlDocument();
            xml.LoadXml(PaymentNotice.ToastXml(title, text));
            ToastNotificationManagerCompat.CreateToastNotifier().Show(new ToastNotification(xml));
        }
        catch (Exception ex)
        {
            LocalStore.Log($"toast unavailable ({ex.GetType().Name}); tray balloon instead");
            _tray.ShowBalloon(title, text, ToolTipIcon.Info);
        }
    }
}
