/*
 * Converts the form's listed calendar files one by one, rebuilding each file's subfolder path
 * under a destination folder named after the source directory's last segment. Each file is then
 * passed, with that folder, to ConvertCalendarFile. The loop stops early when the cancel flag is
 * set or, in demo mode, once the processed count reaches 5. Afterwards controls are re-enabled, a
 * result message is shown and Explorer opens the destination.
 */
using System;
using System.Windows.Forms;
using System.IO;

namespace QuadeRio
{
	/// <summary>
	/// Summary description for frmMainControl.
	/// </summary>
	public partial class frmMainControl : System.Windows.Forms.Form
	{
		/// <summary>
		/// Converts each listed calendar file to HTML or MHTML, recreating its subfolder path
		/// below a folder named after the source directory.
		/// </summary>
		private void ConvertToHTML()
		{
			try
			{
				// Length of the source directory, used later with Substring(n+1) to drop that
				// directory and its separator from each file path.
				int n = strSourceDirectory.Length;
				int i = 0;

				string sourceFileName;
				int iPos;

				string strDestination, t, strFolder, sFolder;
				while (i<srcCalendarFiles.Count)
				{
					if (blCancelProcess) break; 
					if (blDemo && iProcessedCount>=5) break; 
					sourceFileName = string.Empty;  
					// Takes the text after the last backslash as the file name, then cuts the
					// extension at the last dot.
					iPos = srcCalendarFiles[i].ToString().LastIndexOf("\\"); 			
					if (iPos!=-1)
					{
						sourceFileName = srcCalendarFiles[i].ToString().Substring(iPos+1); 
						strCurrentFileName = sourceFileName; 	
						iPos = sourceFileName.LastIndexOf(".");
						if (iPos!=-1) sourceFileName = sourceFileName.Substring(0,iPos);   
					}
					strDestination = string.Empty; 
					strFolder = string.Empty; 
					iPos = strSourceDirectory.ToString().LastIndexOf("\\"); 			
                    
					if (iPos!=-1)
					{		
						// For a source of "C:\Mail" this gives "Mail", so the destination becomes
						// "<destination>\Mail". Any folder-creation error is swallowed.
						strFolder = strSourceDirectory.ToString().Substring(iPos+1); 
						strDestination = strFolder; 
						try
						{
							strDestination = txtDestinationDir.Text + "\\" + strDestination; 
							if (!(Directory.Exists(strDestination)))
							{
								Directory.CreateDirectory(strDestination);
							}  
						}
						catch 
						{ 
						}
					}
					else
						strDestination = txtDestinationDir.Text;  
					// Path relative to the source directory; "C:\Mail\A\B\x.ics" gives
					// "A\B\x.ics". Assumes every listed file sits below strSourceDirectory.
					sFolder = srcCalendarFiles[i].ToString().Substring(n+1); 
					iPos = strSourceDirectory.ToString().LastIndexOf("\\");
					// iPos is reassigned inside the loop, so it runs while sFolder still holds a
					// backslash. For "A\B\x.ics" it appends and creates "\A", then "\A\B", and
					// stops at "x.ics".
					while (iPos!=-1)
					{
						iPos = sFolder.IndexOf("\\"); 
						if (iPos==-1) break; 
						t = sFolder.Substring(0,iPos);
						if (!(Directory.Exists(strDestination + "\\" + t)))
						{
							strDestination = strDestination + "\\" + t; 
							Directory.CreateDirectory(strDestination);
						}
						else
							strDestination = strDestination + "\\" + t; 
						sFolder = sFolder.Remove(0, iPos+1); 
					}
					ConvertCalendarFile(i, 3, null , strDestination ,srcCalendarFiles[i].ToString() ,""); 
					i++;
				}
				string msgString;
				if (blCancelProcess) msgString = "The process has been interruped. "; 
				else msgString = "The process has been completed. "; 
				msgString = msgString + "\n" +  "The new WINDOWS sub folder has been created in " + txtDestinationDir.Text.Trim(); 
				// Keeps the destination text so the existence check and Explorer launch below can
				// use it.
				string strTarget = txtDestinationDir.Text; 				
				EnableControls(); 
				TopMostMessageBox.Show(msgString,strMessageBoxCaption);  
				if (blDemo)
				{
					msgString = "You have converted maximum 5 emails in DEMO version. Please register.";
					TopMostMessageBox.Show(msgString,strMessageBoxCaption);  
				}
				if (Directory.Exists(strTarget))	
				{
					System.Diagnostics.Process.Start("explorer.exe" , strTarget); 
				}
				try
				{
					// Also tries to open the destination's parent path, ignoring any failure.
					System.Diagnostics.Process.Start(GetFileParentPath(txtDestinationDir.Text.Trim())); 
				}
				catch 
				{
					//Error found while opening Document
				}
			}
			catch (Exception err)
			{
				MessageBox.Show(err.Message); 
			}
		}    
	}
}
