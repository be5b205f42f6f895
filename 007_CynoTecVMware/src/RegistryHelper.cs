using System;
using System.Linq;
using System.Windows;
using CynoTecVMware;
using CynoTecVMware.Properties;
using Microsoft.Win32;

namespace CynoTecVMware
{
    class RegistryHelper
    {
        private static String protocol = "VMware";
        /// <summary>
        /// Every connection lives under HKLM in this root, keyed by connection name.
        /// </summary>
        private static String registry_root = "Software\\" + Resources.company_name + "\\CynoTec\\connections\\" + protocol;


        /// <summary>
        /// Returns the HKLM root itself, not null, when the connection key is absent, so callers
        /// write there unless they check.
        /// </summary>
        public static RegistryKey GetKeyForConnection(String connection_name)
        {
            
            RegistryKey target;
            target = Registry.LocalMachine;
            //if there exists a subkey for this connection_name, we will switch target to it
            if (target.OpenSubKey(registry_root + "\\" + connection_name) != null)
            {
                target = target.OpenSubKey(registry_root + "\\" + connection_name, true);
            }

            return target;
        }

        public static void DeleteKeyForConnection(String connection_name)
        {
            String path = registry_root;

            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(path, true))
            {
                if (key == null)
                    MessageBox.Show("could not find path to key...");
                else
                    try
                    {
                        // The registry key is deleted before the manager is told. If the key is
                        // missing, the manager is never called.
                        key.DeleteSubKeyTree(connection_name); //Delete the sub key
                        CynoTecHandler.tcDelete(connection_name); //Tell CynoTec to delete connection
                    }
                    catch
                    {
                        MessageBox.Show("Key to delete does not exist...");
                    }
            }

        }

        /// <summary>
        /// Copy then delete; if the copy throws, the old key is kept. It always returns true when
        /// no exception is raised.
        /// </summary>
        public static bool RenameSubKey(RegistryKey parentKey, string subKeyName, string newSubKeyName)
        {
            CopyKey(parentKey, subKeyName, newSubKeyName);
            //Remove the old subKey
            parentKey.DeleteSubKeyTree(subKeyName);
            return true;
        }

        public static bool CopyKey(RegistryKey parentKey, string keyNameToCopy, string newKeyName)
        {
            //Create new key
            RegistryKey destinationKey = parentKey.CreateSubKey(newKeyName);
            //Open the sourceKey we are copying from
            RegistryKey sourceKey = parentKey.OpenSubKey(keyNameToCopy);
            
            RecurseCopyKey(sourceKey, destinationKey);

            return true;
        }


        /// <summary>
        /// Values keep their registry kind. Keys opened here are never disposed.
        /// </summary>
        private static void RecurseCopyKey(RegistryKey sourceKey, RegistryKey destinationKey)
        {

            //Copy Values
            foreach (string valueName in sourceKey.GetValueNames())
            {
                // An expandable string keeps its environment variable references.
                object objValue = sourceKey.GetValue(valueName, null, RegistryValueOptions.DoNotExpandEnvironmentNames);
                RegistryValueKind valKind = sourceKey.GetValueKind(valueName);
                destinationKey.SetValue(valueName, objValue, valKind);
            }

            //For Each subKey 
            //Create a new subKey on destination
            //Recurse
    
            foreach (string sourceSubKeyName in sourceKey.GetSubKeyNames())
            {
                RegistryKey sourceSubKey = sourceKey.OpenSubKey(sourceSubKeyName);
                RegistryKey destSubKey = destinationKey.CreateSubKey(sourceSubKeyName);

                //recursively copy this subKey to destSubKey
                RecurseCopyKey(sourceSubKey, destSubKey);
            }
        }

    }
}
