/*
 * Event payload carrying a set of integer device fault and status values, with one property per
 * reported item.
 */
namespace brataVia.Events
{
    public class FaultStatusMessage
    {
        public virtual int OvrVol { get; set; }
        public virtual int OvrCur { get; set; }
        public virtual int LocalRemote { get; set; }
        public virtual int Rs485Comm { get; set; }
        public virtual int StandBy { get; set; }
    }
}
