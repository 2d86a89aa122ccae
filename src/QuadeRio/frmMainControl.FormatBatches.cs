/*
 * Runs the batch conversions of the listed calendar files, with one method per output format. Each
 * method walks srcCalendarFiles in order and stops early when blCancelProcess is set or the trial
 * count is reached. For each file it rebuilds the file's folder path under the destination and
 * hands the file to ConvertCalendarFile with a format code. The methods share form state:
 * strSourceDirectory and txtDestinationDir for paths, strCurrentFileName for the current name, and
 * iProcessedCount for the trial cap. After the loop, the MBOX method releases mboxWriter and the
 * TIFF and DOC methods close their UseOffice converter; then every method saves settings, shows a
 * summary and opens the output.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using System.Security.Principal;
using Microsoft.Win32;
using Aspose.Email.Storage.Mbox;
using Aspose.Email.Storage.Pst;
using SautinSoft;
using ICSWIZARD;

namespace QuadeRio
{
	public partial class frmMainControl : System.Windows.Forms.Form
	{
		/// <summary>
		/// Converts every file in srcCalendarFiles to MSG under the destination, mirroring the source
		/// folder tree. It then saves settings, reports the result, opens the destination and
		/// starts the page returned by GetFileParentPath. Any exception ends the batch with only the error
		/// text shown, and files already written remain.
		/// </summary>
		private void ConvertToMSG()
		{
			try
			{
				// The source folder length is read once. Each file path is cut at strDirLen+1,
				// which drops the folder and the backslash after it. For "C:\Mail" (7 characters)
				// the cut starts at index 8.
				int strDirLen = this.strSourceDirectory .Length;
				
				// An empty list skips the loop, so the summary still shows the completion text
				// with nothing written. A cancel is seen only between files, and it selects the
				// cancel text for the summary below.
				for (int i=0; i<this.srcCalendarFiles.Count; i++)
				{
					if (this.blCancelProcess )
						break;
					// The trial cap is checked before each file, so a file already started is
					// finished. ConvertCalendarFile advances iProcessedCount once per item.
					if (this.blDemo)
					{
						if (this.iProcessedCount >= 5)
							break;
					}
					
					///////////////////////////////////////
					//Getting path and file name
					///////////////////////////////////////
					string sourceFileName = string.Empty;
					// Only a path that contains a backslash updates strCurrentFileName. For any
					// other path the field keeps the previous file's name.
					int n = this.srcCalendarFiles[i].ToString().LastIndexOf('\\');
					if (n != -1)
					{
						sourceFileName = this.srcCalendarFiles[i].ToString().Substring(n+1);
						this.strCurrentFileName = sourceFileName;
						// The extension is cut at the last dot, so "Inbox.v2.ics" becomes
						// "Inbox.v2". A name with no dot stays whole.
						n = sourceFileName.LastIndexOf('.');
						if (n != -1)
							sourceFileName = sourceFileName.Substring(0,n);
					}

					///////////////////////////////////////
					// Creating the folders structure
					///////////////////////////////////////
					string outputFolder = string.Empty;
					
					string parDir = string.Empty;
					// The top output folder is the source folder's last segment placed under the
					// destination. Source "C:\Mail" with destination "D:\Out" gives "D:\Out\Mail".
					// A source ending in a backslash gives an empty segment, which yields
					// "D:\Out\", the destination itself.
					int num = this.strSourceDirectory.ToString().LastIndexOf('\\');
					if(num!=-1)
					{
						parDir = this.strSourceDirectory.ToString().Substring(num+1);
						outputFolder = parDir;
                        				
						// An error creating this folder is swallowed here, and outputFolder keeps
						// the combined path either way, so later steps still build on it.
						try
						{
                            // txtDestinationDir.Text is used untrimmed when building paths, while
                            // the summary text below trims it.
                            outputFolder = this.txtDestinationDir.Text + @"\" + outputFolder;
							if (!Directory.Exists(outputFolder))
							{
								Directory.CreateDirectory(outputFolder);
							}
						}
						catch{}
					}
					else
					{
						// A source folder with no backslash sends every file straight into the
						// destination. The mirroring block that follows is skipped too, so
						// subfolders are not recreated.
						outputFolder = this.txtDestinationDir.Text;
					}
				
					// Assumes every listed file path starts with strSourceDirectory followed by a
					// backslash. For example, source "C:\Mail" and file
					// "C:\Mail\2019\Q1\Inbox.ics" give "2019\Q1\Inbox.ics". A shorter path makes
					// Substring throw, and the outer catch then ends the whole batch.
					string strRelativePath = this.srcCalendarFiles[i].ToString().Substring(strDirLen+1);
					// This is the same test as above, so subfolders are mirrored only when the
					// source folder path contains a backslash.
					num = this.strSourceDirectory.ToString().LastIndexOf('\\');
					if(num!=-1)
					{
						while(num!=-1)
						{
							// Each pass takes one folder segment off the front of the relative
							// path. The last segment is the file name, which has no backslash
							// after it and so ends the loop. "2019\Q1\Inbox.ics" creates
							// dest\Mail\2019 and then dest\Mail\2019\Q1, and the output folder
							// passed on is the deepest one.
							num = strRelativePath.IndexOf('\\');
							if (num == -1)
								break;
							string tempStr = strRelativePath.Substring(0,num);
							// An existing folder is only appended to the path. CreateDirectory is
							// not wrapped in a try here, so a failure ends the whole batch through
							// the outer catch.
							if (!Directory.Exists(outputFolder+ @"\" + tempStr))
							{
								outputFolder = outputFolder + @"\" + tempStr;
								Directory.CreateDirectory(outputFolder);
							}
							else
							{
								outputFolder = outputFolder + @"\" + tempStr;
							}
							// This drops the segment just handled and its backslash, so
							// "2019\Q1\Inbox.ics" becomes "Q1\Inbox.ics" and then "Inbox.ics".
							strRelativePath = strRelativePath.Remove(0,num+1);
						}
					}
					// The second argument is the only thing that differs between the format loops:
					// 1 here, 2 for EML, 4 for MBOX, 5 and 6 for the two kinds of PDF, 7 for TIFF and
					// 8 for DOC.
					ConvertCalendarFile(i,1,null,outputFolder,this.srcCalendarFiles[i].ToString(),"");										
				}

				// The summary uses one resource string after a cancel and another otherwise.
				// Either is followed by resource 237 and the trimmed destination path.
				string msg;
				if (this.blCancelProcess)
					msg = GlobalClass.LOADSTRING(129);
				else
					msg = GlobalClass.LOADSTRING(168);
				msg += GlobalClass.LOADSTRING(237)+this.txtDestinationDir.Text.Trim(); 
                string outDir = this.txtDestinationDir.Text;
				// Settings are saved only on this path. An exception inside the loop jumps to the
				// catch and skips saving.
				SaveSettingsToReg();
				TopMostMessageBox.Show(msg,strMessageBoxCaption);
				// In trial mode a second message follows the summary. It is shown whether or not
				// the cap was actually reached.
				if (blDemo)
				{
					msg = GlobalClass.LOADSTRING(304);
					TopMostMessageBox.Show(msg,this.strMessageBoxCaption);
				}
				// This runs the program named by resource 528 with the destination as its
				// argument, and only if that folder exists.
				if(Directory.Exists(outDir))
					System.Diagnostics.Process.Start(GlobalClass.LOADSTRING(528), outDir);
				// Failure to start the page from GetFileParentPath is ignored, so the user sees no error
				// after the summary.
				try
				{
					System.Diagnostics.Process.Start(this.GetFileParentPath(this.txtDestinationDir.Text.Trim()));
                }
                catch { }
			}
			catch(Exception err)
			{
				// The error box here is a plain MessageBox rather than TopMostMessageBox. No
				// summary is shown and no folder is opened.
				MessageBox.Show(err.Message);
			}
		}
		/// <summary>
		/// Same steps as ConvertToMSG with a while loop; cnt must advance at the bottom of the loop,
		/// or the same file would be converted forever.
		/// </summary>
		private void ConvertToEML()
		{
			try
			{
				int strDirLen = this.strSourceDirectory .Length;
				// cnt is advanced only after ConvertCalendarFile returns. A break for a cancel or
				// the trial cap leaves it on a file that was never converted.
				int cnt = 0;
				while(cnt < this.srcCalendarFiles.Count)
				{
					if (this.blCancelProcess)
						break;
					if (this.blDemo)
					{
						if (this.iProcessedCount >= 5)
							break;
					}
					
					///////////////////////////////////////
					//Getting path and file name
					///////////////////////////////////////
					string sourceFileName = string.Empty;
					int n = this.srcCalendarFiles[cnt].ToString().LastIndexOf('\\');
					if (n != -1)
					{
						sourceFileName = this.srcCalendarFiles[cnt].ToString().Substring(n+1);
						this.strCurrentFileName = sourceFileName;
						n = sourceFileName.LastIndexOf('.');
						if (n != -1)
							sourceFileName = sourceFileName.Substring(0,n);
					}

					///////////////////////////////////////
					// Creating the folders structure
					///////////////////////////////////////
					string outputFolder = string.Empty;
					string parDir = string.Empty;
					
					// This follows the same top-folder rule as ConvertToMSG: the destination plus
					// the source folder's last segment, or the destination alone when the source
					// has no backslash.
					int intIndex = this.strSourceDirectory.ToString().LastIndexOf('\\');
					if(intIndex!=-1)
					{
						parDir = this.strSourceDirectory.ToString().Substring(intIndex+1);
						outputFolder = parDir;
					
						try
						{
                            outputFolder = this.txtDestinationDir.Text + @"\" + outputFolder;
							if (!Directory.Exists(outputFolder))
							{
								Directory.CreateDirectory(outputFolder);
							}
						}
						catch{}
					}
					else
					{
						outputFolder = this.txtDestinationDir.Text;
					}
				

					// This is the same cut as in ConvertToMSG, so each listed file must lie under
					// strSourceDirectory. Otherwise Substring can throw and the catch ends the
					// batch.
					string strRelativePath = this.srcCalendarFiles[cnt].ToString().Substring(strDirLen+1);
					intIndex = this.strSourceDirectory.ToString().LastIndexOf('\\');
					if(intIndex!=-1)
					{
						while(intIndex!=-1)
						{
							// One folder is created or reused for each segment before the file
							// name, which leaves outputFolder at the deepest one. A file directly
							// in the source folder has no backslash here, so it lands in the top
							// output folder.
							intIndex = strRelativePath.IndexOf('\\');
							if (intIndex == -1)
								break;
							string tempStr = strRelativePath.Substring(0,intIndex);
							if (!Directory.Exists(outputFolder+ @"\" + tempStr))
							{
								outputFolder = outputFolder + @"\" + tempStr;
								Directory.CreateDirectory(outputFolder);
							}
							else
							{
								outputFolder = outputFolder + @"\" + tempStr;
							}
							strRelativePath = strRelativePath.Remove(0,intIndex+1);
						}
					}

					// The null and empty-string arguments are the same in every format method.
					// Only the format code changes from one method to the next.
					ConvertCalendarFile(cnt,2,null,outputFolder,this.srcCalendarFiles[cnt].ToString(),"");										
					cnt++;
				}

				string msg;
				if (this.blCancelProcess)
					msg = GlobalClass.LOADSTRING(129);
				else
					msg = GlobalClass.LOADSTRING(168);
				msg += GlobalClass.LOADSTRING(237)+this.txtDestinationDir.Text.Trim(); 
                string outDir = this.txtDestinationDir.Text;
				SaveSettingsToReg();
				// This follows the same order as ConvertToMSG: settings are saved before the
				// summary, then the trial notice, then the destination is opened.
				TopMostMessageBox.Show(msg,this.strMessageBoxCaption);
				if (blDemo)
				{
					msg = GlobalClass.LOADSTRING(304);
					TopMostMessageBox.Show(msg,this.strMessageBoxCaption);
				}
				if(Directory.Exists(outDir))
					System.Diagnostics.Process.Start(GlobalClass.LOADSTRING(528), outDir);
				try
				{
					System.Diagnostics.Process.Start(this.GetFileParentPath(this.txtDestinationDir.Text.Trim()));
                }
                catch { }
			}
			catch(Exception err)
			{
				// Any exception in the loop or the summary code ends here with only the message
				// text. Files converted earlier remain on disk.
				MessageBox.Show(err.Message);
			}

		}

        /// <summary>
        /// Same steps as ConvertToMSG, followed by a single release of mboxWriter after all files.
        /// </summary>
        private void ConvertToMBOX()
		{
			try
			{
				// The length is captured before the loop. Changing strSourceDirectory while the
				// batch runs would not change where paths are cut.
				int strDirLen = this.strSourceDirectory .Length;
				for (int i=0; i<this.srcCalendarFiles.Count; i++)
				{
					if (this.blCancelProcess)
						break;
					if (this.blDemo)
					{
						if (this.iProcessedCount >= 5)
							break;
					}
					
					///////////////////////////////////////
					//Getting path and file name
					///////////////////////////////////////
					string sourceFileName = string.Empty;
					int n = this.srcCalendarFiles[i].ToString().LastIndexOf('\\');
					if (n != -1)
					{
						sourceFileName = this.srcCalendarFiles[i].ToString().Substring(n+1);
						this.strCurrentFileName = sourceFileName;
						n = sourceFileName.LastIndexOf('.');
						if (n != -1)
							sourceFileName = sourceFileName.Substring(0,n);
					}

					///////////////////////////////////////
					// Creating the folders structure
					///////////////////////////////////////
					string outputFolder = string.Empty;
					string parDir = string.Empty;
					int num = this.strSourceDirectory.ToString().LastIndexOf('\\');
					if(num!=-1)
					{
						parDir = this.strSourceDirectory.ToString().Substring(num+1);
						outputFolder = parDir;
					
						try
						{
                            outputFolder = this.txtDestinationDir.Text + @"\" + outputFolder;
							if (!Directory.Exists(outputFolder))
							{
								Directory.CreateDirectory(outputFolder);
							}
						}
						catch{}
					}
					else
					{
						outputFolder = this.txtDestinationDir.Text;
					}
				

					// Every file still gets its own mirrored folder, even though MBOX output goes
					// through the shared mboxWriter field.
					string strRelativePath = this.srcCalendarFiles[i].ToString().Substring(strDirLen+1);
					num = this.strSourceDirectory.ToString().LastIndexOf('\\');
					if(num!=-1)
					{
						while(num!=-1)
						{
							num = strRelativePath.IndexOf('\\');
							if (num == -1)
								break;
							string tempStr = strRelativePath.Substring(0,num);
							if (!Directory.Exists(outputFolder+ @"\" + tempStr))
							{
								outputFolder = outputFolder + @"\" + tempStr;
								Directory.CreateDirectory(outputFolder);
							}
							else
							{
								outputFolder = outputFolder + @"\" + tempStr;
							}
							strRelativePath = strRelativePath.Remove(0,num+1);
						}
					}
					// This loop does not release mboxWriter between files. It stays as it is until
					// the block after the loop.
					ConvertCalendarFile(i,4,null,outputFolder,this.srcCalendarFiles[i].ToString(),"");										
				}

				// mboxWriter is released once for the whole run, not per file, and set to null so later
				// null checks see it as gone. This runs after a cancel or a trial-limit break as
				// well.
				if (mboxWriter != null)
				{
					this.mboxWriter.Dispose();
					this.mboxWriter = null;
				}

				// By the time the summary appears, mboxWriter has already been released and set to
				// null, so the output can be opened while the writer is gone.
				string msg;
				if (this.blCancelProcess)
					msg = GlobalClass.LOADSTRING(129);
				else
					msg = GlobalClass.LOADSTRING(168);
				msg += GlobalClass.LOADSTRING(237)+this.txtDestinationDir.Text.Trim(); 
                string outDir = this.txtDestinationDir.Text;
				SaveSettingsToReg();
				TopMostMessageBox.Show(msg,this.strMessageBoxCaption);
				if (blDemo)
				{
					msg = GlobalClass.LOADSTRING(304);
					TopMostMessageBox.Show(msg,this.strMessageBoxCaption);
				}
				if(Directory.Exists(outDir))
					System.Diagnostics.Process.Start(GlobalClass.LOADSTRING(528), outDir);
				try
				{
					System.Diagnostics.Process.Start(this.GetFileParentPath(this.txtDestinationDir.Text.Trim()));
                }
                catch { }
            }
			catch(Exception err)
			{
				// A failure releases mboxWriter too, so the mbox file is not left open.
				if (mboxWriter != null)
				{
					this.mboxWriter.Dispose();
					this.mboxWriter = null;
				}
				// The message is shown only after the writer is released.
				MessageBox.Show(err.Message);
			}
		}		

		/// <summary>
		/// Same steps as ConvertToMSG, but Word is started once before the loop and closed once after
		/// it.
		/// </summary>
		private void ConvertToTIFF()
		{
			try
			{
				///////////////////////////////
				//Start using Word Component
				///////////////////////////////
				try
				{
					//Init UseOffice.Net component:
					this.officeConverter = new UseOffice();

					// Creating UseOffice and setting Serial are in their own try. An error there
					// is swallowed, and officeConverter keeps whatever it held before.
					this.officeConverter.Serial = GlobalClass.LOADSTRING(1482);
				}
				catch{}

				int nRes;	
				try
				{
					// A return value of 4 stops the method before any file, with only the resource
					// 1505 message: there is no summary and no settings save. Other values go on
					// to the loop. An exception from InitWord is swallowed, so the loop still
					// runs.
					nRes = this.officeConverter.InitWord();
					if (nRes == 4)
					{
						string errMsg = GlobalClass.LOADSTRING(1505);
						TopMostMessageBox.Show(errMsg, strMessageBoxCaption);
						return;
					}
				}
				catch{}
				///////////////////////////////
				int strDirLen = this.strSourceDirectory .Length;
				for (int i=0; i<this.srcCalendarFiles.Count; i++)
				{
					if (this.blCancelProcess)
						break;
					if (this.blDemo)
					{
						if (this.iProcessedCount >= 5)
							break;
					}
					
					///////////////////////////////////////
					//Getting path and file name
					///////////////////////////////////////
					string sourceFileName = string.Empty;
					// This is the same name step as in the other methods, and strCurrentFileName
					// is set before the conversion starts.
					int n = this.srcCalendarFiles[i].ToString().LastIndexOf('\\');
					if (n != -1)
					{
						sourceFileName = this.srcCalendarFiles[i].ToString().Substring(n+1);
						this.strCurrentFileName = sourceFileName;
						n = sourceFileName.LastIndexOf('.');
						if (n != -1)
							sourceFileName = sourceFileName.Substring(0,n);
					}

					///////////////////////////////////////
					// Creating the folders structure
					///////////////////////////////////////
					string outputFolder = string.Empty;
					string parDir = string.Empty;
					int num = this.strSourceDirectory.ToString().LastIndexOf('\\');
					if(num!=-1)
					{
						parDir = this.strSourceDirectory.ToString().Substring(num+1);
						outputFolder = parDir;
						
						try
						{
                            outputFolder = this.txtDestinationDir.Text + @"\" + outputFolder;
							if (!Directory.Exists(outputFolder))
							{
								Directory.CreateDirectory(outputFolder);
							}
						}
						catch{}
					}
					else
					{
						outputFolder = this.txtDestinationDir.Text;
					}
				

					// Relative path for mirroring. A file listed directly in the source folder,
					// such as "C:\Mail\a.ics", gives "a.ics" and creates no subfolder.
					string strRelativePath = this.srcCalendarFiles[i].ToString().Substring(strDirLen+1);
					num = this.strSourceDirectory.ToString().LastIndexOf('\\');
					if(num!=-1)
					{
						while(num!=-1)
						{
							num = strRelativePath.IndexOf('\\');
							if (num == -1)
								break;
							string tempStr = strRelativePath.Substring(0,num);
							if (!Directory.Exists(outputFolder+ @"\" + tempStr))
							{
								outputFolder = outputFolder + @"\" + tempStr;
								Directory.CreateDirectory(outputFolder);
							}
							else
							{
								outputFolder = outputFolder + @"\" + tempStr;
							}
							strRelativePath = strRelativePath.Remove(0,num+1);
						}
					}
					// The converter started above stays open across every call in this loop. It is
					// not closed per file.
					ConvertCalendarFile(i,7,null,outputFolder,this.srcCalendarFiles[i].ToString(),"");		
				}
				// CloseWord runs after a cancel or a trial-cap break too, before the summary, and
				// its errors are ignored.
				try
				{
					this.officeConverter.CloseWord();
				}
				catch{}

				string msg;
				if (this.blCancelProcess)
					msg = GlobalClass.LOADSTRING(129);
				else
					msg = GlobalClass.LOADSTRING(168);
				// The trimmed destination appears in the message, while outDir keeps the raw text
				// used for the folder check.
				msg += GlobalClass.LOADSTRING(237)+this.txtDestinationDir.Text.Trim(); 
                string outDir = this.txtDestinationDir.Text;
				SaveSettingsToReg();
				TopMostMessageBox.Show(msg,this.strMessageBoxCaption);
				if (blDemo)
				{
					msg = GlobalClass.LOADSTRING(304);
					TopMostMessageBox.Show(msg,this.strMessageBoxCaption);
				}
				if(Directory.Exists(outDir))
					System.Diagnostics.Process.Start(GlobalClass.LOADSTRING(528), outDir);
				try
				{
					System.Diagnostics.Process.Start(this.GetFileParentPath(this.txtDestinationDir.Text.Trim()));
				}
				catch{}
			}
			catch(Exception err)
			{
				// Word is closed after a failure too.
				try
				{
					// CloseWord is in its own try so that a second error here cannot hide the
					// first. The original message is still shown below.
					this.officeConverter.CloseWord();
				}
				catch{}
				// A failure here skips SaveSettingsToReg and the summary, just as in the other
				// methods.
				MessageBox.Show(err.Message);
			}
		}
		/// <summary>
		/// Same as ConvertToTIFF with a while loop; i must advance at the bottom of the loop.
		/// </summary>
		private void ConvertToDOC()
		{
			try
			{
				///////////////////////////////
				//Start using Word Component
				///////////////////////////////
				try
				{
					//Init UseOffice.Net component:
					this.officeConverter = new UseOffice();

					// Each DOC or TIFF run creates a new UseOffice and assigns it to the shared
					// field, replacing any earlier instance.
					this.officeConverter.Serial = GlobalClass.LOADSTRING(1482);
				}
				catch{}

				int nRes;	
				try
				{
					// This applies the same rules as in ConvertToTIFF: a result of 4 ends the
					// method early with the resource 1505 message, and an exception is swallowed
					// so that conversion still goes ahead.
					nRes = this.officeConverter.InitWord();
					if (nRes == 4)
					{
						string errMsg = GlobalClass.LOADSTRING(1505);
						TopMostMessageBox.Show(errMsg, strMessageBoxCaption);
						return;
					}
				}
				catch{}
				///////////////////////////////
				int strDirLen = this.strSourceDirectory .Length;
				int i = 0;
				while (i < this.srcCalendarFiles.Count)
				{
					// Checked before each file, so after a cancel CloseWord below still runs and
					// the summary shows the cancel text.
					if (this.blCancelProcess)
						break;
					if (this.blDemo)
					{
						if (this.iProcessedCount >= 5)
							break;
					}
					
					///////////////////////////////////////
					//Getting path and file name
					///////////////////////////////////////
					string sourceFileName = string.Empty;
					int n = this.srcCalendarFiles[i].ToString().LastIndexOf('\\');
					if (n != -1)
					{
						sourceFileName = this.srcCalendarFiles[i].ToString().Substring(n+1);
						this.strCurrentFileName = sourceFileName;
						n = sourceFileName.LastIndexOf('.');
						if (n != -1)
							sourceFileName = sourceFileName.Substring(0,n);
					}

					///////////////////////////////////////
					// Creating the folders structure
					///////////////////////////////////////
					string outputFolder = string.Empty;
					
					string parDir = string.Empty;
					int num = this.strSourceDirectory.ToString().LastIndexOf('\\');
					if(num!=-1)
					{
						parDir = this.strSourceDirectory.ToString().Substring(num+1);
						outputFolder = parDir;
						
						try
						{
                            outputFolder = this.txtDestinationDir.Text + @"\" + outputFolder;
							if (!Directory.Exists(outputFolder))
							{
								Directory.CreateDirectory(outputFolder);
							}
						}
						catch{}
					}
					else
					{
						outputFolder = this.txtDestinationDir.Text;
					}
				
					// This is the same relative-path cut. For example, source "C:\Mail" with file
					// "C:\Mail\x\b.ics" gives "x\b.ics", and the loop below creates the folder
					// "x".
					string strRelativePath = this.srcCalendarFiles[i].ToString().Substring(strDirLen+1);
					num = this.strSourceDirectory.ToString().LastIndexOf('\\');
					if(num!=-1)
					{
						while(num!=-1)
						{
							num = strRelativePath.IndexOf('\\');
							if (num == -1)
								break;
							string tempStr = strRelativePath.Substring(0,num);
							if (!Directory.Exists(outputFolder+ @"\" + tempStr))
							{
								outputFolder = outputFolder + @"\" + tempStr;
								Directory.CreateDirectory(outputFolder);
							}
							else
							{
								outputFolder = outputFolder + @"\" + tempStr;
							}
							strRelativePath = strRelativePath.Remove(0,num+1);
						}
					}
					// Code 8 is passed for each file; the rest of the call matches every other
					// format loop.
					ConvertCalendarFile(i,8,null,outputFolder,this.srcCalendarFiles[i].ToString(),"");										
					// i advances only after the call returns, so it counts the files handed to the
					// converter.
					i++;
				}
				try
				{
					// This runs once after the loop, whether the loop ended normally or through a
					// break.
					this.officeConverter.CloseWord();
				}
				catch{}

				string msg;
				if (this.blCancelProcess)
					msg = GlobalClass.LOADSTRING(129);
				else
					msg = GlobalClass.LOADSTRING(168);
				msg += GlobalClass.LOADSTRING(237)+this.txtDestinationDir.Text.Trim(); 
                string outDir = this.txtDestinationDir.Text;
				SaveSettingsToReg();
				TopMostMessageBox.Show(msg,this.strMessageBoxCaption);
				if (blDemo)
				{
					msg = GlobalClass.LOADSTRING(304);
					TopMostMessageBox.Show(msg,this.strMessageBoxCaption);
				}
				if(Directory.Exists(outDir))
					System.Diagnostics.Process.Start(GlobalClass.LOADSTRING(528), outDir);
				try
				{
					System.Diagnostics.Process.Start(this.GetFileParentPath(this.txtDestinationDir.Text.Trim()));
				}
				catch{}
			}
			catch(Exception err)
			{
				try
				{
					this.officeConverter.CloseWord();
				}
				catch{}
				// CloseWord has already been tried above, so the converter is closed before the
				// user sees the error.
				MessageBox.Show(err.Message);
			}
		}
		/// <summary>
		/// Same steps as ConvertToMSG with a while loop; i must advance at the bottom of the loop.
		/// </summary>
		private void ConvertToPDFWithEmbeddedAttachments()
		{
			try
			{
				// No converter or writer is opened here. The loop only builds folders and calls
				// ConvertCalendarFile.
				int strDirLen = this.strSourceDirectory .Length;
				int i = 0;
				while (i < this.srcCalendarFiles.Count)
				{
					if (this.blCancelProcess)
						break;
					if (this.blDemo)
					{
						if (this.iProcessedCount >= 5)
							break;
					}
					
					///////////////////////////////////////
					//Getting path and file name
					///////////////////////////////////////
					string sourceFileName = string.Empty;
					// This is the same name step as before. A file with no backslash leaves
					// strCurrentFileName unchanged from the previous file.
					int n = this.srcCalendarFiles[i].ToString().LastIndexOf('\\');
					if (n != -1)
					{
						sourceFileName = this.srcCalendarFiles[i].ToString().Substring(n+1);
						this.strCurrentFileName = sourceFileName;
						n = sourceFileName.LastIndexOf('.');
						if (n != -1)
							sourceFileName = sourceFileName.Substring(0,n);
					}

					///////////////////////////////////////
					// Creating the folders structure
					///////////////////////////////////////
					string outputFolder = string.Empty;
					
					string parDir = string.Empty;
					int num = this.strSourceDirectory.ToString().LastIndexOf('\\');
					if(num!=-1)
					{
						parDir = this.strSourceDirectory.ToString().Substring(num+1);
						outputFolder = parDir;
                        
                        try
						{
                            outputFolder = this.txtDestinationDir.Text + @"\" + outputFolder;
							if (!Directory.Exists(outputFolder))
							{
								Directory.CreateDirectory(outputFolder);
							}
						}
						catch{}
					}
					else
					{
						outputFolder = this.txtDestinationDir.Text;
					}
				
					// This cut again depends on each file sitting under strSourceDirectory.
					string strRelativePath = this.srcCalendarFiles[i].ToString().Substring(strDirLen+1);
					num = this.strSourceDirectory.ToString().LastIndexOf('\\');
					if(num!=-1)
					{
						while(num!=-1)
						{
							num = strRelativePath.IndexOf('\\');
							if (num == -1)
								break;
							string tempStr = strRelativePath.Substring(0,num);
							if (!Directory.Exists(outputFolder+ @"\" + tempStr))
							{
								outputFolder = outputFolder + @"\" + tempStr;
								Directory.CreateDirectory(outputFolder);
							}
							else
							{
								outputFolder = outputFolder + @"\" + tempStr;
							}
							strRelativePath = strRelativePath.Remove(0,num+1);
						}
					}
					// Code 5 is passed; the output folder is the deepest mirrored folder built
					// above.
					ConvertCalendarFile(i,5,null,outputFolder,this.srcCalendarFiles[i].ToString(),"");																		
					// If this increment is left out, the same file is converted again on every
					// pass.
					i++;
				}
	
				string msg;
				if (this.blCancelProcess)
					msg = GlobalClass.LOADSTRING(129);
				else
					msg = GlobalClass.LOADSTRING(168);
				msg += GlobalClass.LOADSTRING(237)+this.txtDestinationDir.Text.Trim(); 
                string outDir = this.txtDestinationDir.Text;
				SaveSettingsToReg();
				TopMostMessageBox.Show(msg,this.strMessageBoxCaption);
				if (blDemo)
				{
					msg = GlobalClass.LOADSTRING(304);
					TopMostMessageBox.Show(msg,this.strMessageBoxCaption);
				}
				// The folder check uses the raw destination text, not the trimmed text shown in
				// the summary.
				if(Directory.Exists(outDir))
					System.Diagnostics.Process.Start(GlobalClass.LOADSTRING(528), outDir);
				try
				{
					System.Diagnostics.Process.Start(this.GetFileParentPath(this.txtDestinationDir.Text.Trim()));
				}
				catch{}
			}
			catch(Exception err)
			{
				// There is nothing to release on failure, so the catch only shows the message.
				MessageBox.Show(err.Message);
			}
		}
		/// <summary>
		/// Same steps as ConvertToMSG; only the format argument passed to ConvertCalendarFile differs.
		/// </summary>
		private void ConvertToPDFWithAttachmentFiles()
		{
			try
			{
				// The for loop gives the same order and stopping rules as the while loops in the
				// other methods.
				int strDirLen = this.strSourceDirectory .Length;
				for (int i=0; i<this.srcCalendarFiles.Count; i++)
				{
					if (this.blCancelProcess)
						break;
					if (this.blDemo)
					{
						if (this.iProcessedCount >= 5)
							break;
					}
					
					///////////////////////////////////////
					//Getting path and file name
					///////////////////////////////////////
					string sourceFileName = string.Empty;
					int n = this.srcCalendarFiles[i].ToString().LastIndexOf('\\');
					if (n != -1)
					{
						sourceFileName = this.srcCalendarFiles[i].ToString().Substring(n+1);
						this.strCurrentFileName = sourceFileName;
						n = sourceFileName.LastIndexOf('.');
						if (n != -1)
							sourceFileName = sourceFileName.Substring(0,n);
					}

					///////////////////////////////////////
					// Creating the folders structure
					///////////////////////////////////////
					string outputFolder = string.Empty;
					
					string parDir = string.Empty;
					int num = this.strSourceDirectory.ToString().LastIndexOf('\\');
					// This applies the same top-folder rule: a source with no backslash puts all
					// output in the destination with no mirrored subfolders.
					if(num!=-1)
					{
						parDir = this.strSourceDirectory.ToString().Substring(num+1);
						outputFolder = parDir;
						
						try
						{
                            outputFolder = this.txtDestinationDir.Text + @"\" + outputFolder;
							if (!Directory.Exists(outputFolder))
							{
								Directory.CreateDirectory(outputFolder);
							}
						}
						catch{}
					}
					else
					{
						outputFolder = this.txtDestinationDir.Text;
					}
				

					string strRelativePath = this.srcCalendarFiles[i].ToString().Substring(strDirLen+1);
					num = this.strSourceDirectory.ToString().LastIndexOf('\\');
					if(num!=-1)
					{
						while(num!=-1)
						{
							num = strRelativePath.IndexOf('\\');
							if (num == -1)
								break;
							string tempStr = strRelativePath.Substring(0,num);
							// An existing folder is reused without a check on what it holds. A
							// folder that cannot be created ends the batch.
							if (!Directory.Exists(outputFolder+ @"\" + tempStr))
							{
								outputFolder = outputFolder + @"\" + tempStr;
								Directory.CreateDirectory(outputFolder);
							}
							else
							{
								outputFolder = outputFolder + @"\" + tempStr;
							}
							strRelativePath = strRelativePath.Remove(0,num+1);
						}
					}
					// Code 6 is passed; it is the only difference from
					// ConvertToPDFWithEmbeddedAttachments apart from the loop form.
					ConvertCalendarFile(i,6,null,outputFolder,this.srcCalendarFiles[i].ToString(),"");													
				}

				// After a cancel the summary still names the destination, since files converted
				// before the cancel stay there.
				string msg;
				if (this.blCancelProcess)
					msg = GlobalClass.LOADSTRING(129);
				else
					msg = GlobalClass.LOADSTRING(168);
				msg += GlobalClass.LOADSTRING(237)+this.txtDestinationDir.Text.Trim(); 
                string outDir = this.txtDestinationDir.Text;
				SaveSettingsToReg();
				TopMostMessageBox.Show(msg,this.strMessageBoxCaption);
				if (blDemo)
				{
					msg = GlobalClass.LOADSTRING(304);
					TopMostMessageBox.Show(msg,strMessageBoxCaption);
				}
				if(Directory.Exists(outDir))
					System.Diagnostics.Process.Start(GlobalClass.LOADSTRING(528), outDir);
				try
				{
					// The target comes from GetFileParentPath applied to the trimmed destination.
					// Any failure to start it is ignored.
					System.Diagnostics.Process.Start(this.GetFileParentPath(this.txtDestinationDir.Text.Trim()));
				}
				catch{}
			}
			catch(Exception err)
			{
				// This handles errors the same way as ConvertToMSG: the message is shown, and no
				// settings are saved and no summary is shown.
				MessageBox.Show(err.Message);
			}
		}
	}
}
