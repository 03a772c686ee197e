using System;
using SemiconductorDeviceControl;

//Creates a session from the session config file given, writes and reads one register on the device
class Program
{
    static void Main(string[] args)
    {
        try
        {
            SemiDeviceControlMain main = new SemiDeviceControlMain();
            SemiDeviceControlSession session = main.CreateSemiDeviceControlSession(args[0]);
            session.Start();
            session.WriteRegisterByName_Device("CTRL", 0x15);
            Console.WriteLine("CTRL = 0x" + session.ReadRegisterByName_Device("CTRL").ToString("X"));
            session.Stop();
            main.DestroySemiDeviceControlSession(session);
        }
        catch (Exception e)
        {
            Console.WriteLine(e.Message);
        }
    }
}
