/*
 * Sends custom ESP8266 command strings, optionally appending a newline, and sets an unsigned delay
 * for those commands.
 */
namespace Valmetra.Photo3DStudio.TurntableControl.Interfaces
{
  using System.Threading.Tasks;
  using Common.Interfaces;

  public interface IWiFiSettingsProvider : ITurntableApiComponent, IDeviceApiComponent
  {
    Task SetCustomEsp8266CommandsDelay(uint delay);

    Task ExecuteCustomEsp8266CommandAppendNewline(string esp8266Command);

    Task ExecuteCustomEsp8266Command(string esp8266Command);
  }
}
