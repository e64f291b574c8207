/*
 * Runs the main window: on load it reads settings, starts the helper processes and lists one Study
 * per subfolder of the images folder; on close it stops those processes. Renaming a study opens
 * each .dcm, .sr and .ot file, has ImageHandling rewrite it with this form, removes its icon
 * sequence and saves it under the same name in the configured temp folder. The originals are
 * deleted and an emptied folder is removed only after ImageHandling.checkTempFolder reports
 * success, and then the list is rebuilt.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using confighandler;
using Dicom;
using Logs;

namespace TorbeLia
{
    public partial class frmMain : Form
    {
        public frmMain()
        {
            InitializeComponent();
        }

        private void frmMain_Load(object sender, EventArgs e)
        {
            // Settings must be loaded before the hideStudyButton and ImagesFolder values below are
            // read.
            Options.loadSettings();
            Options.startProcesses();
            if (Options.hideStudyButton)
            {
                btnHideStudy.Visible = false;
            }
            loadStudies();
        }

        /// <summary>
        /// One study per subfolder of the images folder, where SyveVia stores them.
        /// </summary>
        private void loadStudies()
        {
            ImageHandling.studyList.Clear();
            // A missing images folder leaves the list empty instead of throwing.
            if (Directory.Exists(Options.ImagesFolder))
            {
                foreach (string folder in Directory.GetDirectories(Options.ImagesFolder))
                {
                    ImageHandling.studyList.Add(new Study { StudyInstanceUID = Path.GetFileName(folder), Folder = folder });
                }
            }
            // Clearing DataSource first forces a rebind, because assigning the same list instance
            // again would not refresh the items shown.
            lstStudies.DataSource = null;
            lstStudies.DataSource = ImageHandling.studyList;
        }

        private void frmMain_FormClosing(object sender, FormClosingEventArgs e)
        {
            Options.stopProcesses();
        }

        /// <summary>
        /// Writes the renamed images into the temp folder for SyveVia to register, then deletes the
        /// originals once SyveVia has taken them all up.
        /// </summary>
        private void btnRename_Click(object sender, EventArgs e)
        {
            Study study = lstStudies.SelectedItem as Study;
            if (study == null)
            {
                MessageBox.Show("Please select a study.");
                return;
            }
            // Holds only files already saved to the temp folder, so these are the only ones later
            // deleted; any exception returns before anything is deleted.
            List<string> originals = new List<string>();
            try
            {
                string tempFolder = confighandling.readConfig("TorbeLia", "applicationSettings", "TorbeLia.MainSettings", "tempFolder");
                foreach (string file in Directory.GetFiles(study.Folder))
                {
                    string extension = Path.GetExtension(file);
                    if (extension.Equals(".dcm", StringComparison.OrdinalIgnoreCase) ||
                        extension.Equals(".sr", StringComparison.OrdinalIgnoreCase) ||
                        extension.Equals(".ot", StringComparison.OrdinalIgnoreCase))
                    {
                        DicomFile dcm = DicomFile.Open(file);
                        ImageHandling.RenameImage(dcm, this);
                        ImageHandling.RemoveIconSequence(dcm);
                        dcm.Save(Path.Combine(tempFolder, Path.GetFileName(file)));
                        originals.Add(file);
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.WriteLine(ex, "btnRename_Click");
                MessageBox.Show("The study could not be renamed: " + ex.Message);
                return;
            }

            if (!ImageHandling.checkTempFolder())
            {
                MessageBox.Show("The renamed images were not taken up from the temp folder; the originals are kept.");
                return;
            }
            foreach (string file in originals)
            {
                // Up to 10 tries, 500 ms apart, about 5 seconds per file; a file that still
                // resists stays and keeps its folder from being removed.
                for (int i = 0; i < 10; i++)
                {
                    if (ImageHandling.DeleteImage(new FileInfo(file), false))
                    {
                        break;
                    }
                    Thread.Sleep(500);
                }
            }
            // Any remaining entry, DICOM or not, keeps the folder.
            if (Directory.GetFileSystemEntries(study.Folder).Length == 0)
            {
                Directory.Delete(study.Folder);
            }
            loadStudies();
        }

        private void btnHideStudy_Click(object sender, EventArgs e)
        {
            // With no selection, null is passed on.
            ImageHandling.hideStudy((lstStudies.SelectedItem as Study)?.StudyInstanceUID);
        }
    }
}
