/*
 * Shows a modal open or save file dialog and returns the chosen path, or pth unchanged when the
 * user cancels. The kind of dialog is chosen from words in the title, and a pth that carries a
 * folder or drive replaces initialDir.
 */
using System;
using System.Windows.Forms;

namespace libSelrotra
{
    public class FormUtils
    {
        public static string selectFilename(string title, string initialDir, string pth, string ext)
        {
            string t = title.ToLower();
            Boolean bIsOpen = false;
            String backupFileName = pth;

            // A backslash or colon marks pth as a full path, so its folder becomes the starting
            // directory and only its file name is filled in.
            if (pth.IndexOfAny(new char[] {'\\', ':'}) >= 0)
            {
                initialDir = System.IO.Path.GetDirectoryName(pth);
                backupFileName = System.IO.Path.GetFileName(pth);
            }

            ext = ext.TrimStart(new char[] {'.'});

            // The title is matched after lowering it, so "Load settings" gives an open dialog that
            // requires an existing file, while "Save settings" gives a save dialog.
            if (t.Contains("import")) bIsOpen = true;
            if (t.Contains("load")) bIsOpen = true;
            if (t.Contains("open")) bIsOpen = true;
            if (t.Contains("from")) bIsOpen = true;

            FileDialog dlg;
            if (bIsOpen) dlg = new OpenFileDialog();
            else dlg = new SaveFileDialog();

            Boolean isOpen = dlg is OpenFileDialog;

            dlg.CheckFileExists = bIsOpen;

            dlg.DefaultExt = ext;
            if ((backupFileName != null) && (backupFileName.Length > 0))
                dlg.FileName = backupFileName;
            dlg.Filter = ext + " files (*." + ext + ")|*." + ext + "|All files (*.*)|*.*";
            dlg.FilterIndex = 1;
            dlg.InitialDirectory = initialDir;
            dlg.Title = title;

            if (dlg.ShowDialog() == DialogResult.OK)
                backupFileName = dlg.FileName;
            else
                backupFileName = pth;
            dlg.Dispose();

            Dbg.putLine("{0}: {1}", isOpen ? "OpenFileDialog" : "SaveFileDialog", backupFileName);

            return backupFileName;
        }
    }


}
