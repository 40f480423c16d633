/*
 * Declares the P/Invoke entry points for Win32 and for the product's native rendering and
 * editor-control libraries, and holds a method that references managed module types. The
 * XFCreate*Ctrl functions return a control handle, and the later XF and CtrlToolbar calls take it
 * as ctrl. Most of these calls return an error text through a BSTR out parameter. NotUsed creates
 * one instance of each ManagedModule type. The UI modules and the language modules are created
 * only when their DLL file sits in the same folder as this assembly.
 */
using System;
using System.Runtime.InteropServices;
using System.IO;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using Galvavio.Ultrascale;
using Galvavio.Ultrascale.UI;
using Galvavio.Resources;
using Microsoft.Win32.SafeHandles;

namespace Galvavio.Ultrascale
{
    //interop class, containing DLL function declarations
    internal class Imports
    {
        /// <summary>
        /// This is the Win32 LoadLibraryEx flag that makes the loader search for a library's
        /// dependencies starting in that library's own folder, not the application folder.
        /// </summary>
        private const int LOAD_WITH_ALTERED_SEARCH_PATH = 8;
        [DllImport("Kernel32.dll", EntryPoint = "LoadLibraryEx", CharSet = CharSet.Unicode)]
        private static extern IntPtr LoadLibraryEx(string filePath, IntPtr reserved, int flags);
        /// <summary>
        /// SetDllDirectory adds a folder to the process DLL search path, and passing null restores
        /// the default order. The result comes back as a raw int where nonzero means success.
        /// </summary>
        [DllImport("Kernel32.dll", EntryPoint = "SetDllDirectory", CharSet = CharSet.Unicode)]
        public static extern int SetDllDirectory(string path);

        /// <summary>
        /// SetFocus returns the handle of the window that held focus before, or zero if none did.
        /// </summary>
        [DllImport("User32.dll", EntryPoint = "SetFocus", CharSet = CharSet.Unicode)]
        internal static extern IntPtr SetFocus(IntPtr hwnd);

        /// <summary>
        /// Input and output are COM IStream objects, so .NET streams must be wrapped, for example
        /// in IStreamImpl, before this call. rp is marshalled as a pointer to the structure. The
        /// errMsg BSTR is copied into a string and freed by the marshaller.
        /// </summary>
        [DllImport("Galvavio.UltrascaleM.dll, Galvavio.Ultrascale.WinCtrlM, Version=0.0.0.0, Culture=neutral, PublicKeyToken=271e3736135e91a2", CharSet = CharSet.Unicode)]
        internal static extern int render(
            [MarshalAs(UnmanagedType.Interface)] System.Runtime.InteropServices.ComTypes.IStream inputStm,
            [MarshalAs(UnmanagedType.Interface)] System.Runtime.InteropServices.ComTypes.IStream outputStm,
            [MarshalAs(UnmanagedType.LPStruct)] InprocRenderingParams rp,
            [MarshalAs(UnmanagedType.BStr)] out string errMsg
        );

        // WinCtrlM

        [DllImport("Galvavio.Ultrascale.WinCtrlM.dll, Galvavio.Ultrascale.WinCtrlM, Version=0.0.0.0, Culture=neutral, PublicKeyToken=271e3736135e91a2", CharSet = CharSet.Unicode)]
        internal static extern IntPtr XFCreateViewerCtrl (
            IntPtr parent,
            [MarshalAs(UnmanagedType.LPWStr)] string licenseKey,
            [MarshalAs(UnmanagedType.LPWStr)] string language,
            [MarshalAs(UnmanagedType.I4)] UserInterfaceOptions uioptions,
            [MarshalAs(UnmanagedType.BStr)] out string errMsg);
        /// <summary>
        /// This takes the same parameters as XFCreateViewerCtrl. UserInterfaceOptions is marshalled
        /// as a 4-byte integer, so its values must fit an int.
        /// </summary>
        [DllImport("Galvavio.Ultrascale.WinCtrlM.dll, Galvavio.Ultrascale.WinCtrlM, Version=0.0.0.0, Culture=neutral, PublicKeyToken=271e3736135e91a2", CharSet = CharSet.Unicode)]
        internal static extern IntPtr XFCreateFOEditorCtrl (
            IntPtr parent,
            [MarshalAs(UnmanagedType.LPWStr)] string licenseKey,
            [MarshalAs(UnmanagedType.LPWStr)] string language,
            [MarshalAs(UnmanagedType.I4)] UserInterfaceOptions uioptions,
            [MarshalAs(UnmanagedType.BStr)] out string errMsg);
        /// <summary>
        /// This is the third create function, with the same parameters. Its IntPtr result is the
        /// ctrl handle the calls below expect.
        /// </summary>
        [DllImport("Galvavio.Ultrascale.WinCtrlM.dll, Galvavio.Ultrascale.WinCtrlM, Version=0.0.0.0, Culture=neutral, PublicKeyToken=271e3736135e91a2", CharSet = CharSet.Unicode)]
        internal static extern IntPtr XFCreateXFDEditorCtrl(
            IntPtr parent,
            [MarshalAs(UnmanagedType.LPWStr)] string licenseKey,
            [MarshalAs(UnmanagedType.LPWStr)] string language,
            [MarshalAs(UnmanagedType.I4)] UserInterfaceOptions uioptions,
            [MarshalAs(UnmanagedType.BStr)] out string errMsg);        

