/*
 * A ViewModel03 whose LowPassPath is "LXO2", exported as a new instance per import.
 */
using System.ComponentModel.Composition;

namespace brataVia.Features.OutputChannel
{
	[PartCreationPolicy(CreationPolicy.NonShared)]
	[Export]
	public class ViewModel04 : ViewModel03
	{
		protected override string LowPassPath
		{
			get { return "LXO2"; }
		}
	}
}
