using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Office.Interop.Word;
using Microsoft.Vbe.Interop;
using Application = Microsoft.Office.Interop.Word.Application;
using Document = Microsoft.Office.Interop.Word.Document;
using System.IO;
using System.Runtime.InteropServices;

namespace FahrasApp
{
    static class FormMover
    {
        public static void CopyFormsToNormalTemplate(string docmFilePath)
        {
            Microsoft.Office.Interop.Word.Application wordApp = null;

            try
            {
                Type t = Type.GetTypeFromCLSID(new Guid("000209FF-0000-0000-C000-000000000046"));
                wordApp = (Application)Activator.CreateInstance(t);
                wordApp.Visible = true;

                // Keeps Word from raising dialogs that would stall opening, saving or closing.
                wordApp.DisplayAlerts = WdAlertLevel.wdAlertsNone;

                // Open the macro-enabled document whose forms are copied
                Document docmDoc = wordApp.Documents.Open(docmFilePath, ReadOnly: false);
                wordApp.ActiveWindow.View.Type = WdViewType.wdPrintView;

                string normalTemplatePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"Microsoft\Templates\Normal.dotm");
                // When the user has no Normal.dotm at this path, no form is copied.
                if (!File.Exists(normalTemplatePath))
                {
                    Helper.log("FormMover.CopyFormsToNormalTemplate:Normal template not found");
                    return;
                }

                Helper.log("FormMover.CopyFormsToNormalTemplate:Open the Normal.dotm template");
                // Open the template the forms are copied into
                Document normalDoc = wordApp.Documents.Open(normalTemplatePath);

                dynamic docmVbe = GetVBProject(docmDoc);
                dynamic normalVbe = GetVBProject(normalDoc);

                VBComponents docmComponents = GetVBComponents(docmVbe);

                foreach (var docmComponent in docmVbe.VBComponents)
                {
                    // Only user forms are copied; modules, classes and document modules stay
                    // behind. Both sides are cast to int because the dynamic Type value is
                    // compared with the interop enum.
                    if ((int)docmComponent.Type == (int)vbext_ComponentType.vbext_ct_MSForm)
                    {
                        string formName = docmComponent.Name;

                        // Any existing form of the same name is removed first, so the imported
                        // copy replaces it rather than sitting beside it under another name.
                        RemoveFormIfExists(normalVbe, formName);

                        // Export writes the form's binary .frx data beside this .frm, and Import
                        // reads it from the same folder, so both calls must use this one path.
                        string tempFormFilePath = Path.Combine(Path.GetTempPath(), formName + ".frm");

                        ExportForm(docmComponent, tempFormFilePath);
                        ImportForm(normalVbe, tempFormFilePath);
                        File.Delete(tempFormFilePath);
                    }
                }

                TrySaveDoc(normalDoc);

                ((_Document)normalDoc).Close();
                ((_Document)docmDoc).Close();
            }
            catch (Exception e)
            {
                MessageBox.Show(e.ToString());
            }
            finally
            {
                if (wordApp != null)
                {
                    // Runs on success, early return and failure alike, so the Word started here
                    // is quit and its COM wrapper released.
                    ((_Application)wordApp).Quit();
                    Marshal.ReleaseComObject(wordApp);
                }
            }

        }

        /// <summary>
        /// Retries once a second until the template saves, and runs only after every form has been
        /// imported.
        /// </summary>
        private static void TrySaveDoc(Document normalDoc)
        { 
            while (true)
            {
                try
                {
                    Helper.log("FormMover.TrySaveDoc");
                    normalDoc.Save();
                    break;
                }
                catch (Exception e)
                {
                    Helper.log(e.ToString());
                    Thread.Sleep(1000);
                    continue;
                }
            }
        }

        private static void ImportForm(dynamic normalVbe, string tempFormFilePath)
        {
            while (true)
            {
                try
                {
                    Helper.log("FormMover.ImportForm");
                    normalVbe.VBComponents.Import(tempFormFilePath);
                    break;
                }
                catch (Exception e)
                {
                    Helper.log(e.ToString());
                    Thread.Sleep(1000);
                    continue;
                }
            }
        }

        private static void ExportForm(dynamic docmComponent, string tempFormFilePath)
        {
            while (true)
            { 
                try
                {
                    Helper.log("FormMover.ExportForm");
                    docmComponent.Export(tempFormFilePath);
                    break;
                }
                catch (Exception e)
                {
                    Helper.log(e.ToString());
                    Thread.Sleep(1000);
                    continue;
                }
            }
        }

        private static VBComponents GetVBComponents(dynamic docmVbe)
        {
            while (true)
            { 
                try
                {
                    Helper.log("FormMover.GetVBComponents");
                    return docmVbe.VBComponents;
                }
                catch (Exception e)
                {
                    Helper.log(e.ToString());
                    Thread.Sleep(1000);
                    continue;
                }
            }

        }

        /// <summary>
        /// Retries once a second while Word is busy. Word refuses VBProject access while access to
        /// the VBA project object model is not trusted: that refusal goes to the caller, which
        /// shows it.
        /// </summary>
        private static dynamic GetVBProject(Document docmDoc)
        {
            while (true)
            { 
                try
                {
                    Helper.log("FormMover.GetVBProject");
                    return docmDoc.VBProject;
                }
                catch (Exception e)
                {
                    Helper.log(e.ToString());
                    // Word's error 6068: programmatic access to the VBA project is not trusted.
                    if (e is COMException com && com.ErrorCode == unchecked((int)0x800A17B4))
                        throw;
                    Thread.Sleep(1000);
                    continue;
                }
            }
        }

        public static void RemoveFormIfExists(dynamic normalVbe, string formName)
        {
            try
            {
                Helper.log("FormMover.RemoveFormIfExists");
                // Item throws when no component has this name. The empty catch turns that into
                // "nothing to remove", and it also hides every other failure.
                dynamic formToRemove = normalVbe.VBComponents.Item(formName);
                normalVbe.VBComponents.Remove(formToRemove);
            }
            catch
            {
            }
        }
    }
}