        /// <summary>
        /// This call has no error output, so a failed resize cannot be seen from managed code.
        /// </summary>
        [DllImport("Galvavio.Ultrascale.WinCtrlM.dll, Galvavio.Ultrascale.WinCtrlM, Version=0.0.0.0, Culture=neutral, PublicKeyToken=271e3736135e91a2", CharSet = CharSet.Unicode)]
        internal static extern void XFResizeCtrl(
            IntPtr ctrl,
            int width,
            int height);

        /// <summary>
        /// fileName has no MarshalAs, so CharSet.Unicode sends it as a UTF-16 string pointer.
        /// </summary>
        [DllImport("Galvavio.Ultrascale.WinCtrlM.dll, Galvavio.Ultrascale.WinCtrlM, Version=0.0.0.0, Culture=neutral, PublicKeyToken=271e3736135e91a2", CharSet = CharSet.Unicode)]
        internal static extern IntPtr XFLoadFile(
            IntPtr ctrl,
            string fileName,
            [MarshalAs(UnmanagedType.I4)] UserInterfaceOptions uioptions,
            [MarshalAs(UnmanagedType.BStr)] out string errMsg);
        /// <summary>
        /// This loads document text instead of a file path, and baseUrl is passed next to it. Both
        /// strings go as UTF-16 pointers.
        /// </summary>
        [DllImport("Galvavio.Ultrascale.WinCtrlM.dll, Galvavio.Ultrascale.WinCtrlM, Version=0.0.0.0, Culture=neutral, PublicKeyToken=271e3736135e91a2", CharSet = CharSet.Unicode)]
        internal static extern IntPtr XFLoadBuffer(
            IntPtr ctrl,
            string xml,
            string baseUrl,
            [MarshalAs(UnmanagedType.I4)] UserInterfaceOptions uioptions,
            [MarshalAs(UnmanagedType.BStr)] out string errMsg);

        /// <summary>
        /// The document content comes back as a BSTR, which the marshaller copies into buffer and
        /// then frees.
        /// </summary>
        [DllImport("Galvavio.Ultrascale.WinCtrlM.dll, Galvavio.Ultrascale.WinCtrlM, Version=0.0.0.0, Culture=neutral, PublicKeyToken=271e3736135e91a2", CharSet = CharSet.Unicode)]
        internal static extern void XFSaveToBuffer(
            IntPtr ctrl,
            [MarshalAs(UnmanagedType.BStr)] out string buffer);

        /// <summary>
        /// The XML goes in as a UTF-16 string, and the result comes back through the BSTR out
        /// parameter named buffer.
        /// </summary>
        [DllImport("Galvavio.Ultrascale.WinCtrlM.dll, Galvavio.Ultrascale.WinCtrlM, Version=0.0.0.0, Culture=neutral, PublicKeyToken=271e3736135e91a2", CharSet = CharSet.Unicode)]
        internal static extern void XFInsertXml (
            IntPtr ctrl,
            string xml,
            [MarshalAs(UnmanagedType.BStr)] out string buffer);

