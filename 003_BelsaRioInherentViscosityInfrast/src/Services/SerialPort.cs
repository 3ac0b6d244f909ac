/*
 * Extends the framework SerialPort so that one class can serve as the main, generic and stirrer
 * port through its interfaces. Initialize applies the port name and fixed settings: 115200 baud, 8
 * data bits, no parity, one stop bit and 1-second timeouts. It must run before Open, because the
 * framework rejects a port-name change on an open port. The ISerialPort members are explicit
 * implementations that forward straight to the base class.
 */
using BelsaRio.InherentViscosity.Core.Services;
using System.IO.Ports;

namespace BelsaRio.InherentViscosity.Infrastructure.Services
{
    public class SerialPort : System.IO.Ports.SerialPort, IMainSerialPort, ISerialPort, IStirrerSerialPort
    {
        const int baudRate = 115200, dataBits = 8;
        const Parity parity = Parity.None;
        const StopBits stopBits = StopBits.One;

        public void Initialize(string portName)
        {
            this.PortName = portName;
            this.BaudRate = baudRate;
            this.Parity = parity;
            this.DataBits = dataBits;
            this.StopBits = stopBits;

            // Timeouts are in milliseconds, so a blocked Write or ReadTo throws TimeoutException
            // after one second.
            this.WriteTimeout = 1000;
            this.ReadTimeout = 1000;
        }

        #region ISerialPort

        /// <summary>
        /// Forwards subscriptions to the base DataReceived event, so interface handlers fire on the
        /// framework's receive thread.
        /// </summary>
        event SerialDataReceivedEventHandler ISerialPort.DataReceived
        {
            add { DataReceived += value; }
            remove { DataReceived -= value; }
        }

        bool ISerialPort.IsOpen => IsOpen;

        int ISerialPort.BytesToRead => BytesToRead;

        void ISerialPort.Open() => Open();

        void ISerialPort.Close() => Close();

        /// <summary>
        /// Blocks until the delimiter arrives and returns the text before it; the delimiter itself
        /// is consumed.
        /// </summary>
        string ISerialPort.ReadTo(string v) => ReadTo(v);

        void ISerialPort.Write(string v) => Write(v);

        void ISerialPort.DiscardInBuffer() => DiscardInBuffer();

        void ISerialPort.DiscardOutBuffer() => DiscardOutBuffer();

        #endregion
    }
}
