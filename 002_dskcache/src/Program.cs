/*
 * Command-line tool that turns a disk's write cache on or off by writing the UserWriteCacheSetting
 * registry value. Main checks the two arguments, then uses getPnpKey to map the drive letter to
 * its physical disk's PnP device ID through WMI. It then passes that ID to setWriteCache, which
 * writes the value under the disk's Enum registry key. It exits with 0 on success and 1 on bad
 * arguments, an unmatched drive or a registry failure.
 */
using System;
using System.Management;
using Microsoft.Win32;

namespace dskcache {
  class Program {
    static int Main( string[] args ) {

      // Any other argument count, including a lone "/?" or "--help", shows usage and exits with 1.
      if( args.Length != 2 ) {
        ShowUsage();
        return 1;
      }

      string OpCode = args[0];
      // The drive is uppercased because getPnpKey compares it case-sensitively with the logical
      // disk Caption, such as "C:".
      string Drive = args[1].ToUpper();

      // Only "+w" or "-w" pass; the 'w' is not case-folded, so "+W" is rejected.
      if( OpCode.Length != 2 || "+-".IndexOf(OpCode[0]) == -1 || OpCode[1] != 'w' ) {
        ShowUsage();
        return 1;
      }

      if( Drive.Length != 2 || !Char.IsLetter(Drive[0]) || Drive[1] != ':' ) {
        ShowUsage();
        return 1;
      }

      string DriveRegistryKey = getPnpKey(Drive);
      if( string.IsNullOrEmpty(DriveRegistryKey) ) {
        Console.WriteLine("Failed to find registry key for Disk " + Drive);
        return 1;
      }

      // Validation leaves only "+w" or "-w", so any value other than "+w" means disable.
      bool bSetState = OpCode=="+w";
      if( setWriteCache(DriveRegistryKey, bSetState) ) {
        Console.WriteLine("Succesfully " + (bSetState ? "enabled" : "disabled") + " write cache for Disk " + Drive);
      }
      else {
        Console.WriteLine("Failed to " + (bSetState ? "enable" : "disable") + " write cache for Disk " + Drive);
        return 1;
      }

      return 0;
    }

    static void ShowUsage() {
      Console.WriteLine("dskcache [ /? | --help ] [[+ | -]w Drive_Specifier]");
      Console.WriteLine("Set (+w) or clear (-w) the disk write cache value");
      Console.WriteLine("Drive_Specifier : Drive letter in the following format: c:, d:, etc.");
      Console.WriteLine("/? | --help : Display this usage message.");
    }

    /*
     * Returns the registry key name corresponding to the specified drive letter
     */
    static string getPnpKey( string driveLetter ) {
      
      // This stays empty when no logical disk matches, which Main reports as failure.
      string regKeyName = "";

      // The loops walk each disk drive to its partitions and then to their logical disks,
      // recording the drive's PnP ID when a letter matches.
      using(var managementObjectSearcher = new ManagementObjectSearcher("Select * from Win32_DiskDrive"))
      using(ManagementObjectCollection diskDrives = managementObjectSearcher.Get()) {
        foreach (ManagementObject diskDrive in diskDrives) {
          ManagementObjectCollection diskPartitions = diskDrive.GetRelated("Win32_DiskPartition");
          try {
            foreach(ManagementObject diskPartition in diskPartitions) {
              ManagementObjectCollection logicalDisks = diskPartition.GetRelated("Win32_LogicalDisk");
              try {
                foreach(ManagementObject logicalDisk in logicalDisks) {
                  string logicalDiskId = logicalDisk.Properties["Caption"].Value.ToString();
                  if (logicalDiskId == driveLetter) {
                    regKeyName = diskDrive.Properties["PNPDeviceID"].Value.ToString();
                    // This break leaves only the logical-disk loop, so the scan goes on through
                    // the remaining partitions and drives.
                    break;
                  }
                }
              }
              finally {
                if (logicalDisks != null)
                  logicalDisks.Dispose();
              }
            }
          }
          finally {
            if (diskPartitions != null)
              diskPartitions.Dispose();
          }
        }
      }

      return regKeyName;
    }

    /*
     * Set (on is true) or clear (on is false) the disk write cache for the specified registry key
     */
    static bool setWriteCache( string pnpKeyName, bool on ) {
      bool bSuccess = false;
      if( !String.IsNullOrEmpty(pnpKeyName) ) {
        // A PnP ID of X gives SYSTEM\CurrentControlSet\Enum\X\Device Parameters\Disk under HKLM.
        String regKeyName = @"SYSTEM\CurrentControlSet\Enum\" + pnpKeyName + @"\Device Parameters\Disk";

        RegistryKey driveRegistryKey = null;
        try {
          // The key is opened writable; a null result means it is missing, so it is created.
          driveRegistryKey = Registry.LocalMachine.OpenSubKey(regKeyName, true);
          if (driveRegistryKey == null) {
            Console.WriteLine("Creating registry key " + regKeyName);
            driveRegistryKey = Registry.LocalMachine.CreateSubKey(regKeyName);
          }
          if (driveRegistryKey != null) {
            Object v = driveRegistryKey.GetValue("UserWriteCacheSetting");
            // An int written without a kind is stored as a DWORD, the same as in the explicit
            // branch.
            if (v != null)
              driveRegistryKey.SetValue("UserWriteCacheSetting", on ? 1 : 0);
            else
              driveRegistryKey.SetValue("UserWriteCacheSetting", on ? 1 : 0, RegistryValueKind.DWord);
            bSuccess = true;
          }
          else
            Console.WriteLine("Failed to access registry key " + regKeyName);
        }
        catch(UnauthorizedAccessException uae) {
          Console.WriteLine("Unauthorized Access: " + uae.Message);
        }
        catch(Exception e) {
          Console.WriteLine("Exception: " + e.Message);
        }
        finally {
          // The handle is closed on every path, including after an exception.
          if (driveRegistryKey != null)
            driveRegistryKey.Close();
        }
      }
      return bSuccess;
    }
  }
}
