/*
 * Wraps Windows shell and user32 calls and .NET file APIs into static helpers: resolving special
 * folders, normalizing directory paths, reading and writing text files in a chosen encoding,
 * building image thumbnails and reading version data. GetKnownPath picks one of two shell lookups
 * and hands its result to AddBackSlash, which DirectoryOf and the default thumbnail path also go
 * through, so returned directories end in the separator. The text helpers share one numeric
 * charset code; code 4 reads and writes through the default encoding and converts the text with
 * the private OEM/ANSI helpers. Failures inside the read, write and thumbnail helpers are caught
 * and returned as empty lists, false or null rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Drawing;
using System.IO;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace braraVia.Common
{
    public static class FileSystem
    {
        /// <summary>
        /// Takes a known-folder GUID by reference and returns the path through an out pointer whose
        /// string memory the caller must release with CoTaskMemFree, declared next.
        /// </summary>
        [DllImport("shell32.dll")]
        private static extern int SHGetKnownFolderPath(
        ref Guid rfid,
        int dwFlags, int hToken, out IntPtr path);

        [DllImport("ole32.dll")]
        private static extern void CoTaskMemFree(IntPtr pv);

        /// <summary>
        /// Writes the folder path into a caller-supplied StringBuilder, so GetKnownPath must size
        /// that buffer before the call.
        /// </summary>
        [DllImport("shell32.dll")]
        private static extern int SHGetFolderPath(IntPtr hwndOwner, int nFolder, IntPtr hToken, uint dwFlags, [Out] StringBuilder pszPath);

        /// <summary>
        /// Converts text between the OEM and ANSI code pages; only the private OEMToANSI and
        /// ANSIToOEM helpers call this and CharToOem below.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool OemToCharA([In] char[] lpszSrc, [Out] StringBuilder lpszDst);

        [DllImport("user32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool CharToOem([In] String lpszSrc, [Out] StringBuilder lpszDst);

        /// <summary>
        /// Encapsulates all the Knwon Folter GUID
        /// Needs Vista and above
        /// </summary>
        public static class KnownFolder
        {
            /// <summary>
            /// Each field is one known-folder ID for GetKnownPath's first argument; callers pair it
            /// with the matching CSIDL value so either lookup branch can run, as Fonts.Path does
            /// with Fonts and CSIDL_FONTS.
            /// </summary>
            public static Guid AddNewPrograms = new Guid("de61d971-5ebc-4f02-a3a9-6c82895e5c04");
            public static Guid AdminTools = new Guid("724EF170-A42D-4FEF-9F26-B60E846FBA4F");
            public static Guid AppUpdates = new Guid("a305ce99-f527-492b-8b1a-7e76fa98d6e4");
            public static Guid CDBurning = new Guid("9E52AB10-F80D-49DF-ACB8-4330F5687855");
            public static Guid ChangeRemovePrograms = new Guid("df7266ac-9274-4867-8d55-3bd661de872d");
            public static Guid CommonAdminTools = new Guid("D0384E7D-BAC3-4797-8F14-CBA229B392B5");
            public static Guid CommonOEMLinks = new Guid("C1BAE2D0-10DF-4334-BEDD-7AA20B227A9D");
            public static Guid CommonPrograms = new Guid("0139D44E-6AFE-49F2-8690-3DAFCAE6FFB8");
            public static Guid CommonStartMenu = new Guid("A4115719-D62E-491D-AA7C-E74B8BE3B067");
            public static Guid CommonStartup = new Guid("82A5EA35-D9CD-47C5-9629-E15D2F714E6E");
            public static Guid CommonTemplates = new Guid("B94237E7-57AC-4347-9151-B08C6C32D1F7");
            public static Guid ComputerFolder = new Guid("0AC0837C-BBF8-452A-850D-79D08E667CA7");
            public static Guid ConflictFolder = new Guid("4bfefb45-347d-4006-a5be-ac0cb0567192");
            public static Guid ConnectionsFolder = new Guid("6F0CD92B-2E97-45D1-88FF-B0D186B8DEDD");
            public static Guid Contacts = new Guid("56784854-C6CB-462b-8169-88E350ACB882");
            public static Guid ControlPanelFolder = new Guid("82A74AEB-AEB4-465C-A014-D097EE346D63");
            public static Guid Cookies = new Guid("2B0F765D-C0E9-4171-908E-08A611B84FF6");
            public static Guid Desktop = new Guid("B4BFCC3A-DB2C-424C-B029-7FE99A87C641");
            public static Guid Documents = new Guid("FDD39AD0-238F-46AF-ADB4-6C85480369C7");
            public static Guid Downloads = new Guid("374DE290-123F-4565-9164-39C4925E467B");
            public static Guid Favorites = new Guid("1777F761-68AD-4D8A-87BD-30B759FA33DD");
            public static Guid Fonts = new Guid("FD228CB7-AE11-4AE3-864C-16F3910AB8FE");
            public static Guid Games = new Guid("CAC52C1A-B53D-4edc-92D7-6B2E8AC19434");
            public static Guid GameTasks = new Guid("054FAE61-4DD8-4787-80B6-090220C4B700");
            public static Guid History = new Guid("D9DC8A3B-B784-432E-A781-5A1130A75963");
            public static Guid InternetCache = new Guid("352481E8-33BE-4251-BA85-6007CAEDCF9D");
            public static Guid InternetFolder = new Guid("4D9F7874-4E0C-4904-967B-40B0D20C3E4B");
            public static Guid Links = new Guid("bfb9d5e0-c6a9-404c-b2b2-ae6db6af4968");
            public static Guid LocalAppData = new Guid("F1B32785-6FBA-4FCF-9D55-7B8E7F157091");
            public static Guid LocalAppDataLow = new Guid("A520A1A4-1780-4FF6-BD18-167343C5AF16");
            public static Guid LocalizedResourcesDir = new Guid("2A00375E-224C-49DE-B8D1-440DF7EF3DDC");
            public static Guid Music = new Guid("4BD8D571-6D19-48D3-BE97-422220080E43");
            public static Guid NetHood = new Guid("C5ABBF53-E17F-4121-8900-86626FC2C973");
            public static Guid NetworkFolder = new Guid("D20BEEC4-5CA8-4905-AE3B-BF251EA09B53");
            public static Guid OriginalImages = new Guid("2C36C0AA-5812-4b87-BFD0-4CD0DFB19B39");
            public static Guid PhotoAlbums = new Guid("69D2CF90-FC33-4FB7-9A0C-EBB0F0FCB43C");
            public static Guid Pictures = new Guid("33E28130-4E1E-4676-835A-98395C3BC3BB");
            public static Guid Playlists = new Guid("DE92C1C7-837F-4F69-A3BB-86E631204A23");
            public static Guid PrintersFolder = new Guid("76FC4E2D-D6AD-4519-A663-37BD56068185");
            public static Guid PrintHood = new Guid("9274BD8D-CFD1-41C3-B35E-B13F55A758F4");
            public static Guid Profile = new Guid("5E6C858F-0E22-4760-9AFE-EA3317B67173");
            public static Guid ProgramData = new Guid("62AB5D82-FDC1-4DC3-A9DD-070D1D495D97");
            public static Guid ProgramFiles = new Guid("905e63b6-c1bf-494e-b29c-65b732d3d21a");
            public static Guid ProgramFilesX64 = new Guid("6D809377-6AF0-444b-8957-A3773F02200E");
            public static Guid ProgramFilesX86 = new Guid("7C5A40EF-A0FB-4BFC-874A-C0F2E0B9FA8E");
            public static Guid ProgramFilesCommon = new Guid("F7F1ED05-9F6D-47A2-AAAE-29D317C6F066");
            public static Guid ProgramFilesCommonX64 = new Guid("6365D5A7-0F0D-45E5-87F6-0DA56B6A4F7D");
            public static Guid ProgramFilesCommonX86 = new Guid("DE974D24-D9C6-4D3E-BF91-F4455120B917");
            public static Guid Programs = new Guid("A77F5D77-2E2B-44C3-A6A2-ABA601054A51");
            public static Guid Public = new Guid("DFDF76A2-C82A-4D63-906A-5644AC457385");
            public static Guid PublicDesktop = new Guid("C4AA340D-F20F-4863-AFEF-F87EF2E6BA25");
            public static Guid PublicDocuments = new Guid("ED4824AF-DCE4-45A8-81E2-FC7965083634");
            public static Guid PublicDownloads = new Guid("3D644C9B-1FB8-4f30-9B45-F670235F79C0");
            public static Guid PublicGameTasks = new Guid("DEBF2536-E1A8-4c59-B6A2-414586476AEA");
            public static Guid PublicMusic = new Guid("3214FAB5-9757-4298-BB61-92A9DEAA44FF");
            public static Guid PublicPictures = new Guid("B6EBFB86-6907-413C-9AF7-4FC2ABF07CC5");
            public static Guid PublicVideos = new Guid("2400183A-6185-49FB-A2D8-4A392A602BA3");
            public static Guid QuickLaunch = new Guid("52a4f021-7b75-48a9-9f6b-4b87a210bc8f");
            public static Guid Recent = new Guid("AE50C081-EBD2-438A-8655-8A092E34987A");
            public static Guid RecycleBinFolder = new Guid("B7534046-3ECB-4C18-BE4E-64CD4CB7D6AC");
            public static Guid ResourceDir = new Guid("8AD10C31-2ADB-4296-A8F7-E4701232C972");
            public static Guid RoamingAppData = new Guid("3EB685DB-65F9-4CF6-A03A-E3EF65729F3D");
            public static Guid SampleMusic = new Guid("B250C668-F57D-4EE1-A63C-290EE7D1AA1F");
            public static Guid SamplePictures = new Guid("C4900540-2379-4C75-844B-64E6FAF8716B");
            public static Guid SamplePlaylists = new Guid("15CA69B3-30EE-49C1-ACE1-6B5EC372AFB5");
            public static Guid SampleVideos = new Guid("859EAD94-2E85-48AD-A71A-0969CB56A6CD");
            public static Guid SavedGames = new Guid("4C5C32FF-BB9D-43b0-B5B4-2D72E54EAAA4");
            public static Guid SavedSearches = new Guid("7d1d3a04-debb-4115-95cf-2f29da2920da");
            public static Guid SEARCH_CSC = new Guid("ee32e446-31ca-4aba-814f-a5ebd2fd6d5e");
            public static Guid SEARCH_MAPI = new Guid("98ec0e18-2098-4d44-8644-66979315a281");
            public static Guid SearchHome = new Guid("190337d1-b8ca-4121-a639-6d472d16972a");
            public static Guid SendTo = new Guid("8983036C-27C0-404B-8F08-102D10DCFD74");
            public static Guid SidebarDefaultParts = new Guid("7B396E54-9EC5-4300-BE0A-2482EBAE1A26");
            public static Guid SidebarParts = new Guid("A75D362E-50FC-4fb7-AC2C-A8BEAA314493");
            public static Guid StartMenu = new Guid("625B53C3-AB48-4EC1-BA1F-A1EF4146FC19");
            public static Guid Startup = new Guid("B97D20BB-F46A-4C97-BA10-5E3608430854");
            public static Guid SyncManagerFolder = new Guid("43668BF8-C14E-49B2-97C9-747784D784B7");
            public static Guid SyncResultsFolder = new Guid("289a9a43-be44-4057-a41b-587a76d7e7f9");
            public static Guid SyncSetupFolder = new Guid("0F214138-B1D3-4a90-BBA9-27CBC0C5389A");
            public static Guid System = new Guid("1AC14E77-02E7-4E5D-B744-2EB1AE5198B7");
            public static Guid SystemX86 = new Guid("D65231B0-B2F1-4857-A4CE-A8E7C6EA7D27");
            public static Guid Templates = new Guid("A63293E8-664E-48DB-A079-DF759E0509F7");
            public static Guid TreeProperties = new Guid("5b3749ad-b49f-49c1-83eb-15370fbd4882");
            public static Guid UserProfiles = new Guid("0762D272-C50A-4BB0-A382-697DCD729B80");
            public static Guid UsersFiles = new Guid("f3ce0f7c-4901-4acc-8648-d5d44b04ef8f");
            public static Guid Videos = new Guid("18989B1D-99B5-455B-841C-AB7C74E4DDFC");
            public static Guid Windows = new Guid("F38BF404-1D43-42F2-9305-67DE0B28FC23");
        }
        /// <summary>
        /// Encapsulates all CSIDL_ constants (KeyValue) for SHGetFolderPath
        /// </summary>
        public static class CSIDL
        {
            /// <summary>
            /// These values go to GetKnownPath's second argument and from there to
            /// SHGetFolderPath's folder parameter; they are used only on the branch that does not
            /// take the known-folder GUID.
            /// </summary>
            public const int CSIDL_ADMINTOOLS = 48;
            public const int CSIDL_ALTSTARTUP = 29;
            public const int CSIDL_APPDATA = 26;
            public const int CSIDL_BITBUCKET = 10;
            public const int CSIDL_CDBURN_AREA = 59;
            public const int CSIDL_COMMON_ADMINTOOLS = 47;
            public const int CSIDL_COMMON_ALTSTARTUP = 30;
            public const int CSIDL_COMMON_APPDATA = 35;
            public const int CSIDL_COMMON_DESKTOPDIRECTORY = 25;
            public const int CSIDL_COMMON_DOCUMENTS = 46;
            public const int CSIDL_COMMON_FAVORITES = 31;
            public const int CSIDL_COMMON_MUSIC = 53;
            public const int CSIDL_COMMON_OEM_LINKS = 58;
            public const int CSIDL_COMMON_PICTURES = 54;
            public const int CSIDL_COMMON_PROGRAMS = 23;
            public const int CSIDL_COMMON_STARTMENU = 22;
            public const int CSIDL_COMMON_STARTUP = 24;
            public const int CSIDL_COMMON_TEMPLATES = 45;
            public const int CSIDL_COMMON_VIDEO = 55;
            public const int CSIDL_COMPUTERSNEARME = 61;
            public const int CSIDL_CONNECTIONS = 49;
            public const int CSIDL_CONTROLS = 3;
            public const int CSIDL_COOKIES = 33;
            public const int CSIDL_DESKTOP = 0;
            public const int CSIDL_DESKTOPDIRECTORY = 16;
            public const int CSIDL_DRIVES = 17;
            public const int CSIDL_FAVORITES = 6;
            /// <summary>
            /// The four CSIDL_FLAG_ values are single bits (32768 is 0x8000, 16384 is 0x4000, 4096
            /// is 0x1000, 2048 is 0x800) that all lie inside CSIDL_FLAG_MASK, 65280 or 0xFF00,
            /// above the low byte that holds the folder numbers, all of which are below 256.
            /// </summary>
            public const int CSIDL_FLAG_CREATE = 32768;
            public const int CSIDL_FLAG_DONT_VERIFY = 16384;
            public const int CSIDL_FLAG_MASK = 65280;
            public const int CSIDL_FLAG_NO_ALIAS = 4096;
            public const int CSIDL_FLAG_PER_USER_INIT = 2048;
            public const int CSIDL_FONTS = 20;
            public const int CSIDL_HISTORY = 34;
            public const int CSIDL_INTERNET = 1;
            public const int CSIDL_INTERNET_CACHE = 32;
            public const int CSIDL_LOCAL_APPDATA = 28;
            public const int CSIDL_MYDOCUMENTS = 12;
            public const int CSIDL_MYMUSIC = 13;
            public const int CSIDL_MYPICTURES = 39;
            public const int CSIDL_MYVIDEO = 14;
            public const int CSIDL_NETHOOD = 19;
            public const int CSIDL_NETWORK = 18;
            public const int CSIDL_PERSONAL = 5;
            public const int CSIDL_PRINTERS = 4;
            public const int CSIDL_PRINTHOOD = 27;
            public const int CSIDL_PROFILE = 40;
            public const int CSIDL_PROGRAM_FILES = 38;
            public const int CSIDL_PROGRAM_FILES_COMMON = 43;
            public const int CSIDL_PROGRAM_FILES_COMMONX86 = 44;
            public const int CSIDL_PROGRAM_FILESX86 = 42;
            public const int CSIDL_PROGRAMS = 2;
            public const int CSIDL_RECENT = 8;
            public const int CSIDL_RESOURCES = 56;
            public const int CSIDL_RESOURCES_LOCALIZED = 57;
            public const int CSIDL_SENDTO = 9;
            public const int CSIDL_STARTMENU = 11;
            public const int CSIDL_STARTUP = 7;
            public const int CSIDL_SYSTEM = 37;
            public const int CSIDL_SYSTEMX86 = 41;
            public const int CSIDL_TEMPLATES = 21;
            public const int CSIDL_WINDOWS = 36;
        }

        /// <summary>
        /// Gut die definierte Ordnerposition für den anfragenden User zurück (kann benutzerspezifisch sein). Nutzt die Version von SHGetFolderPath für XP und ealier und /oder SHGetKnownFolderPath für Vista and above
        /// </summary>
        /// <param name="KnownFolderID"><see cref="KnownFolder"/></param>
        /// <param name="KnownFolderKey"><see cref="CSIDL"/></param>
        /// <returns></returns>
        public static string GetKnownPath(Guid KnownFolderID, int KnownFolderKey)
        {
            // Both IDs are taken because only one is used per call: the GUID when OS.IsVista
            // holds, otherwise the CSIDL number.
            string sPath = "";
            if (OS.IsVista)
            {
                IntPtr ptrPath;
                // Flags and token are both zero, so the lookup uses default flags for the current
                // user.
                SHGetKnownFolderPath(ref KnownFolderID, 0, 0, out ptrPath);
                // The string is copied into managed memory before the native buffer is released on
                // the next line; freeing first would leave PtrToStringUni reading released memory.
                sPath = Marshal.PtrToStringUni(ptrPath);
                CoTaskMemFree(ptrPath);
            }
            else
            {
                // The builder's capacity is the buffer SHGetFolderPath fills; ToString then yields
                // the text up to the terminating null.
                StringBuilder sb = new StringBuilder(260);
                SHGetFolderPath(IntPtr.Zero, KnownFolderKey, IntPtr.Zero, 0, sb);
                sPath = sb.ToString();
            }
            // PtrToStringUni yields null for a zero pointer, and that null is returned as is; any
            // other result goes through AddBackSlash, so C:\Windows\Fonts comes back as
            // C:\Windows\Fonts\ and an empty string stays empty.
            return sPath != null ? AddBackSlash(sPath) : null;
        }

        /// <summary>
        /// Translates a string from OEM to ANSI
        /// </summary>
        /// <param name="strText">Der OEM-Text</param>
        /// <returns></returns>
        private static string OEMToANSI(string strText)
        {
            // Null and empty input return unchanged without calling into user32.
            if (string.IsNullOrEmpty(strText))
                return strText;
            // The buffer gets twice the input length plus one so the converted text and its
            // terminator fit; the char array carries an explicit trailing null, and the result is
            // cut back to the input's length, so "abc" yields exactly three characters. A failed
            // call returns null.
            StringBuilder sb = new StringBuilder(strText.Length * 2 + 1);
            if (OemToCharA((strText + "\0").ToCharArray(), sb)) return sb.ToString().Substring(0, strText.Length);
            return null;
        }

        /// <summary>
        /// Translates a string from ANSI to OEM
        /// </summary>
        /// <param name="strText">Der ANSI-Text</param>
        /// <returns></returns>
        private static string ANSIToOEM(string strText)
        {
            if (string.IsNullOrEmpty(strText))
                return strText;
            // Same sizing as OEMToANSI, but the whole converted buffer is returned untrimmed; null
            // and empty input return unchanged, and a failed call returns null, which
            // WriteTextFile then writes as nothing.
            StringBuilder sb = new StringBuilder(strText.Length * 2 + 1);
            if (CharToOem(strText, sb)) return sb.ToString();
            return null;
        }

        /// <summary>
        /// Ergänzt nötigenfalls an einem übergebenen Verzeichnis einen Backslash
        /// </summary>
        /// <param name="strPath">Der Pfad, an den ggf ein Backslash angehängt wird</param>
        /// <returns>Der Pfad wie übergeben, allerdings mit Backslash am Ende</returns>
        public static string AddBackSlash(string strPath)
        {
            // Null and empty both return an empty string, never null, so callers can concatenate
            // the result directly.
            if (strPath == null || strPath == "") return "";
            // Only the platform separator counts as trailing: on Windows C:\Temp becomes C:\Temp\
            // while C:\Temp\ is returned as is.
            if (strPath.Substring(strPath.Length - 1) == Path.DirectorySeparatorChar.ToString()) return strPath;
            return strPath + Path.DirectorySeparatorChar;
        }

        /// <summary>
        /// Erzeugt ein Thumbnail für eine Bilddatei
        /// </summary>
        /// <param name="strImageFile">Die Bilddatei, von dem das Textur-Bild erzeugt wird</param>
        /// <param name="nWidth">Die Breite des Textur-Bildes</param>
        /// <param name="strThumbnailFile">Der Name der Datei, in die das Thumbnail reingeschrieben wird</param>
        /// <returns></returns>
        public static string CreateThumbnailImage(string strImageFile, int nWidth, string strThumbnailFile = null)
        {
            // A missing source file returns null at once, without creating or touching any
            // thumbnail file.
            if (System.IO.File.Exists(strImageFile))
            {
                // Without an explicit target every call writes to the same fixed file in the temp
                // folder, so a later call overwrites the thumbnail of an earlier one.
                if (strThumbnailFile == null)
                    strThumbnailFile = AddBackSlash(Path.GetTempPath()) + "sc_thumb.png";

                try
                {
                    using (Bitmap bm = new Bitmap(strImageFile))
                    {
                        // Height is scaled to keep the source's aspect ratio at the requested
                        // width: an 800 by 600 image with nWidth 200 gives 600 / 800 * 200 = 150,
                        // rounded by Convert.ToInt32 to the nearest integer.
                        int nBMWidth = bm.Width;
                        int nBMHeight = bm.Height;

                        //Faktor der Schrumpfung
                        int nHeight = System.Convert.ToInt32(((double)nBMHeight / (double)nBMWidth) * nWidth);

                        // The thumbnail is copied into a fresh Bitmap before saving, and the using
                        // blocks dispose it and the source bitmap, which releases the source file
                        // that the Bitmap constructor keeps open.
                        using (System.Drawing.Image img = bm.GetThumbnailImage(nWidth, nHeight, null, IntPtr.Zero))
                        using (Bitmap bmAfter = new Bitmap(img))
                            bmAfter.Save(strThumbnailFile);
                    }
                }
                catch (Exception ex)
                {
                    // Any load, scale or save failure is swallowed and reaches the caller only as
                    // a null return.
                    string l = ex.Message;
                    strThumbnailFile = null;
                }
                // A full garbage collection runs after every attempt, successful or not, before
                // the path is returned.
                GC.Collect();

                return strThumbnailFile;
            }
            return null;
        }

        /// <summary>
        /// Versucht, das Verzeichnis einer Datei zu ermitteln
        /// </summary>
        /// <param name="strFile">Die Datei, von dem wir versuchen, das Verzeichnis zu ermitteln</param>
        /// <returns></returns>
        public static string DirectoryOf(string strFile)
        {
            // FileInfo does not require the file to exist; C:\a\b.txt gives C:\a\ with the
            // separator added by AddBackSlash.
            return AddBackSlash(new FileInfo(strFile).Directory.FullName);
        }

        /// <summary>
        /// Versucht, den Namen einer Datei ohne Verzeichnis und ohne Extension zu ermitteln
        /// </summary>
        /// <param name="strFile">Die Datei, von dem wir den Namen ohne Extension versuchen zu ermittleln</param>
        /// <returns></returns>
        public static string FileNameBase(string strFile)
        {
            // Strips the directory and only the last extension: a.tar.gz gives a.tar.
            return Path.GetFileNameWithoutExtension(strFile);
        }

        /// <summary>
        /// Ermittelt den Dateienamen incl. Pfad für eine ggf umbenannte Datei: strExt wird unverändert angehängt
        /// </summary>
        /// <param name="strFile"></param>
        /// <param name="strExt"></param>
        /// <returns></returns>
        public static string FileNameReplaceExtension(string strFile, string strExt)
        {
            // The extension is appended as given, so it must include its dot: C:\a\b.txt with
            // ".bak" gives C:\a\b.bak, while "bak" would give C:\a\bbak.
            return DirectoryOf(strFile) + Path.GetFileNameWithoutExtension(strFile) + strExt;
        }

        /// <summary>
        /// Ermittelt die Dateiversion des angegebenen Files
        /// </summary>
        /// <param name="strFile">Die Datei, die geprüft wird</param>
        /// <returns></returns>
        public static string FileVersion(string strFile)
        {
            // A missing file yields an empty string rather than null; otherwise the value comes
            // from the file's version resource as FileVersionInfo reports it.
            if (File.Exists(strFile))
            {
                FileVersionInfo vi = FileVersionInfo.GetVersionInfo(strFile);
                return vi.FileVersion;
            }
            return "";
        }

        /// <summary>
        /// Ermittelt die Datei-Beschreibung
        /// </summary>
        /// <param name="strFile">Die Datei, die geprüft werden soll</param>
        /// <returns></returns>
        public static string FileDescription(string strFile)
        {
            // Same pattern as FileVersion: empty string for a missing file, otherwise the
            // description from the version resource.
            if (File.Exists(strFile))
            {
                FileVersionInfo vi = FileVersionInfo.GetVersionInfo(strFile);
                return vi.FileDescription;
            }
            return "";
        }

        /// <summary>
        /// Holt die komplette Datei-Content heraus.
        /// </summary>
        /// <param name="strFile"></param>
        /// <returns></returns>
        public static string FileCompleteContent(string strFile)
        {
            // A missing file returns null, unlike FileVersion and FileDescription, which return an
            // empty string.
            if (File.Exists(strFile))
            {
                // The reader relies on StreamReader's default encoding handling and is closed
                // before the text is processed.
                StreamReader sr = new StreamReader(strFile);
                string str = sr.ReadToEnd();
                sr.Close();
                // Null characters are first turned into 'ÿ' so they survive the next loop, which
                // removes every character from 0 to 31, tab, carriage return and line feed
                // included; a, NUL, b, CR, LF, c becomes aÿbc.
                str = str.Replace('\0', 'ÿ');
                for (int i = 0; i < 32; i++)
                    str = str.Replace(((char)i).ToString(), "");
                return str;
            }
            return null;
        }

        /// <summary>
        /// Liest das angegebene File zeilenweise ein und schreibt sie in lstLines wieder raus
        /// nMaxLen: -1 bdeuet: a l l   i n   o n e   l i n e
        /// </summary>
        /// <param name="strFile">Zu lesende Datei</param>
        /// <param name="nCharSet">0 = Default; 1 = ASCII; 2 = Unicode; 3 = UTF-8; 4 = OEM</param>
        /// <returns></returns>
        public static List<string> ReadTextFile(string strFile, int nCharSet, int nMaxLen)
        {
            //nCharSet: 0 = Default, 1 = ASCII, 2 = Unicode, 3 = UTF8, 4 = OEM
            List<string> lstLines = new List<string>();
            // A missing file returns an empty list without opening anything.
            if (File.Exists(strFile))
            {
                FileStream fs = null;
                StreamReader tr = null;
                System.Text.Encoding encChar = null;
                // Code 4 has no case of its own: it falls into default, so OEM files are read with
                // Encoding.Default and converted line by line afterwards; any other unknown code
                // is also read with Encoding.Default.
                switch (nCharSet)
                {
                    case 0:
                        encChar = System.Text.Encoding.Default;
                        break;
                    case 1:
                        encChar = System.Text.Encoding.ASCII;
                        break;
                    case 2:
                        encChar = System.Text.Encoding.Unicode;
                        break;
                    case 3:
                        encChar = System.Text.Encoding.UTF8;
                        break;
                    default:
                        encChar = System.Text.Encoding.Default;
                        break;
                }

                try
                {
                    fs = new FileStream(strFile, FileMode.Open, FileAccess.Read, FileShare.Read);
                    // Byte order mark detection is on, so a file that starts with a BOM is decoded
                    // by that BOM instead of the chosen encoding.
                    tr = new StreamReader(fs, encChar, true);

                    // nMaxLen picks the mode: negative puts the whole file into one list entry,
                    // zero reads every line, and a positive value stops after that many lines, so
                    // 5 on a 100-line file gives 5 entries.
                    if (nMaxLen < 0)   // a l l   i n   o n e   l i n e
                        lstLines.Add(tr.ReadToEnd());
                    else
                        while (!tr.EndOfStream && (nMaxLen == 0 || lstLines.Count < nMaxLen))
                            lstLines.Add(tr.ReadLine());
                    // Nachträgliches Umwandeln in ANSI, wenn benötigt
                    if (nCharSet == 4)
                    {
                        // With code 4 each entry, including the single whole-file entry in
                        // negative mode, goes through OEMToANSI; an entry whose conversion fails
                        // becomes null.
                        for (int i = 0; i < lstLines.Count; i++)
                            lstLines[i] = OEMToANSI(lstLines[i]);
                    }
                }
                catch (Exception ex)
                {
                    // Errors are swallowed and the list keeps whatever was added before the
                    // failure, so an empty list can mean a missing file, an empty file or an
                    // error.
                    string tmp = ex.Message;
                }
                finally
                {
                    // The reader is closed before the stream; closing the reader also closes the
                    // stream, so the stream's own Close and Dispose that follow have no further
                    // effect.
                    if (tr != null)
                    {
                        tr.Close();
                        tr.Dispose();
                        tr = null;
                    }
                    if (fs != null)
                    {
                        fs.Close();
                        fs.Dispose();
                        fs = null;
                    }
                }
            }
            return lstLines;
        }

        /// <summary>
        /// Schreibt die angegebene Datei Zeilenweise wieder raus
        /// </summary>
        /// <param name="strFile"></param>
        /// <param name="nCharSet">0 = Default; 1 = ASCII; 2 = Unicode; 3 = UTF-8; 4 = OEM</param>
        /// <param name="lstLines"></param>
        public static bool WriteTextFile(string strFile, int nCharSet, IEnumerable<string> lstLines)
        {
            // Stays false unless all lines are written without an exception; the return value is
            // the only failure signal.
            bool bOk = false;

            //nCharSet: 0 = Default, 1 = ASCII, 2 = Unicode, 3 = UTF8, 4 = OEM
            FileStream fs = null;
            StreamWriter sw = null;
            System.Text.Encoding encChar = null;
            // As in ReadTextFile, code 4 and unknown codes fall to Encoding.Default; for code 4
            // the text is converted to OEM before it reaches the writer.
            switch (nCharSet)
            {
                case 0:
                    encChar = System.Text.Encoding.Default;
                    break;
                case 1:
                    encChar = System.Text.Encoding.ASCII;
                    break;
                case 2:
                    encChar = System.Text.Encoding.Unicode;
                    break;
                case 3:
                    encChar = System.Text.Encoding.UTF8;
                    break;
                default:
                    encChar = System.Text.Encoding.Default;
                    break;
            }

            try
            {
                // FileMode.Create makes a new file or truncates an existing one, so previous
                // content is lost as soon as the stream opens, even if writing then fails.
                fs = new FileStream(strFile, FileMode.Create, FileAccess.Write, FileShare.Write);
                sw = new StreamWriter(fs, encChar);
                // All lines are joined first so the OEM conversion runs once on the whole text;
                // AppendLine ends every line, the last included, with Environment.NewLine, and an
                // empty sequence writes an empty file.
                StringBuilder sb = new StringBuilder();
                foreach (string strLine in lstLines)
                    sb.AppendLine(strLine);

                sw.Write(nCharSet == 4 ? ANSIToOEM(sb.ToString()) : sb.ToString());
                bOk = true;
            }
            catch (Exception ex)
            {
                string tmp = ex.Message;
            }
            finally
            {
                // The writer is closed first so its buffered text is flushed into the file stream;
                // the stream's Close afterwards has no further effect because the writer already
                // closed it.
                if (sw != null)
                {
                    sw.Close();
                    sw.Dispose();
                    sw = null;
                }
                if (fs != null)
                {
                    fs.Close();
                    fs.Dispose();
                    fs = null;
                }
            }
            return bOk;
        }
    }
}
