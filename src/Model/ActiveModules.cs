/*
 * Decodes a module-presence value whose top four bits of the low byte flag modules 1 to 4, from
 * 0x80 for module 1 down to 0x10 for module 4; the lower bits are ignored.
 */
namespace brataVia.Model
{
	public class ActiveModules
	{
		private const byte mModule1 = 0x80;
		private const byte mModule2 = 0x40;
		private const byte mModule3 = 0x20;
		private const byte mModule4 = 0x10;

		public ActiveModules(int moduleValue)
		{
			Module1 = ((mModule1 & moduleValue) != 0);
			Module2 = ((mModule2 & moduleValue) != 0);
			Module3 = ((mModule3 & moduleValue) != 0);
			Module4 = ((mModule4 & moduleValue) != 0);
		}

		public virtual bool Module1 { get; private set; }

		public virtual bool Module2 { get; private set; }

		public virtual bool Module3 { get; private set; }

		public virtual bool Module4 { get; private set; }

		/// <summary>
		/// Example: 0xA0 sets modules 1 and 3, giving 2.
		/// </summary>
		public int GetTotalActiveModules()
		{
			int total = 0;

			if (Module1)
			{
				total++;
			}

			if (Module2)
			{
				total++;
			}

			if (Module3)
			{
				total++;
			}

			if (Module4)
			{
				total++;
			}

			return total;
		}
	}
}