        /// <summary>
        /// Takes only the control handle and returns nothing.
        /// </summary>
        [DllImport("Galvavio.Ultrascale.WinCtrlM.dll, Galvavio.Ultrascale.WinCtrlM, Version=0.0.0.0, Culture=neutral, PublicKeyToken=271e3736135e91a2", CharSet = CharSet.Unicode)]
        internal static extern void XFOnIdle(IntPtr ctrl);

        /// <summary>
        /// A bool return with no MarshalAs is read as a 4-byte Win32 BOOL. buttonIdx selects the
        /// toolbar button.
        /// </summary>
        [DllImport("Galvavio.Ultrascale.WinCtrlM.dll, Galvavio.Ultrascale.WinCtrlM, Version=0.0.0.0, Culture=neutral, PublicKeyToken=271e3736135e91a2", CharSet = CharSet.Unicode)]
        internal static extern bool CtrlToolbarDeleteButton (
            IntPtr ctrl,
            int buttonIdx,
            [MarshalAs(UnmanagedType.BStr)] out string errMsg);

        /// <summary>
        /// The enable flag is sent as a 4-byte BOOL. A false result is paired with text in errMsg.
        /// </summary>
        [DllImport("Galvavio.Ultrascale.WinCtrlM.dll, Galvavio.Ultrascale.WinCtrlM, Version=0.0.0.0, Culture=neutral, PublicKeyToken=271e3736135e91a2", CharSet = CharSet.Unicode)]
        internal static extern bool CtrlToolbarEnableButton (
            IntPtr ctrl,
            int buttonIdx,
            bool enable,
            [MarshalAs(UnmanagedType.BStr)] out string errMsg);

        /// <summary>
        /// hide works the same way as enable in CtrlToolbarEnableButton, with the same marshalling.
        /// </summary>
        [DllImport("Galvavio.Ultrascale.WinCtrlM.dll, Galvavio.Ultrascale.WinCtrlM, Version=0.0.0.0, Culture=neutral, PublicKeyToken=271e3736135e91a2", CharSet = CharSet.Unicode)]
        internal static extern bool CtrlToolbarHideButton (
            IntPtr ctrl,
            int buttonIdx,
            bool hide,
            [MarshalAs(UnmanagedType.BStr)] out string errMsg);

        /// <summary>
        /// The font-type and font-size calls act on the whole control, so they take no button
        /// index.
        /// </summary>
        [DllImport("Galvavio.Ultrascale.WinCtrlM.dll, Galvavio.Ultrascale.WinCtrlM, Version=0.0.0.0, Culture=neutral, PublicKeyToken=271e3736135e91a2", CharSet = CharSet.Unicode)]
        internal static extern bool CtrlToolbarEnableFontType(
            IntPtr ctrl,
            bool enable,
            [MarshalAs(UnmanagedType.BStr)] out string errMsg);

        /// <summary>
        /// This has the same shape as CtrlToolbarEnableFontType, with hide in place of enable.
        /// </summary>
        [DllImport("Galvavio.Ultrascale.WinCtrlM.dll, Galvavio.Ultrascale.WinCtrlM, Version=0.0.0.0, Culture=neutral, PublicKeyToken=271e3736135e91a2", CharSet = CharSet.Unicode)]
        internal static extern bool CtrlToolbarHideFontType(
            IntPtr ctrl,
            bool hide,
            [MarshalAs(UnmanagedType.BStr)] out string errMsg);

        /// <summary>
        /// This is the font-size counterpart of CtrlToolbarEnableFontType.
        /// </summary>
        [DllImport("Galvavio.Ultrascale.WinCtrlM.dll, Galvavio.Ultrascale.WinCtrlM, Version=0.0.0.0, Culture=neutral, PublicKeyToken=271e3736135e91a2", CharSet = CharSet.Unicode)]
        internal static extern bool CtrlToolbarEnableFontSize(
            IntPtr ctrl,
            bool enable,
            [MarshalAs(UnmanagedType.BStr)] out string errMsg);

        /// <summary>
        /// This is the font-size counterpart of CtrlToolbarHideFontType.
        /// </summary>
        [DllImport("Galvavio.Ultrascale.WinCtrlM.dll, Galvavio.Ultrascale.WinCtrlM, Version=0.0.0.0, Culture=neutral, PublicKeyToken=271e3736135e91a2", CharSet = CharSet.Unicode)]
        internal static extern bool CtrlToolbarHideFontSize(
            IntPtr ctrl,
            bool hide,
            [MarshalAs(UnmanagedType.BStr)] out string errMsg);

