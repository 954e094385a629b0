/*
 * Walks a raw response after its 3-character prefix, cutting it into records ended by backspace
 * characters. Each record's first two characters are parsed as single digits and the remainder is
 * extracted.
 */
namespace brataVia.Device.Responses
{
    public class DspResponse
    {
        public DspResponse(ResponseData response)
        {
            var data = response.RawData.Substring(3);
            while (data != null)
            {
                // Stops once fewer than 5 characters remain.
                if (data.Length < 5)
                {
                    break;
                }

                var offSet = data.IndexOf('\b');
                // Stops when there is no delimiter (-1) or the delimiter sits at index 0 or 1.
                if (offSet <= 1)
                {
                    data = null;
                    break;
                }

                // Throws FormatException if these characters are not digits.
                System.Convert.ToInt32(data.Substring(1, 1)); //Jepfield
                System.Convert.ToInt32(data.Substring(0, 1)); //Parameter set
                var dataString = data.Substring(0, offSet);
                dataString = dataString.Remove(0, 2);
                data = data.Remove(0, offSet + 1);
            }
        }
    }
}
