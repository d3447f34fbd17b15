/*
 * Runs one step of the burn plug-in or the UVC extension, chosen by the first command-line
 * argument, and prints its result. One BurnIn is initialised from arguments 1 and 2 plus fixed
 * tool names, whichever step is chosen. The int results are printed as BurnInState names. The
 * "burn" step runs StartBurn on a worker thread while the main thread polls nProcessPersent. Main
 * returns 0 for a known step and 1 for no argument or an unknown one.
 */
using System;
using System.Threading;
using FenveVio;
using PelreNix_ToolNamespace;
using PelreNix.UVCExtension;

namespace BurnHost
{
    /// <summary>
    /// An example host program: creates the burn plug-in, hands it its settings and runs one step.
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            const string USAGE = "Usage: BurnHost <burn|cover|version|failcover|serial|led|uvcversion> [BinSource] [BurnBin]";
            // With no step name there is nothing to switch on, so the program prints usage and
            // exits before any plug-in is created.
            if (args.Length == 0)
            {
                Console.WriteLine(USAGE);
                return 1;
            }

            IBurnMethod oBurnMethod = new BurnIn();
            // Missing optional arguments become "" rather than null.
            oBurnMethod.Init(new BurnToolInfo
            {
                strBinSource = (args.Length > 1) ? args[1] : "",
                strBurnBin = (args.Length > 2) ? args[2] : "",
                strBurnExe = "GC573Burn",
                strSerialExe = "GC573Serial",
                strSerialConfig = "Serial.cfg",
            });
            var oUVCExtension = new UVCExtensionMethod();

            switch (args[0])
            {
                case "burn":
                    int nResult = 0;
                    // StartBurn blocks until it finishes, so it runs on its own thread to let the
                    // loop below report progress. nResult is read only after Join has returned
                    // true.
                    var oThread = new Thread(() => nResult = oBurnMethod.StartBurn());
                    oThread.Start();
                    // Join(500) returns false while the thread still runs, so a progress line is
                    // printed about twice a second until StartBurn returns.
                    while (!oThread.Join(500))
                    {
                        Console.WriteLine("Persent: " + oBurnMethod.nProcessPersent);
                    }
                    // The int is cast for printing: 1 prints eSuccess, 0 prints eBurning, -1
                    // prints eNotStart, and any other value prints as its number.
                    Console.WriteLine((BurnInState)nResult);
                    break;
                case "cover":
                    Console.WriteLine((BurnInState)oBurnMethod.BurnSerialNumberFailCover());
                    break;
                case "version":
                    Console.WriteLine(oBurnMethod.GetVersion());
                    break;
                case "failcover":
                    Console.WriteLine((BurnInState)oBurnMethod.BurnFailCover());
                    break;
                case "serial":
                    Console.WriteLine((BurnInState)oBurnMethod.BurnSerialNumber());
                    break;
                case "led":
                    // The extension object is initialised only on the two steps that use it.
                    oUVCExtension.Init();
                    oUVCExtension.SetLedControll2Nuc100();
                    break;
                case "uvcversion":
                    oUVCExtension.Init();
                    Console.WriteLine(oUVCExtension.GetUpdateVersion());
                    break;
                default:
                    Console.WriteLine(USAGE);
                    return 1;
            }
            return 0;
        }
    }
}
