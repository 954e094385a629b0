/*
 * Moves DSP presets between preset slots, the device and .cfg files. StoreDsp takes the preset
 * string from DspProcessor and sends it through ProcessPresetData, which splits it into paged
 * PresetCommand messages. RecallDsp dispatches one of four recall commands by slot. StoreFile
 * writes the preset text to a user-chosen file, plus a copy split into 256-character lines.
 * RecallFile reads a one-line file and sends it the same way as StoreDsp. The four Can* facts
 * depend only on IsRunningCommand, and the constructor subscribes to the device message bus and
 * sets the bootstrapper's wait time.
 */
using System;
using System.ComponentModel.Composition;
using System.IO;
using System.Threading;
using brataVia.Device;
using brataVia.Device.Commands;
using brataVia.Device.DspElements;
using brataVia.Events;
using brataVia.Infrastructure;
using Microsoft.Win32;

namespace brataVia.Features.Preset
{
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class PresetViewModel
    {
        private const int PollTime = 1000;
        /// <summary>
        /// Page size in characters; preset data is split, sent and written in units of this size.
        /// </summary>
        private const int PresetPageSizeBytes = 256;

        public PresetViewModel()
        {
            SelectedPreset = new ViewProperty<int>(0);
            DeviceMessageBus.Subscribe(this);
            SetPollTime();
            IsRunningCommand = new ViewProperty<bool>();
        }

        public ViewProperty<bool> IsRunningCommand { get; private set; }

        public Fact CanStoreDsp
        {
            get { return GetState(); }
        }

        public Fact CanRecallDsp
        {
            get { return GetState(); }
        }

        public Fact CanStoreFile
        {
            get { return GetState(); }
        }

        public Fact CanRecallFile
        {
            get { return GetState(); }
        }

        public ViewProperty<int> SelectedPreset { get; private set; }

        private static void SetPollTime()
        {
            BootStrapper.SetWaitTime(PollTime);
        }

        /// <summary>
        /// Each call builds a new Fact over IsRunningCommand, so every Can* property re-reads it on
        /// change and is true only while no command is flagged as running.
        /// </summary>
        private Fact GetState()
        {
            return new Fact(IsRunningCommand, () => !IsRunningCommand.Value);
        }

        #region Public Methods

        public void StoreDsp()
        {
            // A negative selection stops here, before any device call.
            if(SelectedPreset.Value < 0) return;
            DspProcessor processor = DspProcessor.GetInstance();
            string value = processor.SendDspPreset(SelectedPreset.Value, PresetSendType.SendToSocket);
            // Nothing is sent when the processor returns null or an empty string.
            if (string.IsNullOrEmpty(value)) return;
            ProcessPresetData(value);
        }

        public void RecallDsp()
        {
            if (SelectedPreset.Value < 0) return;
            // The flag is raised before the dispatch and cleared after it, so bound facts report
            // false in between.
            IsRunningCommand.UpdateValue = true;
            // Slots 0 to 3 map to recall commands 1 to 4; any other slot dispatches nothing.
            switch (SelectedPreset)
            {
                case 0:
                    CommandBus.Execute(new Preset1RecallCommand());
                    break;
                case 1:
                    CommandBus.Execute(new Preset2RecallCommand());
                    break;
                case 2:
                    CommandBus.Execute(new Preset3RecallCommand());
                    break;
                case 3:
                    CommandBus.Execute(new Preset4RecallCommand());
                    break;
            }
            IsRunningCommand.UpdateValue = false;
        }

        public void StoreFile()
        {
            if (SelectedPreset.Value < 0) return;
            DspProcessor processor = DspProcessor.GetInstance();
            // The preset text is fetched before the dialog opens, so it is requested even if the
            // user cancels.
            string preset = processor.SendDspPreset(SelectedPreset.Value, PresetSendType.SendToFile);
            var dialog = new SaveFileDialog
            {
                Title = "Save Preset Configuration To File",
                Filter = "CFG files (*.cfg)|*.cfg|All files (*.cfg)|*.*",
                FileName = string.Format("preset{0}.cfg", SelectedPreset.Value + 1),
                DefaultExt = "cfg",
                InitialDirectory = GetCurrentDirectory()
            };

            if (dialog.ShowDialog() != true) return;
            string targetPath = dialog.FileName;
            // The file holds the preset as one line followed by CRLF, which matches SendPreset's
            // rule that a file read back must have exactly one line.
            File.WriteAllText(targetPath, preset + "\r\n");
            // Also writes presetChopped.txt, a relative path and so placed in the current working
            // directory, with one page per line.
            WritePresetToFile(preset);
        }

        public void RecallFile()
        {
            SendPreset();
        }

        private static string GetCurrentDirectory()
        {
            return AppDomain.CurrentDomain.BaseDirectory;
        }

        public void SendPreset()
        {
            if (SelectedPreset.Value < 0) return;
            var dialog = new OpenFileDialog
            {
                Multiselect = false,
                InitialDirectory = GetCurrentDirectory(),
                Filter = "CFG files (*.cfg)|*.cfg|All files (*.cfg)|*.*",
                FileName = string.Format("preset{0}.cfg", SelectedPreset.Value + 1),
                DefaultExt = "cfg"
            };

            if (dialog.ShowDialog() != true) return;
            string[] presets = File.ReadAllLines(dialog.FileName);
            // Files with zero or several lines are ignored without any message.
            if (presets.Length != 1) return;
            ProcessPresetData(presets[0]);
        }

        #endregion

        #region private methods

        /// <summary>
        /// Ceiling division for non-negative values: RoundUp(600, 256) is 2 with remainder 88, so
        /// it returns 3.
        /// </summary>
        private static int RoundUp(int size, int modulo)
        {
            int rounded = size/modulo;
            if (size%modulo > 0)
            {
                rounded++;
            }
            return rounded;
        }

        private static string GetNextFilename()
        {
            return "presetChopped.txt";
        }

        private static void WritePresetToFile(string presetData)
        {
            TextWriter writer = new StreamWriter(GetNextFilename());
            int sendCount = RoundUp(presetData.Length, PresetPageSizeBytes);
            for (int count = 0; count < sendCount; count++)
            {
                int start = (count*PresetPageSizeBytes);
                // The last line may be shorter: 600 characters give lines of 256, 256 and 88.
                string textToWrite = presetData.Substring(start, Math.Min(PresetPageSizeBytes, presetData.Length - start));
                writer.WriteLine(textToWrite);
            }
            writer.Close();
            writer.Dispose();
        }

        private void ProcessPresetData(string preset)
        {
            var autoResetEvent = new AutoResetEvent(false);
            // Only data of at least 18 characters with "preset" at positions 12 to 17 is sent. The
            // event is never set, so its waits below act purely as timed pauses.
            if (preset.Length < 18 || preset.Substring(12, 6) != "preset") return;
            int presetDataLength = preset.Length;
            // When the length is not a multiple of 256, two characters are left out of the page
            // count; for example, 1282 becomes 1280, which is exactly 5 pages.
            if (presetDataLength%PresetPageSizeBytes != 0)
            {
                presetDataLength -= 2;
            }
            int totalPagesToSend = RoundUp(presetDataLength, PresetPageSizeBytes);
            // Pages go five per message. rounded is the number of messages and modulo is the page
            // count of a final partial group; for example, 12 pages give messages of 5, 5 and 2.
            int rounded = RoundUp(totalPagesToSend, 5);
            int modulo = totalPagesToSend%5;
            int pageToSend = 5;
            for (int count = 0; count < rounded; count++)
            {
                int pageOffset = count*5;
                if (count == rounded - 1 && modulo > 0)
                {
                    pageToSend = modulo;
                }
                // The header is "3", the 2-digit 1-based slot, the 3-digit first page offset and
                // the 3-digit page count. Slot 0's second message starts "301005005".
                string messageToSend = string.Format("3{0:00}{1:000}{2:000}", (SelectedPreset + 1),
                                                     pageOffset, pageToSend);
                int start = count*PresetPageSizeBytes*5;
                int length = (PresetPageSizeBytes*pageToSend);
                // Each message takes pageToSend full pages, starting 1280 characters per earlier
                // message into the data.
                string presetPage = preset.Substring(start, length);
                messageToSend = messageToSend + presetPage;
                CommandBus.Execute(new PresetCommand(messageToSend));
                // Waits 1.2 seconds after each message and 6.5 seconds after the last one.
                autoResetEvent.WaitOne(1200);
            }
            autoResetEvent.WaitOne(6500);
        }

        private void Log(DspMessage info)
        {
            string.Format("Type: {0}, Channel: {1}, Parameter: {2}, Number: {3}, Value: {4}",
                          Enum.GetName(typeof (DspType), info.DspType), info.ChannelNumber,
                          info.Parameter, info.Number, info.Value);
        }

        #endregion
    }
}
