/*
 * Manages a second, XML-based licence file, newlicense.lic under LocalApplicationData, whose bytes
 * pass through a native routine in EncDec.dll before they are read as UTF-8 text. The static
 * constructor extracts the 32- or 64-bit build of that library as EncDec.dll. load copies a chosen
 * file into place and refreshes the user, master flag and licensed device names through
 * GetDevListLicensed. isValidLicense checks the format version and the minimum application version
 * that the file states, and MyReadElement pulls a single element's text out by plain string
 * search.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;
using System.Windows;
using Microsoft.CSharp.RuntimeBinder;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;
using GardeRex_API;
using JalraRen.Services;
using Binding = System.Windows.Data.Binding;

namespace JalraRen;

public static partial class License
{
    /// <summary>
    /// Files with a licenceVersion below 1.0 are rejected as old format.
    /// </summary>
    private static readonly Version LICENSE_MIN_VERSION = new Version(1, 0);
    /// <summary>
    /// These fields are filled by GetDevListLicensed from the last successful read of
    /// newlicense.lic.
    /// </summary>
    public static string user = "none";
    public static string other = "";
    public static string userLincenceVersion = "";
    public static bool isMasterLicense = false;
    
    /// <summary>
    /// Holds the DeviceName values listed in the licence file; GetDevListLicensed rebuilds it.
    /// </summary>
    public static List<string> DevListLicensed = new List<string>();

    /// <summary>
    /// The native entry points are resolved on first call, after the static constructor has already
    /// placed EncDec.dll.
    /// </summary>
    [DllImport("EncDec.dll")]
    public static extern IntPtr Encrypt(IntPtr bytes, int len);

    [DllImport("EncDec.dll")]
    public static extern int ReleaseMemory(IntPtr ptr);

    [DllImport("EncDec.dll")]
    public static extern IntPtr Encrypt64(IntPtr bytes, int len);

    [DllImport("EncDec.dll")]
    public static extern int ReleaseMemory64(IntPtr ptr);

    /// <summary>
    /// Both builds are saved under the same file name, so the DllImport attributes need no
    /// per-platform name. The 32-bit build is chosen unless both the operating system and the
    /// process are 64-bit.
    /// </summary>
    static License()
    {
        if (!(Environment.Is64BitOperatingSystem && Environment.Is64BitProcess))
        {
            ResourceExtractor.ExtractResourceToFile("JalraRen.Libraries.EncDec.dll", "EncDec.dll");

        }
        else
        {
            ResourceExtractor.ExtractResourceToFile("JalraRen.Libraries.EncDec64.dll", "EncDec.dll");
        }
    }
    
    /// <summary>
    /// Copies the buffer to unmanaged memory, runs the native routine, copies the same number of
    /// bytes back over the array, then frees the input block and hands the result pointer to the
    /// library's own release function. IntPtr.Size picks the routine for the running process.
    /// </summary>
    private static void EncDec(ref byte[] bytes)
    {
        if (IntPtr.Size == 8)
        {
            // An empty array makes bytes[0] throw, so an empty licence file never reaches the
            // native call.
            var unmanagedPointer = Marshal.AllocHGlobal(Marshal.SizeOf(bytes[0]) * bytes.Length);
            Marshal.Copy(bytes, 0, unmanagedPointer, bytes.Length);
            IntPtr pResult = Encrypt64(unmanagedPointer, bytes.Length);

            Marshal.Copy(pResult, bytes, 0, bytes.Length);
            Marshal.FreeHGlobal(unmanagedPointer);
            ReleaseMemory64(pResult);
        }
        else if (IntPtr.Size == 4)
        {
            var unmanagedPointer = Marshal.AllocHGlobal(Marshal.SizeOf(bytes[0]) * bytes.Length);
            Marshal.Copy(bytes, 0, unmanagedPointer, bytes.Length);
            IntPtr pResult = Encrypt(unmanagedPointer, bytes.Length);

            Marshal.Copy(pResult, bytes, 0, bytes.Length);
            Marshal.FreeHGlobal(unmanagedPointer);
            ReleaseMemory(pResult);
        }
    }


    /// <summary>
    /// Reads the whole file at adr, transforms it, and returns true only when licenceVersion is at
    /// least 1.0 and the entry assembly is not older than scUtilityMinVersion. Any failure after
    /// the file is opened shows the old-format message and returns false.
    /// </summary>
    public static bool isValidLicense(string adr)
    {
        BinaryReader br;
        try
        {
            br = new BinaryReader(new FileStream(adr, FileMode.Open));
        }
        catch
        {
            return false;
        }

        byte[] plainText = br.ReadBytes((int) br.BaseStream.Length);
        br.Close();

        try { EncDec(ref plainText); } catch { return false; } // no EncDec.dll: nothing decrypts, the file is refused

        string xmlString = Encoding.UTF8.GetString(plainText);

        Version v = Assembly.GetEntryAssembly().GetName().Version;

        try
        {
            // licenceVersion is written as major,minor, for example "1,0". A missing element gives
            // "", which int.Parse rejects, and a single number leaves licensever[1] out of range;
            // both end in the catch.
            int[] licensever = Array.ConvertAll(MyReadElement(xmlString, "licenceVersion").Split(','), int.Parse);
            Version licenceVersion = new Version(licensever[0], licensever[1]);
            int[] scUtilitymin = new int[4];
            if (xmlString.Contains("scUtilityMinVersion"))
            {
                scUtilitymin = Array.ConvertAll(MyReadElement(xmlString, "scUtilityMinVersion").Split(','), int.Parse);
            }

            Version scUtilityMinVersion =
                new Version(scUtilitymin[0], scUtilitymin[1], scUtilitymin[2], scUtilitymin[3]);
            // For example, licenceVersion "0,9" gives 0.9, which is below 1.0 and is reported as
            // old format.
            if (LICENSE_MIN_VERSION > licenceVersion)
            {
                MessageBox.Show("Licence file is in old format, update it", "", MessageBoxButton.OK,
                    MessageBoxImage.Error);
            }
            else if (v < scUtilityMinVersion)
            {
                MessageBox.Show("JalraRen is out to date, update it", "", MessageBoxButton.OK,
                    MessageBoxImage.Error);
            }
            else
            {
                return true;
            }
        }
        catch
        {
            MessageBox.Show("Licence file is in old format, update it", "", MessageBoxButton.OK, MessageBoxImage.Error);
        }

        return false;
    }

    /// <summary>
    /// Checks the installed copy, not the file that was passed to load. An exception counts as no
    /// licence.
    /// </summary>
    public static bool LicenseFileExist()
    {
        try
        {
            if (isValidLicense(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) +
                               "\\Obbetix\\JalraRen\\License\\newlicense.lic"))
            {
                return true;
            }
        }
        catch
        {
        }

        return false;
    }

    /// <summary>
    /// Replaces the installed newlicense.lic with the file at adr, creating folders as needed, then
    /// refreshes the licence fields. The copy is not checked with isValidLicense here; any IO error
    /// returns false.
    /// </summary>
    public static bool load(string adr)
    {
        if (File.Exists(adr))
        {
            try
            {
                if (!Directory.Exists(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) +
                                      "\\Obbetix\\JalraRen"))
                {
                    Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) +
                                              "\\Obbetix\\JalraRen");
                }

                if (!Directory.Exists(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) +
                                      "\\Obbetix\\JalraRen\\License"))
                {
                    Directory.CreateDirectory(
                        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) +
                        "\\Obbetix\\JalraRen\\License");
                }


                if (File.Exists(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) +
                                "\\Obbetix\\JalraRen\\License\\newlicense.lic"))
                {
                    File.Delete(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) +
                                "\\Obbetix\\JalraRen\\License\\newlicense.lic");
                }

                // Any earlier file was deleted just above, so File.Copy without overwrite does not
                // fail because the target already exists.
                File.Copy(adr,
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) +
                    "\\Obbetix\\JalraRen\\License\\newlicense.lic");

                // Errors inside GetDevListLicensed are swallowed, so load can return true even
                // when the fields stay unchanged.
                GetDevListLicensed();
                return true;
            }
            catch
            {
            }
        }

        return false;
    }

    /// <summary>
    /// The presence test uses the bare name, and extraction takes the text between the first
    /// opening and first closing tag. For example, "&lt;user&gt;ab&lt;/user&gt;" gives start 0, l =
    /// 6 and close at 8, so the length is 8 - 0 - 6 = 2 and the result is "ab".
    /// </summary>
    private static string MyReadElement(string text, string elementName)
    {
        string firststr = "<" + elementName + ">";
        string secondstr = "</" + elementName + ">";
        int l = firststr.Length;
        if (text.Contains(elementName))
        {
            return text.Substring(text.IndexOf(firststr) + l, text.IndexOf(secondstr) - text.IndexOf(firststr) - l);
        }
        else
        {
            return "";
        }
    }

    /// <summary>
    /// Reads the installed licence and updates isMasterLicense, user, other, userLincenceVersion
    /// and DevListLicensed. Any exception leaves the fields that were not yet reached as they were.
    /// </summary>
    public static void GetDevListLicensed()
    {
        try
        {
            var br = new BinaryReader(new FileStream(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) +
                "\\Obbetix\\JalraRen\\License\\newlicense.lic", FileMode.Open));
            byte[] plainText = br.ReadBytes((int) br.BaseStream.Length);
            br.Close();

            EncDec(ref plainText);

            string xmlString = Encoding.UTF8.GetString(plainText);
            // Only this exact text, with no spaces or different case, makes a master licence.
            if (xmlString.IndexOf("<masterLicence>true</masterLicence>") > -1)
            {
                isMasterLicense = true;
            }
            else
            {
                isMasterLicense = false;
            }

            user = MyReadElement(xmlString, "user");
            other = MyReadElement(xmlString, "other");

            if (xmlString.Contains("userLicenceVersion"))
            {
                userLincenceVersion = MyReadElement(xmlString, "userLicenceVersion");
            }
            else
            {
                userLincenceVersion = "";
            }


            // Splitting on "<device>" leaves the text before the first device at position 0, which
            // is skipped. For "<device><DeviceName>A</DeviceName></device>", piece 1 yields "A".
            string[] vs = MyReadElement(xmlString, "scUtility").Split(new string[] {"<device>"},
                StringSplitOptions.None);
            // The list is cleared only after the earlier reads succeed, so a read failure keeps
            // the previous device list.
            DevListLicensed.Clear();

            for (int i = 1; i < vs.Length; i++)
            {
                DevListLicensed.Add(MyReadElement(vs[i], "DeviceName"));
            }
        }
        catch
        {
        }
    }
}
