/*
 * Holds four double readings, all virtual so derived types can override them.
 */
using System;

namespace brataVia.Events
{
    public class PowerSupplyMessage
    {
        public virtual Double Temperature { get; set; }
        public virtual Double FiveVolt { get; set; }
        public virtual Double FifteenVolt { get; set; }
        public virtual Double Vcc { get; set; }
    }
}
