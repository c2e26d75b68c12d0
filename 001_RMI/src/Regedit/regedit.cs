/*
 * Wraps one registry key, opened under either the current-user or local-machine hive, for reading
 * and writing named values. Every constructor calls open, which picks the hive and hands off to
 * openKey, which stores the key in reg or leaves it null. Value names are upper-cased on both read
 * and write, so callers can pass any casing. Reads and writes report failure as null or false
 * rather than throwing. close releases the key when done.
 */
using System;
using System.Security.Principal;
using System.Security.AccessControl;
using System.Security.Cryptography;
using Microsoft.Win32;

namespace RMI.Regedit
{
    public class regedit
    {
        private RegistryKey reg = null;
        /// <summary>
        /// Uses the current-user hive.
        /// </summary>
        public regedit(string regkey, bool writeable)
        {
            open(regkey, REG_TYPE.HKCU, writeable);
        }

        public regedit(string regkey, REG_TYPE t, bool writeable)
        {
            open(regkey, t, writeable);
        }

        public regedit(string regkey, REG_TYPE t, bool writeable, bool verbose)
        {
            open(regkey, t, writeable);
        }

        // Open the registry key to read it or get its value
        private void open(string regkey, REG_TYPE t, bool writeable)
        {
            // Any value other than HKLM, including undefined enum values, falls through to the
            // current-user hive.
            switch (t)
            {
                case REG_TYPE.HKLM:
                    openKey(Registry.LocalMachine, "HKLM", regkey, writeable);
                    break;
                case REG_TYPE.HKCU:
                default:
                    openKey(Registry.CurrentUser, "HKCU", regkey, writeable);
                    break;
            }
        }

        private void openKey(RegistryKey key, string hiveName, string regkey, bool writeable)
        {
            if (writeable == true)
            {
                // ReadWriteSubTree makes subkeys opened from this key writable too, and the rights
                // list includes Delete and ChangePermissions on top of read and write.
                reg = key.OpenSubKey(regkey, RegistryKeyPermissionCheck.ReadWriteSubTree, RegistryRights.QueryValues |
                                                                                    RegistryRights.SetValue |
                                                                                    RegistryRights.CreateSubKey |
                                                                                    RegistryRights.EnumerateSubKeys |
                                                                                    RegistryRights.Notify |
                                                                                    RegistryRights.Delete |
                                                                                    RegistryRights.ReadPermissions |
                                                                                    RegistryRights.ChangePermissions);
            }
            else
            {
                // A read-only open of a missing key leaves reg null, so later reads return null
                // and writes return false.
                reg = key.OpenSubKey(regkey, false);
            }

            // Only a writable open creates the key when it is missing.
            if (reg == null)
            {
                if (writeable == true)
                {
                    // When the process runs as the account named SYSTEM, the key is created
                    // without an explicit permission check mode.
                    if (Environment.UserName.ToString() == "SYSTEM")
                    {
                        reg = key.CreateSubKey(regkey);
                    }
                    else
                    {
                        reg = key.CreateSubKey(regkey, RegistryKeyPermissionCheck.ReadWriteSubTree);
                    }
                }
            }
        }

        public void close()
        {
            // Does nothing if no key was ever opened.
            if (reg != null)
            {
                reg.Close();
            }
        }

        public bool writeValue(string name, object value)
        {
            if (reg == null)
            {
                return false;
            }

            try
            {
                // The name is upper-cased first, so "Port" and "port" both store under "PORT"; an
                // exception from SetValue, such as denied access, becomes false.
                reg.SetValue(name.ToUpper(), value);
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        public object readValue(string name)
        {
            if (reg == null)
            {
                return null;
            }

            try
            {
                // Returns null for a missing key, a missing value or an exception, so callers
                // cannot tell these cases apart.
                return reg.GetValue(name.ToUpper());
            }

            catch (Exception)
            {
                return null;
            }
        }

    }
}
