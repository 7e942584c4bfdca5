/*
 * A serial-engine port subclass that overrides the base reset-and-wait step: it optionally resets,
 * then polls the connection check until it succeeds or the retries run out, logging each step.
 */
using AldaNia.SeriLog;
using System.Threading;

namespace AldaNia.Model
{
	public class SerialEngineThorCuPort : SerialEnginePort
	{

		public SerialEngineThorCuPort(IDWLogger logger, string physicalPortName, string logicalPortName, string portName) : 
			base(logger, physicalPortName, logicalPortName, portName)
		{

		}

		public override bool ResetAndWaitForConnection(bool needReset)
		{
			bool connetion = false;

            if (needReset)
            {
                bool status = Reset();
                _logger.LogInfo(string.Format("ResetAndWaitForConnection: resetStatus={0}", status));

                // A failed reset returns at once and skips the polling entirely.
                if (false == status)
                {
                    _logger.LogError("ResetAndWaitForConnection: this.Reset() return false.");
                    return false;
                }
            }

            // One check plus up to 500 retries 10 ms apart, so a port that never connects waits at
            // least about 5 s before false is returned.
            connetion = CheckToMakeSureSerialEngineIsReallyConnected(3);
            int tryCount = 0;
            while (false == connetion && tryCount < 500)
            {
                _logger.LogInfo(string.Format("ResetAndWaitForConnection: connecitonStatus={0}, tryCount={1}", connetion, tryCount));
                tryCount++;

                Thread.Sleep(10);
                connetion = CheckToMakeSureSerialEngineIsReallyConnected(3);
            }

            _logger.LogInfo(string.Format("ResetAndWaitForConnection: returns connecitonStatus={0}, tryCount={1}", connetion, tryCount));

            return connetion;
		}
	}
}
