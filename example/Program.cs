// Sends the LIN frames given as ID:HEXDATA (e.g. 3C:010241 10:22) on the loopback LIN driver, logs
// what comes back, writes the LIN log file into the current folder, then tries the loopback CAN driver.
using bravelia.Comm.LIN;
using bravelia.Logging;
using Loopback;
using System;
using System.Globalization;
using System.IO;
using System.Threading;

LogManager.addColoredConsoleAppender();
ILog log = LogManager.GetLogger(typeof(Program));

using (var lin = new LoopbackLINProvider())
{
    lin.open(new LINConfiguration { Channel = 0 });
    lin.registerClient((sender, e) => log.Info(e.Frame.toClipboard()));
    lin.start();
    foreach (string arg in args)
    {
        string[] parts = arg.Split(':');
        lin.send(byte.Parse(parts[0], NumberStyles.HexNumber), Convert.FromHexString(parts[1]));
    }
    // Gives the echoes time to come back.
    Thread.Sleep(200);
    log.InfoFormat("LIN log written to {0}", LINFrameQueue.Instance.writeLogFile(Directory.GetCurrentDirectory()));
}

try
{
    new LoopbackCANProvider().Dispose();
}
catch (TypeInitializationException ex)
{
    log.Error($"CAN: {ex.InnerException?.Message}");
}
