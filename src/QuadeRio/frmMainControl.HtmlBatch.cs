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
				int n = strSourceDirectory.Length;
				int i = 0;

				string a;
				int iPos;

				string strDestination, t, strFolder, sFolder;
				while (i<srcMboxFiles.Count)
				{
					if (blCancelProcess) break; 
					// The trial limit is checked only between files, before the next one starts.
					if (blDemo && iProcessedCount>=5) break; 
					a = string.Empty;  
					iPos = srcMboxFiles[i].ToString().LastIndexOf("\\"); 			
					if (iPos!=-1)
					{
						a = srcMboxFiles[i].ToString().Substring(iPos+1); 
						strCurrentMboxFileName = a; 	
						iPos = a.ToString().LastIndexOf(".");
						if (iPos!=-1) a = a.ToString().Substring(0,iPos);   
					}
					strDestination = string.Empty; 
					strFolder = string.Empty; 
					iPos = strSourceDirectory.ToString().LastIndexOf("\\"); 			
                    
					if (iPos!=-1)
					{		
						// Last segment of the source path; "C:\Mail" gives "Mail", so output goes
						// to destination\Mail.
						strFolder = strSourceDirectory.ToString().Substring(iPos+1); 
						strDestination = strFolder; 
						try
						{
							strDestination = txtDestinationDir.Text + "\\" + strDestination; 
							if (!(Directory.Exists(strDestination)))
							{
								DirectoryInfo di=Directory.CreateDirectory(strDestination);
							}  
						}
						catch 
						{ 
						}
					}
					else
						strDestination = txtDestinationDir.Text;  
					// Path relative to the source directory; "C:\Mail\A\B\x.mbox" gives
					// "A\B\x.mbox". Assumes every listed file sits below strSourceDirectory.
					sFolder = srcMboxFiles[i].ToString().Substring(n+1); 
					iPos = strSourceDirectory.ToString().LastIndexOf("\\");
					// Each pass appends and creates one folder segment (Mail\A, then Mail\A\B) and
					// stops when only the file name remains.
					while (iPos!=-1)
					{
						iPos = sFolder.IndexOf("\\"); 
						if (iPos==-1) break; 
						t = sFolder.Substring(0,iPos);
						if (!(Directory.Exists(strDestination + "\\" + t)))
						{
							strDestination = strDestination + "\\" + t; 
							DirectoryInfo di=Directory.CreateDirectory(strDestination);
						}
						else
							strDestination = strDestination + "\\" + t; 
						sFolder = sFolder.Remove(0, iPos+1); 
					}
					ConvertCalendarFile(i, 3, null , strDestination ,srcMboxFiles[i].ToString() ,""); 
					i++;
				}
				string msgString;
				if (blCancelProcess) msgString = "The process has been interruped. "; 
				else msgString = "The process has been completed. "; 
				msgString = msgString + "\n" +  "The new WINDOWS sub folder has been created in " + txtDestinationDir.Text.Trim(); 
				string strTarget = txtDestinationDir.Text; 				
				EnableControls(); 
				DialogResult dlgz = TopMostMessageBox.Show(msgString,strMessageBoxCaption);  
				if (blDemo)
				{
					msgString = "You have converted maximum 5 emails in DEMO version. Please register.";
					DialogResult dlgy = TopMostMessageBox.Show(msgString,strMessageBoxCaption);  
				}
				if (Directory.Exists(strTarget))	
				{
					System.Diagnostics.Process.Start("explorer.exe" , strTarget); 
				}
				try
				{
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
