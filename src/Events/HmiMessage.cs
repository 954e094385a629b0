/*
 * Message holding an echoed command name and its data, plus an argument count and two arguments.
 */
namespace brataVia.Events
{
    public class HmiMessage
    {
        public virtual string CommandEcho { get; set; }
        public virtual string Data { get; set; }
        public virtual int NumberOfArguments { get; set; }
        public virtual string FirstArgument { get; set; }
        public virtual string SecondArgument { get; set; }
    }
}