        /// <summary>
        /// The autotext entries go in as one string, and no control handle is passed, so the
        /// setting is not tied to a single control.
        /// </summary>
        [DllImport("Galvavio.Ultrascale.WinCtrlM.dll, Galvavio.Ultrascale.WinCtrlM, Version=0.0.0.0, Culture=neutral, PublicKeyToken=271e3736135e91a2", CharSet = CharSet.Unicode)]
        internal static extern void XFSetAutotextEntries(
            [MarshalAs(UnmanagedType.LPWStr)]string autotextEntries);

        /// <summary>
        /// This reads back the entries as a BSTR that the marshaller frees after copying.
        /// </summary>
        [DllImport("Galvavio.Ultrascale.WinCtrlM.dll, Galvavio.Ultrascale.WinCtrlM, Version=0.0.0.0, Culture=neutral, PublicKeyToken=271e3736135e91a2", CharSet = CharSet.Unicode)]
        internal static extern void XFGetAutotextEntries(
                    [MarshalAs(UnmanagedType.BStr)] out string entries);

        /// <summary>
        /// An explicit static constructor, even an empty one, keeps the compiler from marking the
        /// type beforefieldinit.
        /// </summary>
        static Imports()
        {
        }

        /// <summary>
        /// Looks only in the folder of the assembly that holds Imports, not on the DLL search path.
        /// moduleName must be a bare file name, so the check is for that folder joined with the
        /// name, for example Galvavio.Resources.DeM.dll.
        /// </summary>
        private static bool isModuleAvailable(string moduleName)
        {
            string modulePath = Path.Combine(Path.GetDirectoryName(typeof(Imports).Assembly.Location), moduleName);
            // File.Exists returns false rather than throwing when the path is invalid or cannot be
            // accessed.
            return File.Exists(modulePath);
        }

