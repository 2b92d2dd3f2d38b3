/*
 * Lists serial port names and marks with a suffix each one that cannot be opened.
 */
using System.Collections.Generic;
using System.IO.Ports;

namespace libSelrotra
{
    public class SelrotraPort
    {
        public static List<string> queryPorts(string sInUse)
        {
            List<string> lst = new List<string>();

            string[] portList = SerialPort.GetPortNames();
            string singlePort;

            foreach (string comPort in portList)
            {
                singlePort = null;

                try
                {
                    SerialPort sp = new SerialPort();
                    singlePort = sp.PortName = comPort;

                    // Opening and closing at once is the test for availability; an exception goes
                    // to the catch, which appends sInUse, giving "COM3 [in use]" with the default
                    // suffix.
                    sp.Open();
                    sp.Close();

                    lst.Add(singlePort);
                }
                catch
                {
                    // If the failure came before the name was set, singlePort is still null and
                    // the port is left out.
                    if (singlePort != null)
                        lst.Add(singlePort + sInUse);
                }
            }

            return lst;
        }

        public static List<string> queryPorts()
        {
            return queryPorts(" [in use]");
        }
    }
}
