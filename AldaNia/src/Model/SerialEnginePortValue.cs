/*
 * Data types for serial-engine ports and replies: a logical name paired with a port name, a
 * subclass adding a physical port name, a per-key list of allowed logical names used by the
 * predefined-port tables, and a reply record parsed from XML.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace AldaNia.Model
{
    public class SerialEnginePortLogicalName
    {
        public string LogicalPortName { get; set; }
        public string PortName { get; set; }

        public SerialEnginePortLogicalName(string logicalName, string portName)
        {
            LogicalPortName = logicalName;
            PortName = portName;
        }
    }

	public class SerialEnginePortName : SerialEnginePortLogicalName
	{
		public string PhysicalPortName { get; set; }

		public SerialEnginePortName(string physicalPortName, string logicalPortName, string portName) : base(
			logicalPortName, portName) {

			PhysicalPortName = physicalPortName;
		}
	}

	public class SupportedLogicalNames
	{
		public int Index { get; set; }
		public List<SerialEnginePortLogicalName> PredfinedLogicalNames { get; set; }

		public SupportedLogicalNames()
		{
			Index = 0;
            PredfinedLogicalNames = new List<SerialEnginePortLogicalName>();
		}

		public void AddLogicalName(SerialEnginePortLogicalName name)
		{
			PredfinedLogicalNames.Add(name);
		}
	}



    public class SerialEngineReturn
    {
        public bool Status { get; set; }
        public uint Value { get; set; }

        public string Message { get; set; }

        /// <summary>
        /// XmlSerializer needs this public parameterless constructor to create instances while
        /// deserializing.
        /// </summary>
        public SerialEngineReturn()
        {
        }

        /// <summary>
        /// Deserializes the XML into a new instance; any failure, including malformed XML or a null
        /// string, is caught and turned into a reply with Status false, Value 0 and the exception
        /// text in Message, so callers never see an exception.
        /// </summary>
        public static SerialEngineReturn ParseXML(string ret)
        {
            try
            {
                var myContainerObject = new SerialEngineReturn();

                XmlSerializer mySerializer = new XmlSerializer(myContainerObject.GetType());

                return (SerialEngineReturn)mySerializer.Deserialize(new StringReader(ret));
            }
            catch (System.Exception err)
            {
                var failure = new SerialEngineReturn();
                failure.Status = false;
                failure.Message = string.Format("parsing error: {0}", err);
                failure.Value = 0;

                return failure;
            }
        }
    }
}