        // references the module assemblies so that they are deployed together with this one
        private static void NotUsed()
        {
            // Each line builds an object that is dropped at once. If this method ran, every listed
            // assembly would be loaded and its ManagedModule constructor would run. A constructor
            // that throws would stop the lines after it.
            new Galvavio.ESystem.ManagedModule();
            new Galvavio.ZipLib.ManagedModule();
            new Galvavio.Adapter.HTML.ManagedModule();
            new Galvavio.Adapter.OpenXml.ManagedModule();
            new Galvavio.Barcode.ManagedModule();
            new Galvavio.CSS.ManagedModule();
            new Galvavio.CssParser.ManagedModule();
            new Galvavio.Drawing.ManagedModule();
            new Galvavio.Drawing.GPImageLib.ManagedModule();
            new Galvavio.Drawing.JPEGLib.ManagedModule();
            new Galvavio.Drawing.PNGLib.ManagedModule();
            new Galvavio.Drawing.PSDLib.ManagedModule();
            new Galvavio.Drawing.TIFFLib.ManagedModule();
            new Galvavio.Fonts.ManagedModule();
            new Galvavio.Hyphenation.ManagedModule();
            new Galvavio.LicenseLib.ManagedModule();
            new Galvavio.PDF.ManagedModule();
            new Galvavio.Security.ManagedModule();
            new Galvavio.SVG.ManagedModule();
            // This unqualified name is looked up from Galvavio.Ultrascale outward before the using
            // directives are tried. A new ManagedModule in one of those namespaces can change
            // which type this is.
            new ManagedModule();
            new Galvavio.Word2FO.ManagedModule();
            new Galvavio.XChart.ManagedModule();
            new Galvavio.XFD.ManagedModule();
            new Galvavio.Xml.ManagedModule();
            new Galvavio.XSLFO.ManagedModule();
            new Galvavio.DAL.ManagedModule();
            new Galvavio.Resources.ManagedModule();
            new Galvavio.Transform.ManagedModule();
            new Galvavio.PDFGraphics.ManagedModule();
            new Galvavio.Graphics.ManagedModule();
            new Galvavio.GdiPlusGraphics.ManagedModule();
            new Galvavio.FO2Word.ManagedModule();
            new Galvavio.PSGraphics.ManagedModule();
            new Galvavio.PPTXGraphics.ManagedModule();
            new Galvavio.XPSGraphics.ManagedModule();
            // Every line inside this block, including each language check, depends on the WinCtrlM
            // file being present. Without that file, none of the UI or language modules are
            // created.
            if (isModuleAvailable("Galvavio.Ultrascale.WinCtrlM.dll"))
            {
                // This group runs only when WinCtrlM is present. The lines have no conditions of
                // their own, so each of these assemblies must be deployed whenever WinCtrlM is.
                new Galvavio.MFC.ManagedModule();
                new Galvavio.Ultrascale.WinCtrl.ManagedModule();
                new Galvavio.UITypes.ManagedModule();
                new Galvavio.UIBuffer.ManagedModule();
                new Galvavio.UIDocumentCore.ManagedModule();
                new Galvavio.UIDesigner.ManagedModule();
                new Galvavio.SharedUI.Dialogs.ManagedModule();
                new Galvavio.Windows.UIBackstage.ManagedModule();
                new Galvavio.Windows.UIEditor.ManagedModule();
                new Galvavio.SpellChecking.ManagedModule();
                new Galvavio.XSLTNET.ManagedModule();
                // Each language is gated on its own file name: code De pairs with
                // "Galvavio.Resources.DeM.dll". A new language needs both lines to follow that
                // pattern.
                if (isModuleAvailable("Galvavio.Resources.AfM.dll"))
                    new Galvavio.Resources.Af.ManagedModule();
                if (isModuleAvailable("Galvavio.Resources.DaM.dll"))
                    new Galvavio.Resources.Da.ManagedModule();
                if (isModuleAvailable("Galvavio.Resources.DeM.dll"))
                    new Galvavio.Resources.De.ManagedModule();
                // English is gated like every other language, so it is not created
                // unconditionally.
                if (isModuleAvailable("Galvavio.Resources.EnM.dll"))
                    new Galvavio.Resources.En.ManagedModule();
                if (isModuleAvailable("Galvavio.Resources.EsM.dll"))
                    new Galvavio.Resources.Es.ManagedModule();
                if (isModuleAvailable("Galvavio.Resources.EtM.dll"))
                    new Galvavio.Resources.Et.ManagedModule();
                if (isModuleAvailable("Galvavio.Resources.FrM.dll"))
                    new Galvavio.Resources.Fr.ManagedModule();
                if (isModuleAvailable("Galvavio.Resources.HuM.dll"))
                    new Galvavio.Resources.Hu.ManagedModule();
                if (isModuleAvailable("Galvavio.Resources.ItM.dll"))
                    new Galvavio.Resources.It.ManagedModule();
                if (isModuleAvailable("Galvavio.Resources.LtM.dll"))
                    new Galvavio.Resources.Lt.ManagedModule();
                if (isModuleAvailable("Galvavio.Resources.NeM.dll"))
                    new Galvavio.Resources.Ne.ManagedModule();
                if (isModuleAvailable("Galvavio.Resources.NlM.dll"))
                    new Galvavio.Resources.Nl.ManagedModule();
                if (isModuleAvailable("Galvavio.Resources.PlM.dll"))
                    new Galvavio.Resources.Pl.ManagedModule();
                if (isModuleAvailable("Galvavio.Resources.PtM.dll"))
                    new Galvavio.Resources.Pt.ManagedModule();
                if (isModuleAvailable("Galvavio.Resources.RoM.dll"))
                    new Galvavio.Resources.Ro.ManagedModule();
                if (isModuleAvailable("Galvavio.Resources.SkM.dll"))
                    new Galvavio.Resources.Sk.ManagedModule();
                if (isModuleAvailable("Galvavio.Resources.SlM.dll"))
                    new Galvavio.Resources.Sl.ManagedModule();
                if (isModuleAvailable("Galvavio.Resources.SvM.dll"))
                    new Galvavio.Resources.Sv.ManagedModule();
                if (isModuleAvailable("Galvavio.Resources.SwM.dll"))
                    new Galvavio.Resources.Sw.ManagedModule();
                // Th is the last language checked. A missing language file skips only that one
                // language.
                if (isModuleAvailable("Galvavio.Resources.ThM.dll"))
                    new Galvavio.Resources.Th.ManagedModule();
            }
        }
    }
}
