/*
 * Holds a response's raw text in one overridable string property.
 */
namespace brataVia.Device.Responses
{
    public class ResponseData
    {
        public virtual string RawData { get; set; }
    }
}
