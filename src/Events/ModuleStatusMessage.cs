/*
 * Carries one module's status: an integer for each of Dc, Clip, Sc, Hpf and Mute on each of its
 * two channels, plus one Bridged value. All members are virtual auto-properties with no logic.
 */
namespace brataVia.Events
{
    public class ModuleStatusMessage
    {
        public virtual Model.Module MessageModule { get; set; }
        public virtual int Dc1 { get; set; }
        public virtual int Dc2 { get; set; }
        public virtual int Clip1 { get; set; }
        public virtual int Clip2 { get; set; }
        public virtual int Sc1 { get; set; }
        public virtual int Sc2 { get; set; }
        public virtual int Hpf1 { get; set; }
        public virtual int Hpf2 { get; set; }
        public virtual int Mute1 { get; set; }
        public virtual int Mute2 { get; set; }
        public virtual int Bridged { get; set; }
    }
}
