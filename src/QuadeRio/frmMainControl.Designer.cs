using System.Drawing;
using System.Windows.Forms;

namespace QuadeRio
{
	public partial class frmMainControl
	{
		private void InitializeComponent()
		{
			dataGridView1 = new DataGridView();
			progressBar1 = new ProgressBar();
			openFileDialog1 = new OpenFileDialog();
			txtSelectedFilePath = new TextBox();
			saveFileDialog1 = new SaveFileDialog();
			rdbFiles = new RadioButton();
			txtDestinationDir = new TextBox();
			label4 = new Label();
			label5 = new Label();
			btnSource = new Button();
			folderBrowserDialog1 = new FolderBrowserDialog();
			label6 = new Label();
			progressBar2 = new ProgressBar();
			label7 = new Label();
			label1 = new Label();
			dataGridView2 = new DataGridView();
			groupBox1 = new GroupBox();
			pictureBox1 = new PictureBox();
			pictureBox2 = new PictureBox();
			btnActivate = new Button();
			comboFileNaming = new ComboBox();
			comboSaveFormat = new ComboBox();
			label3 = new Label();
			label2 = new Label();
			btnConvert = new Button();
			lblConvertedCount = new Label();
			pictureBox3 = new PictureBox();
			btnDestination = new Button();

			label1.Text = "Calendar files (.ics, .vcs)";
			label1.SetBounds(12, 12, 200, 20);
			rdbFiles.Text = "Files";
			rdbFiles.SetBounds(220, 10, 80, 24);
			// Its partner: a folder, subfolders included, is picked when rdbFiles is not checked.
			RadioButton rdbFolder = new RadioButton();
			rdbFolder.Text = "Folder";
			rdbFolder.Checked = true;
			rdbFolder.SetBounds(310, 10, 80, 24);
			btnSource.Text = "Source...";
			btnSource.SetBounds(520, 8, 108, 26);
			btnSource.Click += btnSource_Click;
			dataGridView1.SetBounds(12, 40, 616, 150);
			dataGridView1.AllowUserToAddRows = false;
			dataGridView1.ReadOnly = true;
			dataGridView1.RowHeadersVisible = false;
			dataGridView1.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
			dataGridView1.Columns.Add("File", "File");
			dataGridView2.SetBounds(12, 190, 616, 0);
			dataGridView2.Visible = false;

			groupBox1.Text = "Output";
			groupBox1.SetBounds(12, 200, 616, 170);
			label2.Text = "Format";
			label2.SetBounds(10, 24, 90, 20);
			comboSaveFormat.DropDownStyle = ComboBoxStyle.DropDownList;
			comboSaveFormat.Items.AddRange(new object[] { "PST", "MSG", "EML", "TXT", "MBOX", "HTML", "PDF (attachments embedded)", "PDF (attachment files)", "MHTML", "TIFF", "DOC" });
			comboSaveFormat.SetBounds(100, 20, 250, 24);
			label3.Text = "File names";
			label3.SetBounds(10, 54, 90, 20);
			comboFileNaming.DropDownStyle = ComboBoxStyle.DropDownList;
			comboFileNaming.Items.AddRange(new object[] { "Source file", "Subject, date", "From, subject, date", "From, subject, day first", "Date, from, subject", "Date and time, from, subject", "Date and time", "From, date and time", "Month first, subject, from", "Date, from, subject (year first)", "Item number" });
			comboFileNaming.SetBounds(100, 50, 250, 24);
			label5.Text = "Output folder";
			label5.SetBounds(10, 84, 90, 20);
			txtDestinationDir.SetBounds(100, 80, 390, 24);
			btnDestination.Text = "Destination...";
			btnDestination.SetBounds(498, 78, 108, 26);
			btnDestination.Click += btnDestination_Click;
			label4.Text = "PST file";
			label4.SetBounds(10, 114, 90, 20);
			txtSelectedFilePath.SetBounds(100, 110, 390, 24);
			pictureBox1.SetBounds(370, 20, 32, 32);
			pictureBox2.SetBounds(410, 20, 32, 32);
			pictureBox3.SetBounds(450, 20, 32, 32);
			groupBox1.Controls.AddRange(new Control[] { label2, comboSaveFormat, label3, comboFileNaming, label5, txtDestinationDir, btnDestination, label4, txtSelectedFilePath, pictureBox1, pictureBox2, pictureBox3 });

			label6.Text = "Progress";
			label6.SetBounds(12, 384, 90, 20);
			progressBar1.SetBounds(100, 380, 528, 20);
			progressBar2.SetBounds(100, 406, 528, 10);
			label7.Text = "Items converted";
			label7.SetBounds(12, 428, 110, 20);
			lblConvertedCount.Text = "0";
			lblConvertedCount.SetBounds(130, 428, 80, 20);
			btnActivate.Text = "Activate";
			btnActivate.SetBounds(400, 424, 108, 28);
			btnConvert.Text = "Convert";
			btnConvert.SetBounds(520, 424, 108, 28);
			btnConvert.Click += btnConvert_Click;

			openFileDialog1.Multiselect = true;
			openFileDialog1.Filter = "Calendar files (*.ics;*.vcs)|*.ics;*.vcs";
			saveFileDialog1.Filter = "Outlook data file (*.pst)|*.pst";
			saveFileDialog1.DefaultExt = "pst";

			ClientSize = new Size(640, 466);
			FormBorderStyle = FormBorderStyle.FixedSingle;
			MaximizeBox = false;
			StartPosition = FormStartPosition.CenterScreen;
			Controls.AddRange(new Control[] { label1, rdbFiles, rdbFolder, btnSource, dataGridView1, dataGridView2, groupBox1, label6, progressBar1, progressBar2, label7, lblConvertedCount, btnActivate, btnConvert });
			Load += frmMainControl_Load;
		}
	}
}
