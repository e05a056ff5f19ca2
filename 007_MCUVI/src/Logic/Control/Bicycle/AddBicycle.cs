/*
 * Sends text commands over a 9600-baud serial port and collects replies ending in a carriage
 * return, and defines event arguments carrying a PowerValue. Open must run before SendAndReceive,
 * and Close releases the port.
 */
using MCU_VI.Logic.BaseUnits;
using System;
using System.IO.Ports;
using System.Threading;

namespace MCU_VI.Logic.Control.Bicycle
{
    class ErgolineProtokoll
    {
        bool Abort;
        SerialPort MyPort;

        public ErgolineProtokoll()
        {
        }



        public void Open(String comport)
        {
            MyPort = new SerialPort(comport, 9600);
            MyPort.Open();
            // Drops bytes already waiting so they are not read as part of the first reply.
            MyPort.DiscardInBuffer();
        }



        public void Close()
        {
            if (MyPort != null)
            {
                MyPort.Close();
                // Clearing the field makes a second Close call do nothing.
                MyPort = null;
            }
        }


        public string SendAndReceive(String data, bool expectResponse = true)
        {
            MyPort.Write(data);
            if (expectResponse)
            {
                String receiveBuffer = "";
                int attempt = 0;
                // Polls at most 10 times, sleeping 50 ms only when no bytes are waiting. Without a
                // "\r" it gives up after roughly 500 ms and returns whatever partial text arrived,
                // possibly empty.
                while ((!receiveBuffer.EndsWith("\r")) && (attempt < 10))
                {
                    if (MyPort.BytesToRead == 0)
                        Thread.Sleep(50);
                    attempt++;

                    receiveBuffer += MyPort.ReadExisting();
                }
                return receiveBuffer;
            }
            else
                return "";
        }

    }


    public class PowerValueEventArgs : EventArgs
    {
        public PowerValue NewValue;

        public PowerValueEventArgs(PowerValue newValue)
        {
            this.NewValue = newValue;
        }
    }
}
