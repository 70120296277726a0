namespace Valmetra.Photo3DStudio.Core.ViewModels
{
    /// <summary>
    /// Encryption of the turntable's own Wi-Fi access point; the value is the AT+CWSAP encryption code.
    /// </summary>
    public enum WiFiHostEncryption
    {
        Open = 0,
        WpaPsk = 2,
        Wpa2Psk = 3,
        WpaWpa2Psk = 4,
    }
}
