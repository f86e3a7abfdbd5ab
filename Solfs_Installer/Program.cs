/*
 * Installs or uninstalls the SolFS disk and file-system drivers from the command line and reports
 * the outcome through the process exit code. Main expects a mode, an application name and an
 * install directory. The two helpers build the cab and driver paths from that directory. Each
 * helper returns the library's reboot flag, or a fixed sentinel when the call throws, and Main
 * maps that value to an exit code.
 */
using System;
using SolFSDrv;


namespace Solfs_Installer
{
    class Program
    {
        static void Main(string[] args)
        {
            // Any other argument count, including zero, ends with exit code 119.
            if (args.Length == 3)
            {
                uint result;
                

                if (args[0] == "install")
                {
                    result = Install_Drivers(args[1], args[2]);

                    // Nonzero is either the exception sentinel 33 or the reboot flag from a
                    // successful install, so a throw exits 102, a reboot-needing install exits
                    // 101, and success without reboot exits 100.
                    if (result != 0)
                    {
                        
                        if (result == 33)
                        {
                            Environment.Exit(102);
                        }
                        else
                        {
                            Environment.Exit(101);
                        }
                    }
                    else
                    {
                        Environment.Exit(100);                            
                    }
                }
                else if (args[0] == "uninstall")
                {
                    result = UnInstall_Drivers(args[1], args[2]);

                    // Same scheme as install: the sentinel 34 from a throw exits 108, any other
                    // nonzero reboot flag exits 109, and zero exits 110.
                    if (result != 0)
                    {
                        if (result == 34)
                        {
                            Environment.Exit(108);
                        }
                        else
                        {
                            Environment.Exit(109);
                        }
                    }
                    else
                    {
                        Environment.Exit(110);
                    }
                }
                else
                {
                    Console.WriteLine("Unknown mode: " + args[0]);
                    Environment.Exit(119);
                }

            }else
            {
                Console.WriteLine("Not enough arguments!" + args.Length);
                Environment.Exit(119);
            }

        }


        public static uint Install_Drivers(string AppName, string Install_Dir)
        {
            try
            {
                Console.WriteLine("Install Arguments: " + AppName + " -- " + Install_Dir);

                uint pRebootNeeded = 0;

                // Both driver modules are requested in one call by OR-ing their flags, and the cab
                // file is expected directly inside Install_Dir.
                SolFSStorage.Install(Install_Dir + "\\solfs.cab", AppName, Install_Dir + "\\solfs_drivers", false, SolFSStorage.SOLFS_MODULE_DISK_DRIVER | SolFSStorage.SOLFS_MODULE_FS_DRIVER, out pRebootNeeded);

                if (pRebootNeeded != 0)
                {
                    Console.WriteLine("System restart is required before you can mount SolFS storages");
                }

                // Runs only if Install did not throw, and an exception here is also caught and
                // returned as 33 although the drivers are already installed.
                SolFSStorage.Initialize(AppName);


                return pRebootNeeded;

            }
            catch
            {
                // Every exception is reduced to this sentinel and its message is discarded.
                return 33;
            }
        }



        public static uint UnInstall_Drivers(string AppName, string Install_Dir)
        {
            try
            {
                Console.WriteLine("Uninstall Arguments: " + AppName + " -- " + Install_Dir);

                uint pRebootNeeded = 0;

                SolFSStorage.Uninstall(Install_Dir + "\\solfs.cab", AppName, Install_Dir + "\\solfs_drivers", out pRebootNeeded);

                if (pRebootNeeded != 0)
                {
                    Console.WriteLine("System restart is required");
                }

                return pRebootNeeded;

            }
            catch
            {
                return 34;
            }
        }


        
    }
}
