/*
 * Holds every piece of user-facing text for the desktop panel, tray menu, notifications and update
 * messages as one immutable record, with one ready-made instance per supported language: Es, Zh
 * and Ko. For maps an AnnouncementLanguage to one of those instances, and any value it does not
 * recognize falls back to Es. Most members are plain strings. A few are composite format strings
 * with a {0} slot that callers fill. Others are Func delegates that build plural, range or date
 * text from numbers. Two dictionaries keyed by ConnectionState carry a label and detail per
 * connection state, and banner texts for a subset of those states. The instances are static
 * readonly fields, built once when the type is first used and then shared.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using ZalsaRia.ClientCore;
using ZalsaRia.Speech;

namespace ZalsaRia.Desktop;

/// <summary>Spanish/Chinese/Korean text for the panel window, the tray menu, notifications and the update messages.</summary>
public sealed record UiStrings
{
    /// <summary>
    /// Every member marked required must be set in each object initializer, so adding a new
    /// required member stops the build until Es, Zh and Ko all supply it.
    /// </summary>
    public required string Last { get; init; }
    public required string Today { get; init; }
    public required string Speaking { get; init; }
    public required string NoPay { get; init; }
    /// <summary>
    /// Worded in all three instances as the last payment that was announced, while Last is worded
    /// as simply the last payment.
    /// </summary>
    public required string Offline { get; init; }
    public required string Repeat { get; init; }
    public required string Mute { get; init; }
    public required string Muted { get; init; }
    /// <summary>
    /// Kept apart from Muted so a language can word the short chip differently: Es uses the same
    /// text for both, while Ko uses a different one.
    /// </summary>
    public required string MutedChip { get; init; }
    public required string History { get; init; }
    /// <summary>
    /// Takes the payment count and returns the whole phrase. Es uses the singular only for exactly
    /// 1, so 1 gives "1 cobro" and 0 gives "0 cobros". Zh and Ko have no plural form and just
    /// append their counter word to the number.
    /// </summary>
    public required Func<int, string> Count { get; init; }
    public required string Empty { get; init; }
    public required string Newer { get; init; }
    public required string Older { get; init; }
    /// <summary>
    /// The arguments are first item, last item and total, in that order. For example, (1, 10, 23)
    /// gives "1 a 10 de 23" in Es and "1–10 / 23" in Zh and Ko. The numbers are inserted as given,
    /// with no check that first ≤ last ≤ total.
    /// </summary>
    public required Func<int, int, int, string> PageRange { get; init; }

    /// <summary>
    /// Status words for a history row. Each outcome below is paired with a matching ...Why
    /// sentence: muted, stale (which the texts describe as arriving while disconnected) and earlier
    /// (already stored and not announced again).
    /// </summary>
    public required string Announced { get; init; }
    public required string MutedOut { get; init; }
    public required string MutedWhy { get; init; }
    public required string Stale { get; init; }
    public required string StaleWhy { get; init; }
    public required string Earlier { get; init; }
    public required string EarlierWhy { get; init; }

    /// <summary>
    /// Labels for the settings view and its back button.
    /// </summary>
    public required string Settings { get; init; }
    public required string Back { get; init; }
    public required string Volume { get; init; }

    /// <summary>
    /// LanguageHelp tells the user that this one choice drives both the interface text and the
    /// announcements. This matches For, which selects the whole record from a single
    /// AnnouncementLanguage.
    /// </summary>
    public required string Language { get; init; }
    public required string LanguageHelp { get; init; }

    /// <summary>
    /// Voice picker and speech-rate labels. Slow, Normal and Fast are only captions; the rates they
    /// stand for are not set here.
    /// </summary>
    public required string Voice { get; init; }
    public required string Test { get; init; }
    public required string Speed { get; init; }
    public required string Slow { get; init; }
    public required string Normal { get; init; }
    public required string Fast { get; init; }
    public required string Startup { get; init; }
    public required string AccountLabel { get; init; }
    /// <summary>
    /// Explains that closing the window leaves the app running in the notification area next to the
    /// clock.
    /// </summary>
    public required string CloseHint { get; init; }
    public required string OpenLog { get; init; }

    /// <summary>
    /// Label and detail for each connection state. Every instance fills the same eight keys, and
    /// StateLabel and StateDetail read them by indexer.
    /// </summary>
    public required IReadOnlyDictionary<ConnectionState, (string Label, string Detail)> States { get; init; }
    /// <summary>
    /// Title and text for a status banner. Unlike States, no instance has an entry for Connected or
    /// ResumingMissedEvents. Looking up those two states with the indexer throws
    /// KeyNotFoundException, while TryGetValue returns false.
    /// </summary>
    public required IReadOnlyDictionary<ConnectionState, (string Title, string Text)> Banners { get; init; }

    public required string Listening { get; init; }
    public required string MpConnected { get; init; }

    public required string Sticker { get; init; }

    /// <summary>
    /// Button text for an immediate retry.
    /// </summary>
    public required string Retry { get; init; }
    /// <summary>
    /// NoVoiceTitle and NoVoiceText name the missing voice for each language. The text points to
    /// the Windows settings path where that voice is added.
    /// </summary>
    public required string NoVoiceTitle { get; init; }

    /// <summary>Voice list entry for the Argentine voice.</summary>
    public string PremiumItem { get; init; } = "{0} · voz argentina";

    /// <summary>Header when the Argentine voice is already on the machine.</summary>
    public string PremiumReady { get; init; } =
        "Voz generada por computadora. Si un monto no viene grabado (por ejemplo, con centavos), se genera al momento por internet. Sin conexión, habla la voz de Windows ({0}).";

    /// <summary>Header while the Argentine voice is still downloading.</summary>
    public string PremiumDownloading { get; init; } =
        "Descargando la voz argentina… {0}%. Mientras tanto, cada monto se genera al momento por internet.";
    /// <summary>
    /// PremiumItem, PremiumReady and PremiumDownloading above are optional, with Spanish
    /// initializer defaults. None of Es, Zh or Ko sets them, so all three carry the Spanish texts.
    /// Each has a {0} slot: a voice name in PremiumItem and PremiumReady, and a percentage in
    /// PremiumDownloading.
    /// </summary>
    public required string NoVoiceText { get; init; }
    public required string OpenSettings { get; init; }
    /// <summary>
    /// Shown when the voice list for the chosen language is empty. NoVoiceRestart suggests quitting
    /// and reopening the app.
    /// </summary>
    public required string NoVoiceList { get; init; }
    public required string NoVoiceRestart { get; init; }

    /// <summary>
    /// Label and hint for reporting a misread amount. The hint asks for only the amount and the
    /// spoken phrase, never the payer.
    /// </summary>
    public required string SoundedWrong { get; init; }
    public required string SoundedWrongHint { get; init; }
    public required string OpenSpeechSettings { get; init; }

    /// <summary>
    /// Notice shown while sound is off. Unmute and OpenPanel are the texts for its two actions.
    /// </summary>
    public required string MutedTitle { get; init; }
    public required string MutedText { get; init; }
    public required string Unmute { get; init; }
    public required string OpenPanel { get; init; }

    /// <summary>
    /// One headline per plan state: trial, paid, grace, free and expired. The detail lines below
    /// pair with these.
    /// </summary>
    public required string PlanTrial { get; init; }
    public required string PlanPaid { get; init; }
    public required string PlanGrace { get; init; }
    public required string PlanFree { get; init; }
    public required string PlanExpired { get; init; }
    /// <summary>
    /// Returns a remaining-days phrase. Es special-cases 0 and 1 and pluralizes the rest, while Zh
    /// and Ko special-case only 0. Every other value, including a negative one, goes through the
    /// general branch, so -2 gives "Quedan -2 días" in Es.
    /// </summary>
    public required Func<int, string> PlanDaysLeft { get; init; }
    public required string PlanAutoPay { get; init; }
    /// <summary>
    /// PlanPaidUntil, PlanDiscount and PlanGraceUntil are composite format strings with one {0}
    /// slot. How the date or number is formatted is left to whoever fills the slot. Es puts a space
    /// before the percent sign; Zh and Ko do not.
    /// </summary>
    public required string PlanPaidUntil { get; init; }
    public required string PlanDiscount { get; init; }
    public required string PlanGraceUntil { get; init; }
    public required string PlanFreeText { get; init; }
    public required string PlanExpiredText { get; init; }
    /// <summary>
    /// Action captions for the plan card: view, activate and pay.
    /// </summary>
    public required string PlanView { get; init; }
    public required string PlanActivate { get; init; }
    public required string PlanPay { get; init; }

    /// <summary>
    /// Tray context-menu items.
    /// </summary>
    public required string TrayOpen { get; init; }
    public required string TrayRepeat { get; init; }
    public required string TrayTest { get; init; }
    public required string TrayExit { get; init; }
    public required string TrayUpdate { get; init; }
    /// <summary>
    /// UpdateLatest and UpdateInstalling take the version in {0}. UpdateNotInstalled covers a copy
    /// that the update path treats as not installed.
    /// </summary>
    public required string UpdateLatest { get; init; }
    public required string UpdateInstalling { get; init; }
    public required string UpdateFailed { get; init; }
    public required string UpdateNotInstalled { get; init; }

    /// <summary>
    /// VersionLabel is also a {0} format string, so a literal brace added to any of these texts
    /// would have to be doubled for string.Format.
    /// </summary>
    public required string UpdateChecking { get; init; }
    public required string VersionLabel { get; init; }

    /// <summary>
    /// Short balloon texts. StillRunning and AlreadyRunning both direct the user to the
    /// notification area rather than a window.
    /// </summary>
    public required string StillRunning { get; init; }
    public required string AudioFailed { get; init; }
    public required string Recovered { get; init; }
    public required string AlreadyRunning { get; init; }

    /// <summary>
    /// Captions for the three settings tabs.
    /// </summary>
    public required string TabNotices { get; init; }
    public required string TabVoice { get; init; }
    public required string TabGeneral { get; init; }

    /// <summary>
    /// Headers for the per-channel notice grid, with one row per payment channel and one column
    /// each for voice and on-screen notices.
    /// </summary>
    public required string NoticesSection { get; init; }
    public required string NoticesHow { get; init; }
    public required string NoticesVoice { get; init; }
    public required string NoticesScreen { get; init; }
    /// <summary>
    /// These three channel labels correspond to the three channel codes that ToastTitle recognizes.
    /// </summary>
    public required string ChannelTransfer { get; init; }
    public required string ChannelQr { get; init; }
    public required string ChannelLink { get; init; }
    /// <summary>
    /// NoticesHelp states that unticking both columns for a channel silences its notices, but
    /// payments on that channel still appear in the day's history.
    /// </summary>
    public required string NoticesHelp { get; init; }
    /// <summary>
    /// Tag and explanation for a history row whose channel has voice turned off in settings.
    /// </summary>
    public required string VoiceOff { get; init; }
    public required string VoiceOffWhy { get; init; }

    /// <summary>
    /// Help text for on-screen notices. It states that the toast shows the amount and never the
    /// payer.
    /// </summary>
    public required string PaymentToastHelp { get; init; }
    public required string PaymentToastTitle { get; init; }
    /// <summary>Toast title for a recognized channel; other channels use <see cref="PaymentToastTitle"/>.</summary>
    public required string ToastTransfer { get; init; }
    /// <summary>
    /// ToastQr and ToastLink complete the per-channel titles chosen by ToastTitle.
    /// </summary>
    public required string ToastQr { get; init; }
    public required string ToastLink { get; init; }

    /// <summary>
    /// Maps a channel code to a title by exact, case-sensitive match. "transfer", "qr" and
    /// "payment_link" get their own titles. Any other value, including "QR" in upper case or null,
    /// reaches the discard arm and returns PaymentToastTitle, so no input throws.
    /// </summary>
    public string ToastTitle(string channel) => channel switch
    {
        "transfer" => ToastTransfer,
        "qr" => ToastQr,
        "payment_link" => ToastLink,
        _ => PaymentToastTitle,
    };

    /// <summary>
    /// Texts for the end-of-day summary setting. The Es help says the spoken summary gives only the
    /// count, never the amount, while the Zh and Ko help say voice is offered only in Spanish.
    /// </summary>
    public required string ClosingSection { get; init; }
    public required string ClosingToggle { get; init; }
    public required string ClosingHelp { get; init; }
    /// <summary>
    /// ClosingTimeHelp describes the counting window as running from 00:00 up to the chosen time.
    /// </summary>
    public required string ClosingTime { get; init; }
    public required string ClosingTimeHelp { get; init; }

    /// <summary>
    /// Texts for connection-lost and connection-restored notices, plus the settings rows that
    /// toggle them.
    /// </summary>
    public required string ConnectionSection { get; init; }
    public required string ConnectionWhat { get; init; }
    public required string ConnectionLostRow { get; init; }
    public required string ConnectionRestoredRow { get; init; }
    /// <summary>
    /// The two-minute delay and half-hour limit in ConnectionHelp are only wording; no timing is
    /// applied in this type.
    /// </summary>
    public required string ConnectionHelp { get; init; }
    public required string ConnectionLostTitle { get; init; }
    public required string ConnectionLostText { get; init; }
    public required string ConnectionRestoredTitle { get; init; }
    public required string ConnectionRestoredText { get; init; }

    /// <summary>
    /// Builds the summary title from a date. Es formats with the fixed es-AR culture and then
    /// removes every period, including any the culture puts after the abbreviated day name. Zh and
    /// Ko use interpolation under the current culture, where the "/" in MM/dd is that culture's
    /// date separator.
    /// </summary>
    public required Func<DateOnly, string> ClosingTitle { get; init; }
    /// <summary>
    /// Arguments are count, start text and end text, and the start and end are inserted as given.
    /// Es repeats the singular rule from Count, so (1, "08:00", "20:00") gives "1 cobro · de 08:00
    /// a 20:00", while Zh gives "1 笔 · 08:00–20:00".
    /// </summary>
    public required Func<int, string, string, string> ClosingRange { get; init; }
    /// <summary>
    /// Body text used when the day has no payments, in place of ClosingRange.
    /// </summary>
    public required string ClosingNone { get; init; }
    public required string ClosingSeeList { get; init; }
    /// <summary>
    /// Footer saying the count includes payments detected while the PC was off.
    /// </summary>
    public required string ClosingFooter { get; init; }

    /// <summary>
    /// Matches only Zh and Ko. Es, and any other value, including a number cast to
    /// AnnouncementLanguage outside its named members, returns Es, so the method never throws and
    /// never returns null.
    /// </summary>
    public static UiStrings For(AnnouncementLanguage lang) => lang switch
    {
        AnnouncementLanguage.Zh => Zh,
        AnnouncementLanguage.Ko => Ko,
        _ => Es,
    };

    /// <summary>
    /// Uses the dictionary indexer, so a ConnectionState with no entry throws KeyNotFoundException
    /// instead of returning a fallback text.
    /// </summary>
    public string StateLabel(ConnectionState s) => States[s].Label;
    /// <summary>
    /// Same lookup as StateLabel, taking the second element of the tuple.
    /// </summary>
    public string StateDetail(ConnectionState s) => States[s].Detail;

    /// <summary>
    /// Spanish instance, and also the fallback returned by For. Static readonly fields are
    /// initialized in textual order before the type is first used, so Es, Zh and Ko all exist
    /// before For can run.
    /// </summary>
    public static readonly UiStrings Es = new()
    {
        Last = "Último cobro",
        Today = "Hoy",
        Speaking = "Anunciando…",
        NoPay = "Todavía no hubo cobros hoy.",
        Offline = "Último cobro anunciado",
        Repeat = "Repetir",
        Mute = "Silenciar",
        Muted = "Sin sonido",
        MutedChip = "Sin sonido",
        History = "Movimientos de hoy",
        Count = n => n == 1 ? "1 cobro" : $"{n} cobros",
        Empty = "Cuando entre un cobro compatible, lo vas a ver acá.",
        Newer = "‹ Más nuevos",
        Older = "Anteriores ›",
        PageRange = (a, b, n) => $"{a} a {b} de {n}",
        Announced = "Anunciado",
        MutedOut = "En silencio",
        MutedWhy = "Llegó con el sonido apagado: se muestra, pero no se anuncia.",
        Stale = "No anunciado",
        StaleWhy = "Llegó mientras no había conexión: se muestra, pero no se anuncia.",
        Earlier = "Recibido",
        EarlierWhy = "Cobro de hoy que ya estaba guardado. Se muestra, pero no se vuelve a anunciar.",
        Settings = "Ajustes",
        Back = "Volver",
        Volume = "Volumen",
        Language = "Idioma",
        LanguageHelp = "La app y los anuncios usan este idioma.",
        Voice = "Voz",
        Test = "Probar",
        Speed = "Velocidad",
        Slow = "Lenta",
        Normal = "Normal",
        Fast = "Rápida",
        Startup = "Iniciar con Windows",
        AccountLabel = "Cuenta",
        CloseHint = "Cerrar la ventana no la apaga: sigue en la bandeja, al lado del reloj.",
        OpenLog = "Abrir registro técnico",
        States = new Dictionary<ConnectionState, (string, string)>
        {
            // Connected appears only in States. The Banners table below has no entry for it.
            [ConnectionState.Connected] = ("Conectado", "Listo para avisar cobros compatibles."),
            [ConnectionState.Connecting] = ("Conectando…", "Un momento. Mientras tanto no se anuncian cobros."),
            [ConnectionState.Reconnecting] = ("Reconectando…", "Se cortó la conexión. Mientras tanto, revisá tus cobros en la app de Mercado Pago."),
            [ConnectionState.ResumingMissedEvents] = ("Recuperando cobros…", "Buscando los cobros que entraron mientras no había conexión."),
            [ConnectionState.Disconnected] = ("Sin conexión", "No estamos recibiendo avisos. Revisá el Internet de la PC."),
            [ConnectionState.Unverified] = ("Sin verificar", "No podemos verificar tu cuenta ahora. Que no suene nada no significa que no entró plata."),
            [ConnectionState.AuthorizationRequired] = ("Volvé a conectar Mercado Pago",
                "Se cortó la conexión con Mercado Pago. Entrá a tu panel y tocá «Volver a conectar». Hasta entonces no se anuncian cobros."),
            [ConnectionState.SubscriptionRequired] = ("Suscripción vencida",
                "Terminó la prueba gratis o falta el pago. Entrá a tu panel y tocá «Activar con Mercado Pago». Hasta entonces no se anuncian cobros."),
        },
        Banners = new Dictionary<ConnectionState, (string, string)>
        {
            // Banners start at Connecting because Connected and ResumingMissedEvents have no
            // banner in any instance.
            [ConnectionState.Connecting] = ("Conectando…", "Un momento. Mientras tanto no se anuncian cobros."),
            [ConnectionState.Reconnecting] = ("Se cortó un momento", "Estamos reconectando. Mientras tanto, mirá tus cobros en la app de Mercado Pago."),
            [ConnectionState.Disconnected] = ("Avisos en pausa", "La PC no tiene internet. Hasta que vuelva, no se anuncian cobros."),
            [ConnectionState.Unverified] = ("No podemos confirmar tus cobros", "Que no suene nada no significa que no entró plata. Revisá la app de Mercado Pago."),
            [ConnectionState.AuthorizationRequired] = ("Volvé a conectar Mercado Pago", "Mercado Pago pidió confirmar el acceso. Hasta entonces no se anuncian cobros."),
            [ConnectionState.SubscriptionRequired] = ("Tu suscripción está vencida", "Terminó la prueba gratis o falta el pago. Entrá a tu panel y tocá «Activar con Mercado Pago». Hasta entonces no se anuncian cobros."),
        },
        Listening = "Avisos activos",
        MpConnected = "Mercado Pago conectado",
        Sticker = "¡ENTRÓ!",
        Retry = "Reintentar ahora",
        NoVoiceTitle = "Falta la voz en español",
        NoVoiceText = "Agregala en Configuración de Windows › Hora e idioma › Voz.",
        OpenSettings = "Abrir Configuración",
        NoVoiceList = "No hay voces de Windows en este idioma",
        NoVoiceRestart = "Si ya la instalaste y no aparece, salí de ZalsaRia y abrila de nuevo.",
        SoundedWrong = "Avisar",
        SoundedWrongHint = "¿Fina dijo mal un monto? Mandanos el último por WhatsApp: monto y frase, nunca quién pagó.",
        OpenSpeechSettings = "Abrir Configuración de voz",
        MutedTitle = "Tu caja está en silencio",
        MutedText = "Los cobros se muestran, pero no se dicen.",
        Unmute = "Activar sonido",
        OpenPanel = "Abrir mi panel",
        PlanTrial = "Prueba gratis",
        PlanPaid = "Suscripción activa",
        PlanGrace = "Falta el pago",
        PlanFree = "Plan bonificado",
        PlanExpired = "Suscripción vencida",
        PlanDaysLeft = n => n switch
        {
            0 => "Termina hoy",
            1 => "Queda 1 día",
            _ => $"Quedan {n} días",
        },
        PlanAutoPay = "pago activado",
        PlanPaidUntil = "Pagada hasta el {0}",
        PlanDiscount = "{0} % de descuento",
        PlanGraceUntil = "Sigue funcionando hasta el {0}",
        PlanFreeText = "Sin cargo",
        PlanExpiredText = "No se anuncian cobros",
        PlanView = "Ver plan",
        PlanActivate = "Activar",
        PlanPay = "Pagar",
        TrayOpen = "Abrir la ventana",
        TrayRepeat = "Repetir último cobro",
        TrayTest = "Probar parlante",
        TrayExit = "Salir",
        TrayUpdate = "Buscar actualizaciones",
        UpdateLatest = "Ya tenés la última versión ({0}).",
        UpdateInstalling = "Instalando la versión {0}. La app se va a reiniciar sola.",
        UpdateFailed = "No se pudo buscar actualizaciones. Revisá la conexión a internet.",
        UpdateNotInstalled = "Esta copia no está instalada, así que no se actualiza.",
        UpdateChecking = "Buscando actualizaciones…",
        VersionLabel = "Versión {0}",
        StillRunning = "Sigue funcionando acá, al lado del reloj.",
        AudioFailed = "No se pudo reproducir el audio. Revisá el parlante.",
        Recovered = "Ocurrió un error y se recuperó automáticamente.",
        AlreadyRunning = "Ya está abierta en la bandeja del sistema, al lado del reloj.",
        TabNotices = "Avisos",
        TabVoice = "Voz",
        TabGeneral = "General",
        NoticesSection = "Avisos de cobro",
        NoticesHow = "Cómo te pagaron",
        NoticesVoice = "Voz",
        NoticesScreen = "En pantalla",
        ChannelTransfer = "Transferencia",
        ChannelQr = "QR",
        ChannelLink = "Link de pago",
        NoticesHelp = "Si destildás las dos, ese tipo de cobro no te avisa. Igual lo ves en Movimientos de hoy.",
        VoiceOff = "Sin voz",
        VoiceOffWhy = "Por tus Ajustes, este tipo de cobro no se dice en voz alta.",
        PaymentToastHelp = "En pantalla: aparece un aviso al lado del reloj con el monto. Nunca muestra quién pagó.",
        PaymentToastTitle = "Pago recibido",
        ToastTransfer = "Transferencia recibida",
        ToastQr = "Cobro con QR",
        ToastLink = "Cobro con link de pago",
        ClosingSection = "Cierre de caja",
        ClosingToggle = "Avisar el cierre de caja",
        ClosingHelp = "A la hora que elijas, Fina avisa cuántos cobros entraron en el día. Nunca dice el monto: el total lo ves solo en la pantalla.",
        ClosingTime = "Hora del cierre",
        ClosingTimeHelp = "Cuenta los cobros desde las 00:00 hasta esta hora.",
        ConnectionSection = "Avisos de conexión",
        ConnectionWhat = "Qué pasó",
        ConnectionLostRow = "Se cortó la conexión",
        ConnectionRestoredRow = "Conexión restablecida",
        ConnectionHelp = "Avisa si la PC se queda sin internet o se corta Mercado Pago por más de 2 minutos, y cuando vuelve. Como mucho un aviso de corte cada media hora. Si destildás todo, no avisa.",
        ConnectionLostTitle = "Se cortó la conexión",
        ConnectionLostText = "No están llegando los avisos de cobro. Mientras tanto, revisá la app de Mercado Pago.",
        ConnectionRestoredTitle = "Conexión restablecida",
        ConnectionRestoredText = "Los avisos de cobro volvieron a funcionar.",
        ClosingTitle = d => "Cierre de caja · " + d.ToString("ddd dd/MM", CultureInfo.GetCultureInfo("es-AR")).Replace(".", ""),
        ClosingRange = (n, from, to) => $"{(n == 1 ? "1 cobro" : $"{n} cobros")} · de {from} a {to}",
        ClosingNone = "Hoy no entraron cobros.",
        ClosingSeeList = "Ver movimientos",
        ClosingFooter = "Cuenta los cobros de Mercado Pago que ZalsaRia detectó hoy, aunque la PC haya estado apagada.",
    };

    /// <summary>
    /// Chinese instance. Count, PlanDaysLeft and ClosingRange skip the singular form, so 1 and 5
    /// follow the same pattern.
    /// </summary>
    public static readonly UiStrings Zh = new()
    {
        Last = "最近一笔收款",
        Today = "今天",
        Speaking = "正在播报…",
        NoPay = "今天还没有收款。",
        Offline = "最近播报的收款",
        Repeat = "重播",
        Mute = "静音",
        Muted = "已静音",
        MutedChip = "已静音",
        History = "今日记录",
        Count = n => $"{n} 笔",
        Empty = "有兼容的收款时，会显示在这里。",
        Newer = "‹ 较新",
        Older = "较早 ›",
        PageRange = (a, b, n) => $"{a}–{b} / {n}",
        Announced = "已播报",
        MutedOut = "静音中",
        MutedWhy = "静音期间收到的款项：只显示，不播报。",
        Stale = "未播报",
        StaleWhy = "断线期间收到的款项：只显示，不播报。",
        Earlier = "已收到",
        EarlierWhy = "已保存的今日收款：只显示，不再播报。",
        Settings = "设置",
        Back = "返回",
        Volume = "音量",
        Language = "语言",
        LanguageHelp = "应用界面和语音播报都使用此语言。",
        Voice = "声音",
        Test = "试听",
        Speed = "语速",
        Slow = "慢",
        Normal = "正常",
        Fast = "快",
        Startup = "开机时自动启动",
        AccountLabel = "账户",
        CloseHint = "关闭窗口不会退出程序，它会继续在时钟旁的系统托盘中运行。",
        OpenLog = "打开技术日志",
        States = new Dictionary<ConnectionState, (string, string)>
        {
            // Same eight keys as in Es, which keeps StateLabel and StateDetail from throwing for
            // any of them when Zh is active.
            [ConnectionState.Connected] = ("已连接", "收到兼容的收款时会语音播报。"),
            [ConnectionState.Connecting] = ("正在连接…", "请稍候。在此期间不会播报收款。"),
            [ConnectionState.Reconnecting] = ("正在重新连接…", "连接中断。在此期间，请在 Mercado Pago 应用中查看收款。"),
            [ConnectionState.ResumingMissedEvents] = ("正在同步收款…", "正在获取断线期间收到的收款。"),
            [ConnectionState.Disconnected] = ("未连接", "目前收不到提醒。请检查电脑的网络。"),
            [ConnectionState.Unverified] = ("无法验证", "暂时无法验证您的账户。没有播报不代表没有收款。"),
            [ConnectionState.AuthorizationRequired] = ("需要重新连接 Mercado Pago",
                "与 Mercado Pago 的连接已中断。请打开您的面板并重新连接。在此之前不会播报收款。"),
            [ConnectionState.SubscriptionRequired] = ("订阅已到期",
                "免费试用已结束或尚未付款。请打开您的面板并点击「Activar con Mercado Pago」订阅。在此之前不会播报收款。"),
        },
        Banners = new Dictionary<ConnectionState, (string, string)>
        {
            // Same six banner keys as in Es. The SubscriptionRequired text quotes the Spanish
            // button label verbatim rather than translating it.
            [ConnectionState.Connecting] = ("正在连接…", "请稍候。在此期间不会播报收款。"),
            [ConnectionState.Reconnecting] = ("连接刚刚中断", "正在重新连接。在此期间，请在 Mercado Pago 应用中查看收款。"),
            [ConnectionState.Disconnected] = ("播报已暂停", "电脑没有网络。恢复之前不会播报收款。"),
            [ConnectionState.Unverified] = ("暂时无法确认收款", "没有播报不代表没有收到款项。请在 Mercado Pago 应用中查看。"),
            [ConnectionState.AuthorizationRequired] = ("请重新连接 Mercado Pago", "Mercado Pago 要求重新确认授权。在此之前不会播报收款。"),
            [ConnectionState.SubscriptionRequired] = ("订阅已到期", "免费试用已结束或尚未付款。请打开您的面板并点击「Activar con Mercado Pago」订阅。在此之前不会播报收款。"),
        },
        Listening = "播报已开启",
        MpConnected = "Mercado Pago 已连接",
        Sticker = "收款成功！",
        Retry = "立即重试",
        NoVoiceTitle = "缺少中文语音",
        NoVoiceText = "请在 Windows 设置 › 时间和语言 › 语音 中添加。",
        OpenSettings = "打开设置",
        NoVoiceList = "此语言没有 Windows 语音",
        NoVoiceRestart = "如果已安装但仍未显示，请退出 ZalsaRia 后重新打开。",
        SoundedWrong = "反馈",
        SoundedWrongHint = "金额读错了？通过 WhatsApp 发给我们最近一笔：只含金额和播报内容，不含付款人信息。",
        OpenSpeechSettings = "打开语音设置",
        MutedTitle = "播报已静音",
        MutedText = "收款会显示，但不会播报。",
        Unmute = "打开声音",
        OpenPanel = "打开我的面板",
        PlanTrial = "免费试用",
        PlanPaid = "订阅有效",
        PlanGrace = "待付款",
        PlanFree = "免费方案",
        PlanExpired = "订阅已到期",
        PlanDaysLeft = n => n == 0 ? "今天结束" : $"还剩 {n} 天",
        PlanAutoPay = "已开通自动付款",
        PlanPaidUntil = "已付至 {0}",
        PlanDiscount = "{0}% 折扣",
        PlanGraceUntil = "可继续使用至 {0}",
        PlanFreeText = "不收费",
        PlanExpiredText = "不会播报收款",
        PlanView = "查看方案",
        PlanActivate = "开通",
        PlanPay = "付款",
        TrayOpen = "打开窗口",
        TrayRepeat = "重播最近一笔收款",
        TrayTest = "测试扬声器",
        TrayExit = "退出",
        TrayUpdate = "检查更新",
        UpdateLatest = "已是最新版本（{0}）。",
        UpdateInstalling = "正在安装 {0} 版本，程序将自动重启。",
        UpdateFailed = "无法检查更新，请检查网络连接。",
        UpdateNotInstalled = "此副本未安装，无法更新。",
        UpdateChecking = "正在检查更新…",
        VersionLabel = "版本 {0}",
        StillRunning = "仍在时钟旁的系统托盘中运行。",
        AudioFailed = "无法播放声音。请检查扬声器。",
        Recovered = "发生错误，已自动恢复。",
        AlreadyRunning = "已在系统托盘中运行。",
        TabNotices = "通知",
        TabVoice = "语音",
        TabGeneral = "通用",
        NoticesSection = "收款通知",
        NoticesHow = "付款方式",
        NoticesVoice = "语音",
        NoticesScreen = "屏幕",
        ChannelTransfer = "转账",
        ChannelQr = "二维码",
        ChannelLink = "付款链接",
        NoticesHelp = "两项都不勾选时，这类收款不会提醒，但仍会显示在今日记录中。",
        VoiceOff = "无语音",
        VoiceOffWhy = "根据你的设置，这类收款不播报。",
        PaymentToastHelp = "屏幕：时钟旁会显示金额通知。从不显示付款人。",
        PaymentToastTitle = "收到付款",
        ToastTransfer = "收到转账",
        ToastQr = "二维码收款",
        ToastLink = "链接收款",
        ClosingSection = "每日结账",
        ClosingToggle = "每日结账提醒",
        ClosingHelp = "在你选择的时间，显示今天收到的笔数和总额。语音提醒目前仅支持西班牙语，且从不读出金额。",
        ClosingTime = "结账时间",
        ClosingTimeHelp = "统计从 00:00 到此时间的收款。",
        ConnectionSection = "网络连接提醒",
        ConnectionWhat = "情况",
        ConnectionLostRow = "网络断开了",
        ConnectionRestoredRow = "网络已恢复",
        ConnectionHelp = "电脑断网或 Mercado Pago 连接中断超过 2 分钟时提醒，恢复后也会提醒。断网提醒每半小时最多一次。全部取消勾选则不提醒。",
        ConnectionLostTitle = "网络断开了",
        ConnectionLostText = "目前收不到收款提醒。请先在 Mercado Pago 应用中查看。",
        ConnectionRestoredTitle = "网络已恢复",
        ConnectionRestoredText = "收款提醒已恢复正常。",
        ClosingTitle = d => $"每日结账 · {d:MM/dd}",
        ClosingRange = (n, from, to) => $"{n} 笔 · {from}–{to}",
        ClosingNone = "今天没有收款。",
        ClosingSeeList = "查看记录",
        ClosingFooter = "统计 ZalsaRia 今天检测到的 Mercado Pago 收款，即使电脑曾关机。",
    };

    /// <summary>
    /// Korean instance. Like Zh, it has no plural handling, and PlanDaysLeft treats only 0 as a
    /// special case.
    /// </summary>
    public static readonly UiStrings Ko = new()
    {
        Last = "최근 입금",
        Today = "오늘",
        Speaking = "안내 중…",
        NoPay = "오늘은 아직 입금이 없어요.",
        Offline = "마지막으로 안내한 입금",
        Repeat = "다시 듣기",
        Mute = "음소거",
        Muted = "소리 꺼짐",
        MutedChip = "음소거",
        History = "오늘 내역",
        Count = n => $"{n}건",
        Empty = "호환되는 입금이 들어오면 여기에 표시돼요.",
        Newer = "‹ 최신",
        Older = "이전 ›",
        PageRange = (a, b, n) => $"{a}–{b} / {n}",
        Announced = "안내함",
        MutedOut = "음소거",
        MutedWhy = "음소거 중에 들어온 입금이라 표시만 하고 안내하지 않아요.",
        Stale = "안내 안 함",
        StaleWhy = "연결이 끊긴 동안 들어온 입금이라 표시만 하고 안내하지 않아요.",
        Earlier = "받음",
        EarlierWhy = "이미 저장된 오늘 입금이에요. 표시만 하고 다시 안내하지 않아요.",
        Settings = "설정",
        Back = "뒤로",
        Volume = "볼륨",
        Language = "언어",
        LanguageHelp = "앱 화면과 음성 안내에 이 언어를 사용해요.",
        Voice = "목소리",
        Test = "들어보기",
        Speed = "속도",
        Slow = "느리게",
        Normal = "보통",
        Fast = "빠르게",
        Startup = "Windows 시작 시 실행",
        AccountLabel = "계정",
        CloseHint = "창을 닫아도 꺼지지 않고 시계 옆 알림 영역에서 계속 실행돼요.",
        OpenLog = "기술 로그 열기",
        States = new Dictionary<ConnectionState, (string, string)>
        {
            // Same eight state keys as in Es and Zh.
            [ConnectionState.Connected] = ("연결됨", "호환되는 입금이 들어오면 알려 드려요."),
            [ConnectionState.Connecting] = ("연결 중…", "잠시만요. 그동안은 입금을 안내하지 않아요."),
            [ConnectionState.Reconnecting] = ("다시 연결 중…", "연결이 끊겼어요. 그동안 Mercado Pago 앱에서 입금을 확인하세요."),
            [ConnectionState.ResumingMissedEvents] = ("입금 불러오는 중…", "연결이 끊긴 동안 들어온 입금을 확인하고 있어요."),
            [ConnectionState.Disconnected] = ("연결 끊김", "알림을 받지 못하고 있어요. PC의 인터넷을 확인하세요."),
            [ConnectionState.Unverified] = ("확인 불가", "지금은 계정을 확인할 수 없어요. 안내가 없다고 입금이 없는 것은 아니에요."),
            [ConnectionState.AuthorizationRequired] = ("Mercado Pago 다시 연결 필요",
                "Mercado Pago 연결이 끊겼어요. 내 패널을 열고 다시 연결해 주세요. 연결 전까지는 안내하지 않아요."),
            [ConnectionState.SubscriptionRequired] = ("구독 만료",
                "무료 체험이 끝났거나 결제가 필요해요. 내 패널을 열고 «Activar con Mercado Pago»를 눌러 주세요. 구독 전까지는 안내하지 않아요."),
        },
        Banners = new Dictionary<ConnectionState, (string, string)>
        {
            // Same six banner keys as in the other instances, again leaving out Connected and
            // ResumingMissedEvents.
            [ConnectionState.Connecting] = ("연결 중…", "잠시만요. 그동안은 입금을 안내하지 않아요."),
            [ConnectionState.Reconnecting] = ("잠깐 연결이 끊겼어요", "다시 연결하고 있어요. 그동안 Mercado Pago 앱에서 입금을 확인하세요."),
            [ConnectionState.Disconnected] = ("알림이 잠시 멈췄어요", "PC가 인터넷에 연결되어 있지 않아요. 연결될 때까지 안내하지 않아요."),
            [ConnectionState.Unverified] = ("입금을 확인할 수 없어요", "안내가 없다고 입금이 없는 건 아니에요. Mercado Pago 앱을 확인하세요."),
            [ConnectionState.AuthorizationRequired] = ("Mercado Pago를 다시 연결하세요", "Mercado Pago가 접근 확인을 다시 요청했어요. 그전까지는 안내하지 않아요."),
            [ConnectionState.SubscriptionRequired] = ("구독 만료", "무료 체험이 끝났거나 결제가 필요해요. 내 패널을 열고 «Activar con Mercado Pago»를 눌러 주세요. 구독 전까지는 안내하지 않아요."),
        },
        Listening = "알림 켜짐",
        MpConnected = "Mercado Pago 연결됨",
        Sticker = "입금!",
        Retry = "지금 다시 시도",
        NoVoiceTitle = "한국어 음성이 없어요",
        NoVoiceText = "Windows 설정 › 시간 및 언어 › 음성에서 추가하세요.",
        OpenSettings = "설정 열기",
        NoVoiceList = "이 언어의 Windows 음성이 없어요",
        NoVoiceRestart = "설치했는데 보이지 않으면 ZalsaRia를 종료하고 다시 여세요.",
        SoundedWrong = "알리기",
        SoundedWrongHint = "금액이 이상하게 들렸나요? 마지막 금액을 WhatsApp으로 보내 주세요: 금액과 문장만, 보낸 사람 정보는 없어요.",
        OpenSpeechSettings = "음성 설정 열기",
        MutedTitle = "소리가 꺼져 있어요",
        MutedText = "입금은 표시되지만 소리로 안내하지 않아요.",
        Unmute = "소리 켜기",
        OpenPanel = "내 패널 열기",
        PlanTrial = "무료 체험",
        PlanPaid = "구독 중",
        PlanGrace = "결제 필요",
        PlanFree = "무료 플랜",
        PlanExpired = "구독 만료",
        PlanDaysLeft = n => n == 0 ? "오늘 종료" : $"{n}일 남음",
        PlanAutoPay = "자동 결제 설정됨",
        PlanPaidUntil = "{0}까지 결제됨",
        PlanDiscount = "{0}% 할인",
        PlanGraceUntil = "{0}까지 계속 사용 가능",
        PlanFreeText = "요금 없음",
        PlanExpiredText = "입금을 안내하지 않아요",
        PlanView = "플랜 보기",
        PlanActivate = "시작하기",
        PlanPay = "결제하기",
        TrayOpen = "창 열기",
        TrayRepeat = "최근 입금 다시 듣기",
        TrayTest = "스피커 테스트",
        TrayExit = "종료",
        TrayUpdate = "업데이트 확인",
        UpdateLatest = "최신 버전이에요 ({0}).",
        UpdateInstalling = "{0} 버전을 설치하고 있어요. 앱이 자동으로 다시 시작돼요.",
        UpdateFailed = "업데이트를 확인하지 못했어요. 인터넷 연결을 확인하세요.",
        UpdateNotInstalled = "설치된 버전이 아니라서 업데이트되지 않아요.",
        UpdateChecking = "업데이트 확인 중…",
        VersionLabel = "버전 {0}",
        StillRunning = "시계 옆에서 계속 실행 중이에요.",
        AudioFailed = "소리를 재생할 수 없어요. 스피커를 확인하세요.",
        Recovered = "오류가 발생했지만 자동으로 복구했어요.",
        AlreadyRunning = "이미 알림 영역에서 실행 중이에요.",
        TabNotices = "알림",
        TabVoice = "음성",
        TabGeneral = "일반",
        NoticesSection = "입금 알림",
        NoticesHow = "결제 방법",
        NoticesVoice = "음성",
        NoticesScreen = "화면",
        ChannelTransfer = "이체",
        ChannelQr = "QR",
        ChannelLink = "결제 링크",
        NoticesHelp = "둘 다 끄면 이 결제는 알리지 않아요. 오늘 내역에는 그대로 보여요.",
        VoiceOff = "음성 꺼짐",
        VoiceOffWhy = "설정에 따라 이 결제는 소리로 안내하지 않아요.",
        PaymentToastHelp = "화면: 시계 옆에 금액 알림이 떠요. 보낸 사람은 절대 표시하지 않아요.",
        PaymentToastTitle = "입금 받음",
        ToastTransfer = "이체 받음",
        ToastQr = "QR 결제 받음",
        ToastLink = "링크 결제 받음",
        ClosingSection = "마감",
        ClosingToggle = "하루 마감 알림",
        ClosingHelp = "선택한 시간에 오늘 받은 건수와 합계를 보여줘요. 음성 알림은 현재 스페인어만 지원하며, 금액은 절대 말하지 않아요.",
        ClosingTime = "마감 시간",
        ClosingTimeHelp = "00:00부터 이 시간까지의 입금을 세요.",
        ConnectionSection = "연결 알림",
        ConnectionWhat = "상황",
        ConnectionLostRow = "연결이 끊겼습니다",
        ConnectionRestoredRow = "연결이 복구되었습니다",
        ConnectionHelp = "PC 인터넷이나 Mercado Pago 연결이 2분 넘게 끊기면 알리고, 다시 연결되면 또 알려요. 끊김 알림은 30분에 한 번까지만. 모두 해제하면 알리지 않아요.",
        ConnectionLostTitle = "연결이 끊겼습니다",
        ConnectionLostText = "지금은 입금 알림을 받지 못해요. Mercado Pago 앱을 확인하세요.",
        ConnectionRestoredTitle = "연결이 복구되었습니다",
        ConnectionRestoredText = "입금 알림이 다시 작동해요.",
        ClosingTitle = d => $"마감 · {d:MM/dd}",
        ClosingRange = (n, from, to) => $"{n}건 · {from}–{to}",
        ClosingNone = "오늘은 입금이 없었어요.",
        ClosingSeeList = "내역 보기",
        ClosingFooter = "PC가 꺼져 있었어도 ZalsaRia가 오늘 감지한 Mercado Pago 입금을 세요.",
    };
}
