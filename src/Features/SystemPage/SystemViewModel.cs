/*
 * Composes the system page from its RS-485, CobraNet and Ethernet views and asks each for its
 * current values as soon as it is constructed. Each public setter forwards one user action to the
 * view that owns that setting, and Update re-reads all three.
 */
using System.ComponentModel.Composition;

namespace brataVia.Features.SystemPage
{
  [Export]
  [PartCreationPolicy(CreationPolicy.NonShared)]
  public class SystemViewModel
  {
    public SystemViewModel()
    {
      Rs485Data = new Rs485DataView();
      CobraNetData = new CobraNetDataView();
      EthernetData = new EthernetDataView();
      Update();

      Infrastructure.DeviceMessageBus.Subscribe(this);
    }

    public virtual Rs485DataView Rs485Data { get; private set; }
    public virtual CobraNetDataView CobraNetData { get; private set; }
    public virtual EthernetDataView EthernetData { get; private set; }

    public void Update()
    {
      // Requests are only sent here; the values arrive later, e.g. EthernetDataView fills them in
      // through its Handle.
      Rs485Data.GetValues();
      CobraNetData.GetValues();
      EthernetData.GetValues();
    }

    public void BridgeStatusSet()
    {
      Rs485Data.UpdateBridgeStatus();
    }

    public void AddressSet()
    {
      Rs485Data.UpdateAddress();
    }

    public void PortModeSet()
    {
      Rs485Data.UpdatePortMode();
    }

    public void RemoteMacAddressSet()
    {
      Rs485Data.UpdateMacAddress();
    }

    public void CobraNetAddressSet()
    {
      CobraNetData.UpdateIpAddress();
    }

    public void EthernetAddressSet()
    {
      EthernetData.UpdateIpAddress();
    }
  }
}
