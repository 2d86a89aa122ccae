/*
 * Lets the user pick .ics and .vcs calendar files, either chosen one by one or found under a
 * folder and its subfolders, and converts them on a worker thread into the format picked in
 * comboSaveFormat. ListSourceFiles fills srcCalendarFiles and strSourceDirectory. btnConvert_Click
 * maps the chosen format index to a conversion method. CreatePSTFile writes one Unicode PST whose
 * folders mirror each file's subfolders below strSourceDirectory. The worker checks
 * blCancelProcess, which closing the window sets, and turns the buttons back on through
 * EnableControls. The output folder and the last format index are kept under a key in the current
 * user's registry.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Aspose.Email.Storage.Pst;
using ICSWIZARD;

namespace QuadeRio
{
	public partial class frmMainControl : Form
	{
		/// <summary>
		/// Count of items converted so far; in demo mode CreatePSTFile stops starting files once it
		/// reaches 5.
		/// </summary>
		private int iProcessedCount = 0;

		private Aspose.Email.Storage.Mbox.MboxrdStorageWriter mboxWriter;

		private string SortMethodName = string.Empty;

		private string strLastFolderName = string.Empty;

		private SautinSoft.UseOffice officeConverter;

		/// <summary>
		/// Full backslash paths of the calendar files to convert, sorted, in the same order as the
		/// rows of dataGridView1.
		/// </summary>
		public ArrayList srcCalendarFiles = new ArrayList();

		public List<string> ListSelectedPath;

		public bool blProfessionalEd = false;

		public string strApplicationTitle;

		public string strMessageBoxCaption;

		private string OutLookFormat = string.Empty;

		/// <summary>
		/// Folder that every source path starts with, kept without a trailing separator;
		/// CreatePSTFile cuts it and one backslash off each path to find that file's subfolders.
		/// </summary>
		public string strSourceDirectory;

		public bool blDemo;

		public string GlobalFolderName = string.Empty;

		private ArrayList arListEml = new ArrayList();

		/// <summary>
		/// Set on the UI thread when the window closes and read by the worker before each file.
		/// </summary>
		private bool blCancelProcess;

		private Thread TextConversionThread;

		private string strCurrentFileName;

		private ArrayList strFolderArray = new ArrayList();

		/// <summary>
		/// Naming scheme index read by GetFileNameFromMessage.
		/// </summary>
		private int iFileNaming;

		private IContainer components = null;

		public DataGridView dataGridView1;

		private ProgressBar progressBar1;

		private OpenFileDialog openFileDialog1;

		private TextBox txtSelectedFilePath;

		private SaveFileDialog saveFileDialog1;

		private RadioButton rdbFiles;

		private TextBox txtDestinationDir;

		private Label label4;

		private Label label5;

		private Button btnSource;

		private FolderBrowserDialog folderBrowserDialog1;

		private Label label6;

		private ProgressBar progressBar2;

		private Label label7;

		private Label label1;

		private DataGridView dataGridView2;

		private GroupBox groupBox1;

		private PictureBox pictureBox1;

		private PictureBox pictureBox2;

		private Button btnActivate;

		private ComboBox comboFileNaming;

		private ComboBox comboSaveFormat;

		private Label label3;

		private Label label2;

		private Button btnConvert;

		private Label lblConvertedCount;

		private PictureBox pictureBox3;

		private Button btnDestination;

		public frmMainControl()
		{
			InitializeComponent();
			base.FormClosing += frmMainControl_FormClosing;
		}

		/// <summary>
		/// Moves the title toward the middle of the caption by prefixing copies of LOADSTRING(1)
		/// until their measured width reaches half the form width less half the title width. For a
		/// 400-pixel form, a 100-pixel title and a 5-pixel unit, the target is 150 pixels; the loop
		/// adds 29 units after the first, giving 30 units, or 150 pixels.
		/// </summary>
		private void CenterTitle()
		{
			Graphics graphics = CreateGraphics();
			float halfWidth = base.Width / 2;
			float halfTitleWidth = graphics.MeasureString(base.Text.Trim(), Font).Width / 2f;
			float space = halfWidth - halfTitleWidth;
			double width = graphics.MeasureString(GlobalClass.LOADSTRING(1), Font).Width;
			string padding = GlobalClass.LOADSTRING(1);
			for (double paddingWidth = 0.0; paddingWidth + width < space; paddingWidth += width)
			{
				padding += GlobalClass.LOADSTRING(1);
			}
			base.Text = padding + base.Text.Trim();
			graphics.Dispose();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Settings load after InitializeControls so a saved format index is checked against the
		/// already trimmed list, and the title is centred last.
		/// </summary>
		private void frmMainControl_Load(object sender, EventArgs e)
		{
			InitializeControls();
			LoadSettings();
			CenterTitle();
		}

		private void InitializeControls()
		{
			if (blDemo)
			{
				btnActivate.Visible = false;
			}
			else
			{
				btnActivate.Visible = true;
				pictureBox1.Enabled = false;
			}
			// File naming starts at mode 0, and its combo box is disabled, so that mode stays in force
			// unless something else enables it.
			iFileNaming = 0;
			comboFileNaming.SelectedIndex = 0;
			comboSaveFormat.SelectedIndex = 0;
			comboFileNaming.Enabled = false;
			// The default output path is the desktop plus a name built from LOADSTRING(50) and the
			// current time; the same base name goes into saveFileDialog1.FileName, which
			// CreatePSTFile uses as the store's display name.
			txtSelectedFilePath.Text = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
			saveFileDialog1.InitialDirectory = txtSelectedFilePath.Text;
			OutLookFormat = GlobalClass.LOADSTRING(4);
			string timestamp = DateTime.Now.ToString(GlobalClass.LOADSTRING(17));
			string fileName = GlobalClass.LOADSTRING(50) + timestamp;
			saveFileDialog1.FileName = fileName;
			txtSelectedFilePath.Text = txtSelectedFilePath.Text + GlobalClass.LOADSTRING(63) + fileName + GlobalClass.LOADSTRING(66);
			if (!blProfessionalEd)
			{
				// Removing index 5 six times drops the six entries after the first five, since
				// each removal shifts the later ones down; the remaining indices then map onto the
				// first five entries of the conversions array in btnConvert_Click.
				comboSaveFormat.Items.RemoveAt(5);
				comboSaveFormat.Items.RemoveAt(5);
				comboSaveFormat.Items.RemoveAt(5);
				comboSaveFormat.Items.RemoveAt(5);
				comboSaveFormat.Items.RemoveAt(5);
				comboSaveFormat.Items.RemoveAt(5);
			}
		}

		/// <summary>
		/// Builds an output name for a message from its subject, sender and date according to
		/// iFileNaming. Each part is read in its own try block, so a part that throws, such as a
		/// null Subject, is left empty and the other parts still apply.
		/// </summary>
		private string GetFileNameFromMessage(Aspose.Email.MailMessage maDecodeMsg, int iCounter, string strSrcFileName)
		{
			string strFileNameOut = string.Empty;
			string strFileName = string.Empty;
			string strFrmAddr = string.Empty;
			string strDateDay = string.Empty;
			string strDateMonth = string.Empty;
			string strDateYear = string.Empty;
			string strDateHour = string.Empty;
			string strDateMinute = string.Empty;
			string strDateSecond = string.Empty;
			try
			{
				if (maDecodeMsg.Subject.ToString().Length > 0)
				{
					strFileName = maDecodeMsg.Subject.ToString();
					// Characters that Windows forbids in file names, plus tab and newline, become
					// underscores.
					strFileName = strFileName.Trim();
					strFileName = strFileName.Replace(':', '_');
					strFileName = strFileName.Replace('*', '_');
					strFileName = strFileName.Replace('?', '_');
					strFileName = strFileName.Replace('>', '_');
					strFileName = strFileName.Replace('<', '_');
					strFileName = strFileName.Replace('|', '_');
					strFileName = strFileName.Replace('"', '_');
					strFileName = strFileName.Replace('\\', '_');
					strFileName = strFileName.Replace('/', '_');
					strFileName = strFileName.Replace('\t', '_');
					strFileName = strFileName.Replace('\n', '_');
				}
			}
			catch
			{
			}
			try
			{
				if (maDecodeMsg.From.ToString().Length > 0)
				{
					strFrmAddr = maDecodeMsg.From.ToString();
					strFrmAddr = strFrmAddr.Trim();
					strFrmAddr = strFrmAddr.Replace(':', '_');
					strFrmAddr = strFrmAddr.Replace('*', '_');
					strFrmAddr = strFrmAddr.Replace('?', '_');
					strFrmAddr = strFrmAddr.Replace('>', '_');
					strFrmAddr = strFrmAddr.Replace('<', '_');
					strFrmAddr = strFrmAddr.Replace('|', '_');
					strFrmAddr = strFrmAddr.Replace('"', '_');
					strFrmAddr = strFrmAddr.Replace('\\', '_');
					strFrmAddr = strFrmAddr.Replace('/', '_');
					strFrmAddr = strFrmAddr.Replace('\t', '_');
					strFrmAddr = strFrmAddr.Replace('\n', '_');
				}
			}
			catch
			{
			}
			try
			{
				// Date parts are not zero-padded, so 5 March 2021 at 09:07 gives day 5, month 3,
				// hour 9 and minute 7.
				strDateDay = maDecodeMsg.Date.Day.ToString();
				strDateMonth = maDecodeMsg.Date.Month.ToString();
				strDateYear = maDecodeMsg.Date.Year.ToString();
				strDateHour = maDecodeMsg.Date.Hour.ToString();
				strDateMinute = maDecodeMsg.Date.Minute.ToString();
				strDateSecond = maDecodeMsg.Date.Second.ToString();
			}
			catch
			{
			}
			// iFileNaming picks the naming scheme, from 0 to 10. Any other value returns an
			// empty name.
			if (iFileNaming == 0)
			{
				string value = string.Empty;
				// Mode 0 uses the source file name without its extension, so "C:\a\box.ics" gives
				// "box". A path with no backslash gives an empty name.
				int num = strSrcFileName.LastIndexOf('\\');
				if (num != -1)
				{
					value = strSrcFileName.Substring(num + 1);
					num = value.ToString().LastIndexOf('.');
					if (num != -1)
					{
						value = value.ToString().Substring(0, num);
					}
				}
				strFileNameOut = value;
			}
			else if (iFileNaming == 1)
			{
				strFileNameOut = strFileName + GlobalClass.LOADSTRING(75) + strDateDay + GlobalClass.LOADSTRING(78) + strDateMonth + GlobalClass.LOADSTRING(78) + strDateYear;
			}
			else if (iFileNaming == 2)
			{
				strFileNameOut = strFrmAddr + GlobalClass.LOADSTRING(75) + strFileName + GlobalClass.LOADSTRING(75) + strDateYear + GlobalClass.LOADSTRING(78) + strDateMonth + GlobalClass.LOADSTRING(78) + strDateDay;
			}
			else if (iFileNaming == 3)
			{
				strFileNameOut = strFrmAddr + GlobalClass.LOADSTRING(75) + strFileName + GlobalClass.LOADSTRING(75) + strDateDay + GlobalClass.LOADSTRING(78) + strDateMonth + GlobalClass.LOADSTRING(78) + strDateYear;
			}
			else if (iFileNaming == 4)
			{
				strFileNameOut = strDateDay + GlobalClass.LOADSTRING(78) + strDateMonth + GlobalClass.LOADSTRING(78) + strDateYear + GlobalClass.LOADSTRING(75) + strFrmAddr + GlobalClass.LOADSTRING(75) + strFileName;
			}
			else if (iFileNaming == 5)
			{
				strFileNameOut = strDateYear + GlobalClass.LOADSTRING(78) + strDateMonth + GlobalClass.LOADSTRING(78) + strDateDay + GlobalClass.LOADSTRING(1) + strDateHour + GlobalClass.LOADSTRING(75) + strDateMinute + GlobalClass.LOADSTRING(75) + strDateSecond + GlobalClass.LOADSTRING(75) + strFrmAddr + GlobalClass.LOADSTRING(75) + strFileName;
			}
			else if (iFileNaming == 6)
			{
				// Hour and minute are joined with nothing between them, so 09:07 adds 97 and 19:07
				// adds 197.
				strFileNameOut = strDateYear + GlobalClass.LOADSTRING(78) + strDateMonth + GlobalClass.LOADSTRING(78) + strDateDay + GlobalClass.LOADSTRING(78) + strDateHour + strDateMinute;
			}
			else if (iFileNaming == 7)
			{
				strFileNameOut = strFrmAddr + GlobalClass.LOADSTRING(75) + strDateYear + GlobalClass.LOADSTRING(78) + strDateMonth + GlobalClass.LOADSTRING(78) + strDateDay + GlobalClass.LOADSTRING(78) + strDateHour + strDateMinute;
			}
			else if (iFileNaming == 8)
			{
				strFileNameOut = strDateMonth + GlobalClass.LOADSTRING(78) + strDateDay + GlobalClass.LOADSTRING(78) + strDateYear + GlobalClass.LOADSTRING(75) + strFileName + GlobalClass.LOADSTRING(75) + strFrmAddr;
			}
			else if (iFileNaming == 9)
			{
				strFileNameOut = strDateYear + GlobalClass.LOADSTRING(78) + strDateMonth + GlobalClass.LOADSTRING(78) + strDateDay + GlobalClass.LOADSTRING(75) + strFrmAddr + GlobalClass.LOADSTRING(75) + strFileName;
			}
			else if (iFileNaming == 10)
			{
				// Mode 10 names the file by the caller's counter alone.
				strFileNameOut = iCounter.ToString();
			}
			return strFileNameOut;
		}

		/// <summary>
		/// Writes every listed calendar file into one new Unicode PST at txtSelectedFilePath; it
		/// runs on the worker thread that btnConvert_Click starts.
		/// </summary>
		private void CreatePSTFile()
		{
			PersonalStorage personalStorage = null;
			try
			{
				personalStorage = PersonalStorage.Create(txtSelectedFilePath.Text.Trim(), FileFormatVersion.Unicode);
				personalStorage.Store.ChangeDisplayName(saveFileDialog1.FileName);
				int length = strSourceDirectory.Length;
				for (int i = 0; i < srcCalendarFiles.Count; i++)
				{
					if (blCancelProcess)
					{
						break;
					}
					if (blDemo && iProcessedCount >= 5)
					{
						break;
					}
					FolderInfo folderInfo = null;
					string value = string.Empty;
					// The last segment of strSourceDirectory names a folder created under Inbox;
					// if creating it throws, Inbox itself is used. A source directory with no
					// backslash, such as "C:" left from a drive root, uses the name from
					// LOADSTRING(81) instead.
					int num = strSourceDirectory.ToString().LastIndexOf('\\');
					if (num != -1)
					{
						value = strSourceDirectory.ToString().Substring(num + 1);
						try
						{
							folderInfo = personalStorage.CreatePredefinedFolder(value, StandardIpmFolder.Inbox);
						}
						catch
						{
							folderInfo = personalStorage.GetPredefinedFolder(StandardIpmFolder.Inbox);
						}
					}
					else
					{
						folderInfo = personalStorage.CreatePredefinedFolder(GlobalClass.LOADSTRING(81), StandardIpmFolder.Inbox);
					}
					// Each source path must start with strSourceDirectory plus one separator,
					// which is cut off here; for example "C:\Mail" and
					// "C:\Mail\Work\2020\box.ics" leave "Work\2020\box.ics".
					string str = srcCalendarFiles[i].ToString().Substring(length + 1);
					// Subfolders are built only when strSourceDirectory has a backslash, so for a
					// drive root trimmed to "C:" every file goes straight into the top folder. A
					// path no longer than strSourceDirectory plus one makes the Substring above
					// throw, which ends the whole run in the catch below.
					num = strSourceDirectory.ToString().LastIndexOf('\\');
					if (num != -1)
					{
						if (srcCalendarFiles[i].ToString().LastIndexOf('\\') != -1)
						{
							string value2 = srcCalendarFiles[i].ToString().Substring(srcCalendarFiles[i].ToString().LastIndexOf('\\') + 1);
							strCurrentFileName = value2;
						}
						// Each directory segment becomes a nested subfolder, so
						// "Work\2020\box.ics" yields Work, then 2020, and the loop stops at the
						// file name.
						while ((num = str.IndexOf('\\')) != -1)
						{
							string text = str.Substring(0, num);
							FolderInfo subFolder = folderInfo.GetSubFolder(text);
							// An existing subfolder is reused, so files that share a directory
							// land in the same PST folder.
							folderInfo = ((subFolder == null) ? folderInfo.AddSubFolder(text, GlobalClass.LOADSTRING(98)) : subFolder);
							str = str.Remove(0, num + 1);
						}
					}
					ConvertCalendarFile(i, 0, folderInfo, "", srcCalendarFiles[i].ToString(), "");
				}
				// The store is closed before the messages and Process.Start calls so the finished
				// file is released. It is set to null so the catch below does not dispose it
				// again.
				personalStorage.Dispose();
				personalStorage = null;
				string msg = (blCancelProcess ? GlobalClass.LOADSTRING(129) : GlobalClass.LOADSTRING(168));
				msg += GlobalClass.LOADSTRING(237);
				msg += txtSelectedFilePath.Text.Trim();
				string outDir = string.Empty;
				int num2 = txtSelectedFilePath.Text.LastIndexOf('\\');
				if (num2 != -1)
				{
					// outDir keeps everything up to and including the last backslash, so
					// "C:\Out\cal.pst" gives "C:\Out\".
					outDir = txtSelectedFilePath.Text.Substring(0);
					outDir = outDir.Remove(num2 + 1);
				}
				EnableControls();
				TopMostMessageBox.Show(msg, strMessageBoxCaption);
				if (blDemo)
				{
					msg = GlobalClass.LOADSTRING(304);
					TopMostMessageBox.Show(msg, strMessageBoxCaption);
				}
				if (Directory.Exists(outDir))
				{
					Process.Start(GlobalClass.LOADSTRING(528), outDir);
				}
				try
				{
					// A failure to open the parent folder is ignored, since the PST is already
					// written.
					Process.Start(GetFileParentPath(txtSelectedFilePath.Text.Trim()));
				}
				catch
				{
				}
			}
			catch (Exception ex)
			{
				// Any failure during conversion closes a storage still open, shows its message and
				// enables the controls again.
				if (personalStorage != null)
				{
					personalStorage.Dispose();
				}
				MessageBox.Show(ex.Message);
				EnableControls();
			}
		}

		/// <summary>
		/// Format index read when Convert is pressed; it picks the conversion and is the value
		/// SaveSettingsToReg stores.
		/// </summary>
		private int iSaveOption;

		private void btnSource_Click(object sender, EventArgs e)
		{
			// The radio button picks the mode: file mode takes any number of files from the open
			// dialog, and folder mode takes a folder that must still exist.
			if (rdbFiles.Checked && openFileDialog1.ShowDialog() == DialogResult.OK)
			{
				ListSourceFiles(openFileDialog1.FileNames);
			}
			else if (!rdbFiles.Checked && folderBrowserDialog1.ShowDialog() == DialogResult.OK && Directory.Exists(folderBrowserDialog1.SelectedPath))
			{
				ListSourceFiles(new string[] { folderBrowserDialog1.SelectedPath });
			}
		}

		// Picked files, or every calendar file below a picked folder, subfolders included.
		private void ListSourceFiles(string[] picked)
		{
			// Folder mode lists every file below the folder. The extension check below keeps only
			// .ics and .vcs and compares in lower case, so BOX.ICS also counts.
			string[] files = rdbFiles.Checked ? picked : Directory.GetFiles(picked[0], "*", SearchOption.AllDirectories);
			Array.Sort(files);
			// In file mode the source directory is the folder of the first picked file, which
			// CreatePSTFile needs as a prefix of every path.
			strSourceDirectory = ToBackslashPath(rdbFiles.Checked ? Path.GetDirectoryName(picked[0]) : picked[0]);
			// List and grid are cleared, so a new pick replaces the old one rather than adding to
			// it.
			srcCalendarFiles.Clear();
			dataGridView1.Rows.Clear();
			foreach (string file in files)
			{
				string extension = Path.GetExtension(file).ToLower();
				if (extension == ".ics" || extension == ".vcs")
				{
					string path = ToBackslashPath(file);
					srcCalendarFiles.Add(path);
					dataGridView1.Rows.Add(path);
				}
			}
		}

		// The code splits paths at backslashes, so paths are kept in that form.
		private static string ToBackslashPath(string path)
		{
			// Trimming the trailing separator keeps CreatePSTFile's Substring(length + 1) aligned:
			// "C:\Mail\" becomes "C:\Mail", and a drive root "C:\" becomes "C:", so "C:\a.ics"
			// leaves "a.ics". On Windows the Replace changes nothing, because the separator is
			// already a backslash.
			return path.TrimEnd(Path.DirectorySeparatorChar).Replace(Path.DirectorySeparatorChar, '\\');
		}

		private void btnDestination_Click(object sender, EventArgs e)
		{
			// Index 0 is the PST output, which needs a file name; the other formats take a folder
			// in txtDestinationDir.
			if (comboSaveFormat.SelectedIndex == 0)
			{
				if (saveFileDialog1.ShowDialog() == DialogResult.OK)
				{
					txtSelectedFilePath.Text = ToBackslashPath(saveFileDialog1.FileName);
				}
			}
			else if (folderBrowserDialog1.ShowDialog() == DialogResult.OK)
			{
				txtDestinationDir.Text = ToBackslashPath(folderBrowserDialog1.SelectedPath);
			}
		}

		private void btnConvert_Click(object sender, EventArgs e)
		{
			iSaveOption = comboSaveFormat.SelectedIndex;
			// Array positions match combo indices 0 to 10. Indices 2 and 3 both map to
			// ConvertToEML, and 5 and 8 both map to ConvertToHTML. An index outside that range
			// throws here, before any control is disabled.
			ThreadStart[] conversions = { CreatePSTFile, ConvertToMSG, ConvertToEML, ConvertToEML, ConvertToMBOX, ConvertToHTML, ConvertToPDFWithEmbeddedAttachments, ConvertToPDFWithAttachmentFiles, ConvertToHTML, ConvertToTIFF, ConvertToDOC };
			ThreadStart conversion = conversions[iSaveOption];
			btnSource.Enabled = btnDestination.Enabled = btnConvert.Enabled = comboSaveFormat.Enabled = false;
			// A new Thread is a foreground thread, so the process stays alive until the conversion
			// returns; closing the window only sets blCancelProcess, which CreatePSTFile checks
			// before each file.
			TextConversionThread = new Thread(() =>
			{
				conversion();
				EnableControls();
			});
			TextConversionThread.Start();
		}

		// Shows the count of converted items.
		private void ShowProgress(int iCount)
		{
			// Invoke runs the update on the UI thread and makes the worker wait until it is done.
			Invoke(new MethodInvoker(() => lblConvertedCount.Text = iCount.ToString()));
		}

		// Ends what btnConvert started, so the window is idle again.
		private void EnableControls()
		{
			// A conversion that finishes after the window is gone just returns, because a disposed
			// form cannot take BeginInvoke. BeginInvoke lets the worker go on without waiting for
			// the UI.
			if (IsDisposed)
			{
				return;
			}
			BeginInvoke(new MethodInvoker(() =>
			{
				btnSource.Enabled = btnDestination.Enabled = btnConvert.Enabled = comboSaveFormat.Enabled = true;
			}));
		}

		// A running conversion stops before its next file.
		private void frmMainControl_FormClosing(object sender, FormClosingEventArgs e)
		{
			blCancelProcess = true;
		}

		// The folder part of a path, without its last backslash.
		private string GetFileParentPath(string strPath)
		{
			int num = strPath.LastIndexOf('\\');
			return (num == -1) ? string.Empty : strPath.Substring(0, num);
		}

		private const string strSettingsKey = "Software\\QuadeRio";

		private void LoadSettings()
		{
			// A missing key leaves the defaults from InitializeControls in place.
			RegistryKey key = Registry.CurrentUser.OpenSubKey(strSettingsKey);
			if (key == null)
			{
				return;
			}
			using (key)
			{
				txtDestinationDir.Text = key.GetValue("OutputFolder", txtDestinationDir.Text).ToString();
				// SetValue writes the format as an int, so it reads back as one. An index at or
				// past the item count, such as a full-edition index after the list was trimmed, is
				// ignored.
				int format = (int)key.GetValue("Format", 0);
				if (format < comboSaveFormat.Items.Count)
				{
					comboSaveFormat.SelectedIndex = format;
				}
			}
		}

		private void SaveSettingsToReg()
		{
			// CreateSubKey opens the key or creates it, and the using block closes it after both
			// values are written.
			using (RegistryKey key = Registry.CurrentUser.CreateSubKey(strSettingsKey))
			{
				key.SetValue("OutputFolder", txtDestinationDir.Text);
				key.SetValue("Format", iSaveOption);
			}
		}
	}
}
