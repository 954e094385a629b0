using brataVia.Events;
using brataVia.Infrastructure;
using System;

namespace brataVia.Device.Responses
{
    public class HmiResponse : ParseBase
    {
        /// <summary>
        /// Fixed columns: echo 24 chars from 1, argument count 1 char at 25, arguments 10 chars at
        /// 26 and 36, length 3 chars at 46, payload from 50.
        /// </summary>
        private const int ArgumentLength = 10;
        private const int ByteSize = 1;
        private const int DataPosition = 50;
        private const int EchoLength = 24;
        private const int EchoPosition = 1 * ByteSize;
        private const int FirstArgumentPosition = 26;
        private const int MessageLength = 46;
        private const int MessageSize = 3;
        private const int NumberOfArgumentsPosition = 25;
        private const int SecondArgumentPosition = 36;

        public HmiResponse(ResponseData response)
        {
            CommandEcho = response.RawData.Substring(EchoPosition, EchoLength).TrimEnd();

            // Raw data shorter than 49 chars, or non-numeric length text, throws here.
            Length = Convert.ToInt32(response.RawData.Substring(MessageLength, MessageSize).TrimEnd());

            //There seems to be a some unusual bits of stuff in the returned data sometimes.
            //From callabex docs: Sending 257 echoes everything sent to the device, which allows us to disregard the length
            //value.
            //This is not what we get.
            //If we look for the length of the string, we see the hidden characters too.
            //If we jump over these characters the whole thing falls apart.
            //Get the length and if it's broken, don't create a command.
            if (Length > 200)
            {
                return;
            }

            // Length counts from the start of the raw data, so the payload is Length - 50 chars; a
            // Length below 50 or past the end throws.
            Data = response.RawData.Substring(DataPosition, Length - DataPosition).TrimEnd();

            NumberOfArguments = Convert.ToInt32(response.RawData.Substring(NumberOfArgumentsPosition, ByteSize));

            // Any other count leaves both arguments null, yet the message is still sent.
            switch (NumberOfArguments)
            {
                case 1:
                    FirstArgument = response.RawData.Substring(FirstArgumentPosition, ArgumentLength).TrimEnd();
                    break;

                case 2:
                    FirstArgument = response.RawData.Substring(FirstArgumentPosition, ArgumentLength).TrimEnd();
                    SecondArgument = response.RawData.Substring(SecondArgumentPosition, ArgumentLength).TrimEnd();
                    break;
            }

            var message = new HmiMessage
                {
                    CommandEcho = CommandEcho,
                    Data = Data,
                    NumberOfArguments = NumberOfArguments,
                    FirstArgument = FirstArgument,
                    SecondArgument = SecondArgument
                };

            // Constructing a HmiResponse publishes the message as a side effect.
            DeviceMessageBus.Send(message);
        }

        //raw data
        public string CommandEcho { get; private set; }

        public int Length { get; private set; }

        //Payload
        public string Data { get; private set; }

        public int NumberOfArguments { get; private set; }

        public string FirstArgument { get; private set; }

        public string SecondArgument { get; private set; }
    }
}
