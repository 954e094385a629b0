using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace brataVia.Device
{
    /// <summary>
    /// Represent attributes of dsp block
    /// </summary>
    public enum DspType
    {
        /// <summary>
        /// Ducker dsp block
        /// </summary>
        Ducker,

        /// <summary>
        /// Compressor dsp block
        /// </summary>
        Compressor,

        /// <summary>
        /// Mixer dsp block
        /// </summary>
        Mixer,

        /// <summary>
        /// Router dsp block
        /// </summary>
        Router,

        /// <summary>
        /// Parametric dsp block
        /// </summary>
        Parametric,

        /// <summary>
        /// Sine dsp block
        /// </summary>
        Sine,
    }

    /// <summary>
    /// Struct that represent coefficient
    /// </summary>
    public struct DspConfigCoefficient
    {
        /// <summary>
        /// Fract for coefficient
        /// </summary>
        public String FractBits;

        /// <summary>
        /// Coefficients mode
        /// </summary>
        public String Mode;

        /// <summary>
        /// Name of coefficient
        /// </summary>
        public String Name;

        /// <summary>
        /// Id of coefficient
        /// </summary>
        public String OID;

        /// <summary>
        /// offset for coefficient
        /// </summary>
        public String Offset;

        /// <summary>
        /// Sign of coefficient
        /// </summary>
        public String Signed;
    }

    /// <summary>
    /// Struct that represent device
    /// </summary>
    public struct DspConfigDevice
    {
        /// <summary>
        /// Coefficients contains in device
        /// </summary>
        public List<DspConfigCoefficient> Coefficients;

        /// <summary>
        /// Id ot device
        /// </summary>
        public String ID;

        /// <summary>
        /// Path to save device
        /// </summary>
        public String Path;

        /// <summary>
        /// devise title
        /// </summary>
        public String Title;

        /// <summary>
        /// Type of device
        /// </summary>
        public String Type;
    }

    /// <summary>
    /// Struct that represent whole config (file *.dspcfg)
    /// Contains all devices in config
    /// </summary>
    public struct DspConfigInfo
    {
        /// <summary>
        /// Length of Control image
        /// </summary>
        public Int32 CtlImageLength;

        /// <summary>
        /// Start position of control image
        /// </summary>
        public Int32 CtlImageStart;

        /// <summary>
        /// Date of change
        /// </summary>
        public String DateTime;

        /// <summary>
        /// Devices
        /// </summary>
        public List<DspConfigDevice> Devices;

        /// <summary>
        /// Project name
        /// </summary>
        public String ProjectName;

        /// <summary>
        /// Signature check
        /// </summary>
        public String Signature;
    }

    /// <summary>
    /// Reads the dsp configuration file (*.dspcfg)
    /// </summary>
    public static class DspConfigReader
    {
        /// <summary>
        /// Attribute and element names are case-sensitive. A missing string attribute becomes null.
        /// CtlImageStart or CtlImageLength throws if missing or not an integer.
        /// </summary>
        public static DspConfigInfo Read(String fileName)
        {
            var root = XDocument.Load(fileName).Root;

            // Only direct "Device" children of the root are read, in document order. None gives an
            // empty list, not null.
            return new DspConfigInfo
                {
                    ProjectName = (String)root.Attribute("ProjectName"),
                    DateTime = (String)root.Attribute("DateTime"),
                    Signature = (String)root.Attribute("Signature"),
                    CtlImageStart = (Int32)root.Attribute("CtlImageStart"),
                    CtlImageLength = (Int32)root.Attribute("CtlImageLength"),
                    Devices = root.Elements("Device").Select(ReadDevice).ToList()
                };
        }

        /// <summary>
        /// Missing device attributes stay null rather than failing. Only direct "Coefficient"
        /// children are collected, and none gives an empty list.
        /// </summary>
        private static DspConfigDevice ReadDevice(XElement device)
        {
            return new DspConfigDevice
                {
                    ID = (String)device.Attribute("ID"),
                    Title = (String)device.Attribute("Title"),
                    Path = (String)device.Attribute("Path"),
                    Type = (String)device.Attribute("Type"),
                    Coefficients = device.Elements("Coefficient").Select(ReadCoefficient).ToList()
                };
        }

        /// <summary>
        /// Every value, numeric ones like Offset and FractBits included, is kept as the raw
        /// attribute text. Nothing is parsed or checked here, and a missing attribute gives null.
        /// </summary>
        private static DspConfigCoefficient ReadCoefficient(XElement coefficient)
        {
            return new DspConfigCoefficient
                {
                    Name = (String)coefficient.Attribute("Name"),
                    OID = (String)coefficient.Attribute("OID"),
                    Offset = (String)coefficient.Attribute("Offset"),
                    Mode = (String)coefficient.Attribute("Mode"),
                    FractBits = (String)coefficient.Attribute("FractBits"),
                    Signed = (String)coefficient.Attribute("Signed")
                };
        }
    }
}
