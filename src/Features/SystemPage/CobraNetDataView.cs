/*
 * Keeps the network interface's IP address, MAC address and firmware summary for the system page
 * in step with the device. GetValues sends six queries. Each reply arrives as an HmiMessage whose
 * CommandEcho selects the field to update. The four firmware parts are gathered in an array and
 * shown as one string. UpdateIpAddress sends an edited address back, or re-queries the device when
 * the edit fails validation.
 */
using System;
using brataVia.Device.Commands;
using brataVia.Events;
using brataVia.Infrastructure;
using Caliburn.Micro;

namespace brataVia.Features.SystemPage
{
	public class CobraNetDataView : IHandle<HmiMessage>
	{
		private readonly bool mInitialized;
		/// <summary>
		/// Slots 0 to 3 hold major, minor, protocol and hardware platform, in the order Handle
		/// fills them.
		/// </summary>
		private readonly string[] mFirmwareData = new string[4];

		public CobraNetDataView()
		{
			IpAddress = new ViewProperty<string>();
			MacAddress = new ViewProperty<string>();
			FirmwareInfo = new ViewProperty<string>();
			mInitialized = true;
			DeviceMessageBus.Subscribe(this);
		}

		public virtual ViewProperty<string> IpAddress { get; private set; }

		public virtual ViewProperty<string> MacAddress { get; private set; }

		public virtual ViewProperty<string> FirmwareInfo { get; private set; }

		public void Handle(HmiMessage info)
		{
			switch (info.CommandEcho)
			{
				case "ipMonCurrentIP":
					IpAddress.UpdateValue = info.Data;
					break;
				case "ifPhysAddress":
					MacAddress.UpdateValue = info.Data.ToUpperInvariant();
					break;
				case "firmwareMajorVersion":
					mFirmwareData[0] = info.Data;
					break;
				case "firmwareMinorVersion":
					mFirmwareData[1] = info.Data;
					break;
				case "firmwareProtocolVersion":
					mFirmwareData[2] = info.Data;
					break;
				case "firmwareHardwarePlatform":
					mFirmwareData[3] = info.Data;
					break;
			}

			// Rebuilt after every message, including unrelated ones; parts not yet received format
			// as empty text. Example: protocol 2, major 1 and minor 5 show as "2.1.5".
			SetFirmwareInfo();
		}

		private void SetFirmwareInfo()
		{
			FirmwareInfo.UpdateValue = string.Format("Firmware Version : {0}.{1}.{2}   Processor : {3}",
				mFirmwareData[2], mFirmwareData[0], mFirmwareData[1], mFirmwareData[3]);
		}

		public void GetValues()
		{
			if (!mInitialized)
			{
				return;
			}

			CommandBus.Execute(new FirmwareMajorVersionCommand());
			CommandBus.Execute(new FirmwareMinorVersionCommand());
			CommandBus.Execute(new FirmwareProtocolVersionCommand());
			CommandBus.Execute(new FirmwareHardwarePlatformCommand());
			CommandBus.Execute(new IpMonCurrentIPCommand());
			CommandBus.Execute(new IfPhysAddressCommand());
		}

		public void UpdateIpAddress()
		{
			string[] addresses = IpAddress.Value.Split('.');

			// A string without exactly three dots is dropped without sending anything.
			if (addresses.Length != 4)
				return;

			if (!ValidateIpAddress(addresses))
			{
				// Re-reading both values puts the device's address back into the view in place of
				// the rejected edit.
				CommandBus.Execute(new IpMonCurrentIPCommand());
				CommandBus.Execute(new IfPhysAddressCommand());

				return;
			}

			byte[] bytes = new byte[8]
				{
					Convert.ToByte(Convert.ToInt32(addresses[0])),
					Convert.ToByte(Convert.ToInt32(addresses[1])),
					Convert.ToByte(Convert.ToInt32(addresses[2])),
					Convert.ToByte(Convert.ToInt32(addresses[3])),
					0x00,
					0x00,
					0x00,
					0x00
				};

			long result = BitConverter.ToInt64(bytes, 0);

			string commandName = "ipMonStaticIP";
			string command = string.Format("{0} {1}", commandName, result);
			CommandBus.Execute(new SimpleHmiSetCommand(command));

			commandName = "ipMonCurrentIP";
			command = string.Format("{0} {1}", commandName, result);
			CommandBus.Execute(new SimpleHmiSetCommand(command));
		}

		private static bool ValidateOctect(string octect)
		{
			const short minOctect = 0;
			const short maxOctect = 255;
			short result;

			if (Int16.TryParse(octect, out result) && (result >= minOctect && result <= maxOctect))
			{
				return true;
			}

			return false;
		}

		private static bool ValidateIpAddress(string[] ipaddress)
		{
			if (ipaddress.Length != 4)
			{
				return false;
			}

			if (ValidateOctect(ipaddress[0]) && ValidateOctect(ipaddress[1])
				&& ValidateOctect(ipaddress[2]) && ValidateOctect(ipaddress[3]))
			{
				return true;
			}

			return false;
		}
	}
}
