/*
 * Shows the device's Ethernet IP and MAC addresses. GetValues sends auxiliary requests 0 and 1,
 * Handle stores the matching replies, and UpdateIpAddress validates the edited IP before sending
 * it as auxiliary command 5.
 */
using brataVia.Device.Commands;
using brataVia.Events;
using brataVia.Infrastructure;
using Caliburn.Micro;


namespace brataVia.Features.SystemPage
{
  public class EthernetDataView : IHandle<AuxillaryMessage>
  {
    public EthernetDataView()
    {
      IpAddress = new ViewProperty<string>();
      MacAddress = new ViewProperty<string>();

      DeviceMessageBus.Subscribe(this);
    }

    public virtual ViewProperty<string> IpAddress { get; private set; }
    public virtual ViewProperty<string> MacAddress { get; private set; }

    public void Handle(AuxillaryMessage info)
    {
      switch (info.Command)
      {
        // Other command numbers are ignored, and the MAC is stored upper-cased.
        case 0:
          IpAddress.UpdateValue = info.Data;
          break;
        case 1:
          MacAddress.UpdateValue = info.Data.ToUpperInvariant();
          break;
      }
    }

    public void GetValues()
    {
      CommandBus.Execute(new AuxCommand(0));
      CommandBus.Execute(new AuxCommand(1));
    }

    public void UpdateIpAddress()
    {
      var value = IpAddress.Value.Split('.');
      if (!ValidateIpAddress(value))
      {
        // An invalid entry is not sent; re-reading the values puts the device's address back in
        // place of the edited text.
        GetValues(); return;
      }

      var valueToSend = string.Format("{0} {1} {2} {3}", value[0], value[1], value[2], value[3]);
      CommandBus.Execute(new AuxCommand(5, valueToSend));
    }

    private static bool ValidateOctect(string octect)
    {
      short value;
      // short.TryParse rejects non-numbers and the range check then limits each octet to 0 to 255,
      // so "256" fails.
      if (short.TryParse(octect, out value))
      {
        if ((value >= 0) && (value <= 255))
          return true;
      }

      return false;
    }

    private static bool ValidateIpAddress(string[] ipaddress)
    {
      if (ipaddress.Length != 4) return false;
      if (ValidateOctect(ipaddress[0]) && ValidateOctect(ipaddress[1]) && ValidateOctect(ipaddress[2]) && ValidateOctect(ipaddress[3]))
        return true;

      return false;
    }
  }
}
