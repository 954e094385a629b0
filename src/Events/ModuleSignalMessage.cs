/*
 * Decodes one module's input levels and output readings from a status string in which the modules'
 * blocks sit back to back. The constructor records the module, then counts the active modules
 * numbered below it to find where its block starts. Calculate reads two-unit fields relative to
 * that start. Input fields become signed levels through fixed linear scales. Each output combines
 * a raw field with two bits from a shared high-bits field before dividing. ZeroModule clears every
 * reading but keeps the module.
 */
using brataVia.Infrastructure;
using brataVia.Model;
using DataPosition = brataVia.Infrastructure.DataPosition;

namespace brataVia.Events
{
	public class ModuleSignalMessage : ParseBase
	{
		private const byte Oc1 = 0x03;
		private const int Oc1Shift = 8;
		private const byte Oc2 = 0x0C;
		private const int Oc2Shift = 6;
		private const int OutVoltCurDivisor = 0x0029;
		private const byte Ov1 = 0x30;
		private const int Ov1Shift = 4;
		private const byte Ov2 = 0xC0;
		private const int Ov2Shift = 2;
		private const int PreAttnLwrLimit = 0x40;

		private const int highBits = 2 * 9;
		private const int Input1Post = 4;
		private const int Input1Pre = 2;
		private const int Input2Post = 8;
		private const int Input2Pre = 6;
		private const int ModuleOffset = 18;
		private const int output1_Current = 10;
		private const int output1_Voltage = 14;
		private const int output2_Current = 12;
		private const int output2_Voltage = 16;

		public ModuleSignalMessage(string data, Module module, ActiveModules activeModules)
		{
			// Must precede CalculateOffset, which switches on it.
			CurrentModule = module;
			Calculate(data, CalculateOffset(activeModules));
		}

		public Module CurrentModule { get; private set; }

		public double Input1PreSignal { get; private set; }

		public double Input1PostSignal { get; private set; }

		public double Input2PreSignal { get; private set; }

		public double Input2PostSignal { get; private set; }

		public int HighBits { get; private set; }

		public double Output1Current { get; private set; }

		public double Output1Voltage { get; private set; }

		public double Output2Current { get; private set; }

		public double Output2Voltage { get; private set; }

		private void Calculate(string data, int offset)
		{
			DataPosition input1PreSignalPosition = CreatePosition(Input1Pre, 2, offset);
			DataPosition input1PostSignalPosition = CreatePosition(Input1Post, 2, offset);
			DataPosition input2PreSignalPosition = CreatePosition(Input2Pre, 2, offset);
			DataPosition input2PostSignalPosition = CreatePosition(Input2Post, 2, offset);
			DataPosition hiBitsPosition = CreatePosition(highBits, 2, offset);
			DataPosition ch1CurrentPosition = CreatePosition(output1_Current, 2, offset);
			DataPosition ch1VoltPosition = CreatePosition(output1_Voltage, 2, offset);
			DataPosition ch2CurrentPosition = CreatePosition(output2_Current, 2, offset);
			DataPosition ch2VoltPosition = CreatePosition(output2_Voltage, 2, offset);

			Input1PreSignal = CalculatePreSignal(GetInteger(data, input1PreSignalPosition));
			Input1PostSignal = CalculatePostSignal(GetInteger(data, input1PostSignalPosition));
			Input2PreSignal = CalculatePreSignal(GetInteger(data, input2PreSignalPosition));
			Input2PostSignal = CalculatePostSignal(GetInteger(data, input2PostSignalPosition));
			// Assigned before the four outputs because CalculateOutput reads HighBits.
			HighBits = GetInteger(data, hiBitsPosition);
			Output1Current = CalculateOutput(GetInteger(data, ch1CurrentPosition), Oc1, Oc1Shift);
			Output1Voltage = CalculateOutput(GetInteger(data, ch1VoltPosition), Ov1, Ov1Shift);
			Output2Current = CalculateOutput(GetInteger(data, ch2CurrentPosition), Oc2, Oc2Shift);
			Output2Voltage = CalculateOutput(GetInteger(data, ch2VoltPosition), Ov2, Ov2Shift);
		}

		private static DataPosition CreatePosition(int position, int length, int offset)
		{
			return new DataPosition(position + offset, length);
		}

		/// <summary>
		/// Each active module numbered below the current one adds 18 positions, and inactive ones
		/// take no space. Example: Module3 with Module1 and Module2 active starts at 36; with only
		/// Module2 active it starts at 18. An unrecognised module is treated like Module1.
		/// </summary>
		private int CalculateOffset(ActiveModules activeModules)
		{
			switch (CurrentModule)
			{
				case Module.Module1:
					return 0;
				case Module.Module2:
					{
						int currentOffset = 0;

						if (activeModules.Module1)
							currentOffset += ModuleOffset;

						return currentOffset;
					}
				case Module.Module3:
					{
						int currentOffset = 0;

						if (activeModules.Module1)
							currentOffset += ModuleOffset;

						if (activeModules.Module2)
							currentOffset += ModuleOffset;

						return currentOffset;
					}
				case Module.Module4:
					{
						int currentOffset = 0;

						if (activeModules.Module1)
							currentOffset += ModuleOffset;

						if (activeModules.Module2)
							currentOffset += ModuleOffset;

						if (activeModules.Module3)
							currentOffset += ModuleOffset;

						return currentOffset;
					}
				default:
					return 0;
			}
		}

		private static double CalculatePreSignal(int rawValue)
		{
			// Each raw step is 0.25. Example: raw 0x40 gives -24, and raw 0x80 gives (128 - 64) *
			// 0.25 - 24 = -8.
			return (rawValue - PreAttnLwrLimit) * 0.25 - 24;
		}

		private static double CalculatePostSignal(int rawValue)
		{
			// Example: raw 160 gives 0, and raw 0 gives -40.
			return rawValue * 0.25 - 40;
		}

		private double CalculateOutput(int rawValue, byte offset, int shift)
		{
			// Each mask/shift pair moves two bits of HighBits into bits 8 and 9, forming a ten-bit
			// value with the raw field. Example: HighBits 0xFF, mask 0x03, shift 8, raw 82 gives
			// 0x300 | 82 = 850, and 850 / 41 = 20, because integer division drops the remainder
			// before the result becomes a double.
			int masked = HighBits & offset;
			int shifted = masked << shift;
			int orred = rawValue | shifted;
			int divided = orred / OutVoltCurDivisor;
			return divided;
		}

		public void ZeroModule()
		{
			Input1PreSignal = 0;
			Input1PostSignal = 0;
			Input2PreSignal = 0;
			Input2PostSignal = 0;
			HighBits = 0;
			Output1Current = 0;
			Output1Voltage = 0;
			Output2Current = 0;
			Output2Voltage = 0;
		}
	}
}
