using System;
using System.IO;
using Microsoft.Office.Interop.Word;

namespace FahrasApp
{
    /// <summary>
    /// Helper for removing the add-in's macro module from the user's default Word template.
    /// </summary>
    public static class DeleteModuleFromNormal
    {
        /// <summary>
        /// Starts its own Word instance, removes the module named by Helper.MacroModuleName from
        /// Normal.dotm and saves the template. Any error is shown in a message box, and Word is
        /// still quit.
        /// </summary>
        public static void DoDeletion()
        {
            Application wordApp = null;

            try
            {
                // Create a new instance of Word
                wordApp = new Application();
                wordApp.Visible = true;

                // Path to Normal.dotm
                string normalTemplatePath = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                    @"Microsoft\Templates\Normal.dotm");

                // Open the Normal.dotm file
                Document normalTemplate = wordApp.Documents.Open(normalTemplatePath);
                // Reading VBProject needs Word's trust access to the VBA project object model.
                // Without it this throws and the error ends up in the message box.
                Microsoft.Vbe.Interop.VBProject vbProject = normalTemplate.VBProject;

                // Iterate through VBA project to find and remove the module
                string moduleName = Helper.MacroModuleName;
                foreach (Microsoft.Vbe.Interop.VBComponent component in vbProject.VBComponents)
                {
                    if (component.Name == moduleName)
                    {
                        vbProject.VBComponents.Remove(component);
                        // Stop here because the collection being enumerated has just changed.
                        // Module names are unique within a project.
                        break;
                    }
                }

                // Activate the application to ensure focus during save
                wordApp.Activate();

                // Attempt to save with retries on failure
                TrySaveNormalTemplate(normalTemplate);
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.ToString());
            }
            finally
            {
                // Quit Word application
                if (wordApp != null)
                {
                    // Runs on every path once Word has started, so the instance opened here does
                    // not stay open after an error.
                    wordApp.Quit();
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(wordApp);
                }
            }
        }

        /// <summary>
        /// Returns only after a save succeeds, waiting one second between attempts.
        /// </summary>
        private static void TrySaveNormalTemplate(Document normalTemplate)
        {
            while (true)
            {
                try
                {
                    normalTemplate.Save(); // Save changes to Normal.dotm
                    break; // Exit loop if save is successful
                }
                catch (Exception ex)
                {
                    // Retry if an error occurs (e.g., file locked)
                    System.Threading.Thread.Sleep(1000); // Wait for 1 second before retrying
                }
            }
        }


    }


}
